/*
 * Implements the script commands and identifiers that create, change and query script-defined
 * dialog windows. Every live dialog is kept in the shared DialogForms registry, keyed by name
 * without regard to case. BuildDialog creates a DialogForm from a named dialog table, registers
 * it, turns each table line into controls through DialogItems, converts dialog units to pixels and
 * positions the form; ShowDialog (/dialog -m) and the Dialog identifier call it and then show the
 * form modeless or modal. ShowDialog without -m, Did and DidTok find a dialog by name, resolve
 * item ids through DidItems, FindControl and FindMenuItem, and change controls, while the
 * string-returning overloads read properties back. Ids, item positions and line numbers seen by
 * scripts are 1-based and are made 0-based before indexing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Dialogs;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class Dialogs
    {
        /// <summary>
        /// Registry of every dialog created by BuildDialog, keyed by dialog name with
        /// case-insensitive lookup, so "Setup" and "setup" name the same dialog. BuildDialog adds
        /// the entry before parsing the table and removes it again on any parse failure. ShowDialog
        /// re-keys an entry on -g, and drops an entry whose form is disposing or disposed when that
        /// dialog is next addressed. All other methods reach dialogs only through this map.
        /// </summary>
        internal static readonly Dictionary<string, DialogForm> DialogForms = new Dictionary<string, DialogForm>(StringComparer.OrdinalIgnoreCase); 

        /// <summary>
        /// Handles the /dialog command. param[0] is skipped, and the tokens after it are read left
        /// to right through pIndex: an optional switch token starting with '-', then the dialog
        /// name. With -m come the table name, x, y, w, h and title text; without it come the new
        /// name for -g, four numbers for -s, and the rest for -t or -u. Every optional part
        /// advances the same index, so the order of these reads is the argument order scripts must
        /// use.
        /// </summary>
        internal static void ShowDialog(string[] param, string window, Script script, Server server, string channel1, int line)
        {
            // Each flag below is set by one letter of the switch token. bBorder starts true and
            // only -f turns it off. -b and -p both write bDbu, so whichever letter comes later
            // wins: "-bp" leaves pixels and "-pb" leaves dialog units.
            bool bAutoFocus = false;
            bool bMirc = false;
            bool bClose = false;
            bool bActiveParent = false;
            bool bNoWindow = false;
            bool bTitle = false;
            bool bForceDimension = false;
            bool bCenter = false;
            bool bOnTop = false;
            bool bNotOnTop = false;
            bool bMinimize = false;
            bool bRestore = false;
            bool bRename = false;
            bool bClickOk = false;
            bool bClickCancel = false;
            bool bBorder = true;
            bool bSizable = false;
            bool bDbu = false;
            bool bIcon = false;
            int pIndex = 1;
            
            // Only a token whose first character is '-' is treated as switches, and it is consumed
            // even if none of its letters are known. The leading '-' and any unknown letter fall
            // through the switch without effect. A dialog name starting with '-' is therefore read
            // as switches unless another switch token comes before it.
            if (pIndex < param.Length && !string.IsNullOrEmpty(param[pIndex]) && param[pIndex][0] == '-')
            {
                for (int i = 0; i < param[pIndex].Length; i++)
                {
                    switch (param[pIndex][i])
                    {
                        case 'a':
                            bActiveParent = true;
                            break;
                        case 'b':
                            bDbu = true;
                            break;
                        case 'c':
                            bClickCancel = true;
                            break;
                        case 'd':
                            bNoWindow = true;
                            break;
                        case 'e':
                            bRestore = true;
                            break;
                        case 'f':
                            bBorder = false;
                            break;
                        case 'g':
                            bRename = true;
                            break;
                        case 'i':
                            bMinimize = true;
                            break;
                        case 'j':
                            bSizable = true;
                            break;
                        case 'k':
                            bClickOk = true;
                            break;
                        case 'm':
                            bMirc = true;
                            break;
                        case 'n':
                            bNotOnTop = true;
                            break;
                        case 'o':
                            bOnTop = true;
                            break;
                        case 'p':
                            bDbu = false;
                            break;
                        case 'r':
                            bCenter = true;
                            break;
                        case 's':
                            bForceDimension = true;
                            break;
                        case 't':
                            bTitle = true;
                            break;
                        case 'u':
                            bIcon = true;
                            break;
                        case 'v':
                            bAutoFocus = true;
                            break;
                        case 'x':
                            bClose = true;
                            break;
                    }
                }
                pIndex++;
            }

            // A dialog name must follow the optional switch token, so "/dialog -m" alone ends here
            // with an error.
            if (pIndex >= param.Length)
            {
                Scripting.ShowScriptError(script, "/dialog: " + Language.InsufficientParameters, line);
                return;
            }

            // dname is the registry key for everything below; -g can replace it later in this same
            // call.
            string dname = param[pIndex];
            pIndex++;

            // Without -m the command only works on dialogs already in DialogForms. Creating is the
            // only case allowed to name an unknown dialog.
            if (!DialogForms.ContainsKey(dname) && !bMirc)
            {
                // Invalid dialog name
                Scripting.ShowScriptError(script, string.Format("/dialog: " + Language.UnknownDialog0, dname), line);
                return;
            }

            if (!DialogForms.ContainsKey(dname) && !bMirc && bActiveParent)
            {
                // Invalid dialog name
                Scripting.ShowScriptError(script, string.Format("/dialog: " + Language.InvalidParameters, dname), line);
                return;
            }

            // The parent only matters for a new dialog. -a uses the form holding the currently
            // selected window; otherwise the main form is used.
            Form parent;
            if (!bActiveParent)
            {
                parent = Options.Options.MainForm;
            }
            else
            {
                parent = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            }

            // -m creates a dialog. A name already in the registry returns at once, with no error
            // and none of the other switches applied, so "/dialog -m" on an open dialog does
            // nothing.
            if (bMirc)
            {
                // Create dialog
                if (DialogForms.ContainsKey(dname))
                {
                    return;
                }
                // A table name is required after the dialog name; the geometry and title that
                // follow it are optional.
                if (pIndex >= param.Length)
                {
                    Scripting.ShowScriptError(script, "/dialog: " + Language.InsufficientParameters, line);
                    return;
                }
                string dtable = param[pIndex];
                pIndex++;
                // -1 marks a value that was not given, and Num.ToInt also falls back to -1 when a
                // token holds no number. "/dialog -m foo tbl 10 20" leaves x=10, y=20 and w=h=-1,
                // so BuildDialog applies the position but not the size, since it needs both
                // members of a pair.
                int x = -1;
                int y = -1;
                int w = -1;
                int h = -1;
                string dtext = string.Empty;

                if (pIndex < param.Length)
                {
                    x = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                if (pIndex < param.Length)
                {
                    y = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                if (pIndex < param.Length)
                {
                    w = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                if (pIndex < param.Length)
                {
                    h = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                if (pIndex < param.Length)
                {
                    // Every token left after h is rejoined with single spaces as the initial
                    // title. BuildDialog applies it before parsing the table, and only when it is
                    // non-empty.
                    dtext = string.Join(" ", param, pIndex, param.Length - pIndex);
                }

                // The table must be found in the calling script's file, or with an empty path when
                // there is no script, before any form is created.
                if (!Scripting.FindDialog(script != null ? script.FullPath : string.Empty, dtable))
                {
                    //invalid dtable
                    Scripting.ShowScriptError(script, "/dialog: " + Language.InvalidParameters, line);
                    return;
                }

                if (DialogForms.ContainsKey(dname))
                {
                    //dialog already in use
                    Scripting.ShowScriptError(script, $"/dialog: '{dname}' in use", line);
                    return;
                }

                // BuildDialog registers the form under dname. On failure it returns null after
                // removing that entry again, so nothing more is needed here.
                DialogForm dialog = BuildDialog(script, line, dname, dtable, bNoWindow, dtext, x, y, w, h, server, channel1, parent);
                if (dialog == null)
                {
                    return;
                }
                
                // -f replaces the border style BuildDialog chose (FixedDialog, or FixedSingle for
                // the notheme option). This happens before Show, so the form first appears without
                // a border.
                if (!bBorder)
                {
                    dialog.FormBorderStyle = FormBorderStyle.None;
                }
                
                // Without -d the dialog is owned by the top form of the chosen parent and kept off
                // the taskbar. With -d it is shown with no owner.
                if (!bNoWindow)
                {
                    dialog.ShowInTaskbar = false;
                    dialog.Show(MainForm.GetTopForm(parent));
                }
                else
                {
                    dialog.Show();
                }

                // After the border is removed, the pixel size is recomputed from OrgSize the same
                // way BuildDialog computes it. It is then reapplied through
                // WindowControl.SetNativeSize at the dialog's current location.
                if (!bBorder)
                {
                    int iWidth, iHeight;
                    if (dialog.Dbu)
                    {
                        // GetDialogBaseUnits packs the horizontal base unit in the low word and
                        // the vertical one in the high word. The mask and the division by 0x10000
                        // split them apart.
                        int baseUnits = NativeMethods.GetDialogBaseUnits();
                        int baseUnitX = baseUnits & 0xFFFF;
                        int baseUnitY = baseUnits / 0x10000;
                        // Dialog units become pixels: the width uses a quarter of the horizontal
                        // base unit and the height an eighth of the vertical one. With base units
                        // 8 and 16, an OrgSize of 200x100 gives 400x200 pixels.
                        iWidth = dialog.OrgSize.Width * baseUnitX / 4;
                        iHeight = dialog.OrgSize.Height * baseUnitY / 8;
                        // The menu height is taken off the height, matching the client size
                        // BuildDialog gives a dialog that has a menu.
                        if (dialog.Menu != null)
                        {
                            iHeight -= SystemInformation.MenuHeight;
                        }
                    }
                    else
                    {
                        iWidth = dialog.OrgSize.Width;
                        iHeight = dialog.Menu != null ? dialog.OrgSize.Height - SystemInformation.MenuHeight : dialog.OrgSize.Height;
                    }
                    WindowControl.SetNativeSize(dialog, dialog.Location.X, dialog.Location.Y, iWidth, iHeight, false);
                }
            }
            else
            {
                // Dialog already exists
                if (DialogForms[dname].Disposing || DialogForms[dname].IsDisposed)
                {
                    DialogForms.Remove(dname);
                    return;
                }

                // Simulates selecting default button
                if (bClickOk && DialogForms[dname].AcceptButton != null)
                {
                    DialogItems.ButtonOnClick(DialogForms[dname].AcceptButton, EventArgs.Empty);
                }

                // Simulates cancel button
                if (bClickCancel)
                {
                    if (DialogForms[dname].CancelButton != null)
                    {
                        DialogItems.ButtonOnClick(DialogForms[dname].CancelButton, EventArgs.Empty);
                    }
                    else
                    {
                        DialogForms[dname].Close();
                    }
                }
            }

            // The switches from here on apply both to a just-created dialog and to an existing
            // one. -j makes a modeless dialog sizable, while a modal one gets a fixed single
            // border instead.
            if (bSizable)
            {
                DialogForms[dname].FormBorderStyle = DialogForms[dname].Modal ? FormBorderStyle.FixedSingle : FormBorderStyle.Sizable;
            }

            // -r centres through DialogForm.CenterScreen. It runs before -s below, so "-rs" with
            // coordinates centres first and then moves the dialog to the given x and y.
            if (bCenter)
            {
                DialogForms[dname].CenterScreen();
            }

            // -o and -n are applied in this order, so giving both leaves the dialog not topmost.
            if (bOnTop)
            {
                DialogForms[dname].TopMost = true;
            }

            if (bNotOnTop)
            {
                DialogForms[dname].TopMost = false;
            }

            // -i minimizes only an existing dialog; together with -m it is ignored.
            if (bMinimize && !bMirc)
            {
                DialogForms[dname].WindowState = FormWindowState.Minimized;
            }

            // -e runs after -i, so "-ie" ends in the normal state.
            if (bRestore)
            {
                DialogForms[dname].WindowState = FormWindowState.Normal;
            }

            // -g renames the dialog to the next token. With no token left the command returns
            // here, which also skips -s, -t, -u, -x and -v.
            if (bRename)
            {
                if (pIndex >= param.Length)
                {
                    return;
                }
                // The form's Name and the registry key change together, and dname follows them, so
                // every later switch addresses the new name. Dictionary.Add throws
                // ArgumentException if the new name is already a key.
                DialogForm dialog = DialogForms[dname];
                dialog.Name = param[pIndex];
                DialogForms.Remove(dname);
                DialogForms.Add(param[pIndex], dialog);
                dname = param[pIndex];
                pIndex++;
            }

            // -s reads up to four numbers, x y w h, after the name (and after -g's new name). A
            // missing or non-numeric one stays -1 and counts as not given wherever the code below
            // tests for -1.
            if (bForceDimension)
            {
                int x = -1;
                int y = -1;
                int w = -1;
                int h = -1;
                if (pIndex < param.Length)
                {
                    x = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                if (pIndex < param.Length)
                {
                    y = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                if (pIndex < param.Length)
                {
                    w = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                if (pIndex < param.Length)
                {
                    h = Num.ToInt(Num.ExtractNumber(param[pIndex]), -1);
                    pIndex++;
                }

                int iWidth, iHeight;
                // The unit comes from this command's -b or -p switch, not from the dialog's own
                // Dbu setting. In dialog units with base units 8 and 16, w=100 and h=50 give
                // 200x100 pixels before the menu height is subtracted.
                if (bDbu)
                {
                    int baseUnits = NativeMethods.GetDialogBaseUnits();
                    int baseUnitX = baseUnits & 0xFFFF;
                    int baseUnitY = baseUnits / 0x10000;
                    iWidth = w * baseUnitX / 4;
                    iHeight = h * baseUnitY / 8;
                    if (DialogForms[dname].Menu != null)
                    {
                        iHeight -= SystemInformation.MenuHeight;
                    }
                }
                else
                {
                    iWidth = w;
                    // In pixels the width is used as given, and only the menu height is taken off
                    // the height.
                    iHeight = DialogForms[dname].Menu != null ? h - SystemInformation.MenuHeight : h;
                }
                Point location = DialogForms[dname].Location;

                // Borderless dialogs and dialogs without a control box get position and size in
                // one SetNativeSize call. x and y replace the current location only when they are
                // above -1.
                if (DialogForms[dname].FormBorderStyle == FormBorderStyle.None || !DialogForms[dname].ControlBox)
                {
                    if (x > -1)
                    {
                        location.X = x;
                    }
                    if (y > -1)
                    {
                        location.Y = y;
                    }
                    WindowControl.SetNativeSize(DialogForms[dname], location.X, location.Y, iWidth, iHeight, false);
                }
                else
                {
                    // Framed dialogs set the client area only when both w and h were given, and
                    // move only when x or y was. For example, "-s foo 50 -1 300 200" in pixels
                    // sets ClientSize to 300x200 (less the menu height) and moves X to 50 while
                    // keeping Y.
                    if (w > -1 && h > -1)
                    {
                        DialogForms[dname].ClientSize = new Size(iWidth, iHeight);
                    }
                    if (x > -1)
                    {
                        location.X = x;
                    }
                    if (y > -1)
                    {
                        location.Y = y;
                    }
                    if (x > -1 || y > -1)
                    {
                        DialogForms[dname].Location = location;
                    }
                }
            }

            // -t uses every remaining token as the title. -u sits in the else branch, so -t wins
            // when both are given.
            if (bTitle)
            {
                DialogForms[dname].Text = string.Join(" ", param, pIndex, param.Length - pIndex);
            }
            else if (bIcon)
            {
                // -u needs at least a file name after the dialog name.
                if (pIndex >= param.Length)
                {
                    Scripting.ShowScriptError(script, "/dialog: " + Language.InvalidParameters, line);
                    return;
                }

                // Set dialog icon
                int iconIndex = 0;
                string iconPara;
                // A numeric last token is the icon index and is left out of the file name, so "-u
                // foo app.ico 2" loads index 2 from app.ico. A lone numeric token is taken as the
                // index, which leaves no file name, and that is reported as invalid below.
                if (Num.IsNumeric(param[param.Length - 1]))
                {
                    iconIndex = Num.ToInt(Num.ExtractNumber(param[param.Length - 1]), 0);
                    iconPara = string.Join(" ", param, pIndex, param.Length - pIndex - 1);
                }
                else
                {
                    iconPara = string.Join(" ", param, pIndex, param.Length - pIndex);
                }

                if (string.IsNullOrEmpty(iconPara))
                {
                    Scripting.ShowScriptError(script, "/dialog: " + Language.InvalidParameters, line);
                    return;
                }

                // Quotes are removed and the path is resolved by Files.FindPath; a missing file is
                // ignored without an error. CustomIcon, which the .icon property returns, is
                // stored before loading, so it keeps the path even when IconFromFile throws and
                // the exception is swallowed.
                string iconFile = Files.FindPath(Strings.NoQt(iconPara));
                if (File.Exists(iconFile))
                {
                    DialogForms[dname].CustomIcon = iconFile;
                    try
                    {
                        DialogForms[dname].Icon = Files.IconFromFile(iconFile, -1, iconIndex);
                    }
                    catch { }
                }
            }

            // After -g, dname holds the new name, so -x closes the renamed dialog.
            if (bClose && DialogForms.ContainsKey(dname))
            {
                // -x sets BlockEvents on the form before closing it, whereas -c above closes with
                // the flag left as it was.
                DialogForms[dname].BlockEvents = true;
                DialogForms[dname].Close();
            }

            // -v focuses the dialog last, after every other change has been applied.
            if (bAutoFocus)
            {
                DialogForms[dname].Focus();
            }
        }

        /// <summary>
        /// Handles the /did command: optional switches, the dialog name, a comma list of ids, then
        /// switch-specific arguments. Switches can be combined, and their blocks run in the fixed
        /// order below whatever the letter order. All blocks read arguments from the same pIndex,
        /// which -o and -i each advance by one, so switches handled after them see their arguments
        /// shifted. A block that returns early also skips every block after it.
        /// </summary>
        internal static void Did(string[] param, string window, Script script, int line)
        {
            // At least one argument must follow the command name; finer checks come once the
            // switches are parsed.
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/did: " + Language.InsufficientParameters, line);
                return;
            }

            int pIndex = 1;
            bool bSelect = false;
            bool bUncheck = false;
            bool bAdd = false;
            bool bIcon = false;
            bool bClear = false;
            bool bFocus = false;
            bool bInsert = false;
            bool bHide = false;
            bool bShow = false;
            bool bRemove = false;
            bool bOverwrite = false;
            bool bEnable = false;
            bool bDisable = false;
            bool bEditable = false;
            bool bReadOnly = false;
            bool bListUncheck = false;
            bool bCheck = false;
            bool bDefaultBtn = false;
            bool bKeepSelection = false;

            // Switch letters are parsed as in ShowDialog: one optional '-' token, unknown letters
            // ignored, and the token consumed whatever it contains.
            if (pIndex < param.Length && !string.IsNullOrEmpty(param[pIndex]) && param[pIndex][0] == '-')
            {
                for (int i = 0; i < param[pIndex].Length; i++)
                {
                    switch (param[pIndex][i])
                    {
                        case 'a':
                            bAdd = true;
                            break;
                        case 'b':
                            bDisable = true;
                            break;
                        case 'c':
                            bSelect = true;
                            break;
                        case 'd':
                            bRemove = true;
                            break;
                        case 'e':
                            bEnable = true;
                            break;
                        case 'f':
                            bFocus = true;
                            break;
                        case 'g':
                            bIcon = true;
                            break;
                        case 'h':
                            bHide = true;
                            break;
                        case 'i':
                            bInsert = true;
                            break;
                        case 'k':
                            bKeepSelection = true;
                            break;
                        case 'l':
                            bListUncheck = true;
                            break;
                        case 'm':
                            bReadOnly = true;
                            break;
                        case 'n':
                            bEditable = true;
                            break;
                        case 'o':
                            bOverwrite = true;
                            break;
                        case 'r':
                            bClear = true;
                            break;
                        case 's':
                            bCheck = true;
                            break;
                        case 't':
                            bDefaultBtn = true;
                            break;
                        case 'u':
                            bUncheck = true;
                            break;
                        case 'v':
                            bShow = true;
                            break;
                    }
                }
                pIndex++;
            }

            if (pIndex >= param.Length)
            {
                Scripting.ShowScriptError(script, "/did: " + Language.InsufficientParameters, line);
                return;
            }

            string dialog = param[pIndex];
            pIndex++;

            // The dialog must be registered. Unlike the identifiers below, this command has no
            // fallback to the script's $dname variable.
            if (!DialogForms.ContainsKey(dialog))
            {
                // Invalid dialog name
                Scripting.ShowScriptError(script, "/did: " + Language.InvalidParameters, line);
                return;
            }

            // An id list must follow the dialog name.
            if (pIndex >= param.Length)
            {
                Scripting.ShowScriptError(script, "/did: " + Language.InvalidParameters, line);
                return;
            }

            // DidItems expands the list into single ids. A list with no usable id, such as a bare
            // name or a reversed range, is reported as invalid id "0".
            var itemIds = DidItems(param[pIndex]);
            if (itemIds.Count == 0)
            {
                Scripting.ShowScriptError(script, "/did: " + string.Format(Language._0InvalidId1, dialog, "0"), line);
                return;
            }

            // Every id is validated before anything changes: each must be a control or, when the
            // dialog has a menu, a menu item. The first invalid id stops the command with nothing
            // modified.
            foreach (var id in itemIds)
            {
                if (FindControl(dialog, id) == null)
                {
                    if (DialogForms[dialog].Menu != null)
                    {
                        if (FindMenuItem(DialogForms[dialog].Menu.MenuItems, id) != null)
                        {
                            continue;
                        }
                        Scripting.ShowScriptError(script, "/did: " + string.Format(Language._0InvalidId1, dialog, id), line);
                        return;
                    }
                    Scripting.ShowScriptError(script, "/did: " + string.Format(Language._0InvalidId1, dialog, id), line);
                    return;
                }
            }

            // pIndex now points at the first token after the id list, which is where every switch
            // block below starts reading.
            pIndex++;
            // -d removes entry N (1-based) from lists, combos and multiline edit boxes. Controls
            // holding one caption (buttons, links, tab pages, group boxes, check boxes, radios,
            // text) lose their caption whatever N is, and menu items are removed from their parent
            // menu. With no token after the ids, this block and every later block are skipped.
            if (bRemove)
            {
                // remove item at number
                if (pIndex >= param.Length)
                {
                    return;
                }
                // A non-numeric position becomes 0, so number ends at -1 after the decrement, and
                // no list accepts that. "/did -d foo 5 2" removes the second entry, at index 1.
                int number = Num.ToInt(Num.ExtractNumber(param[pIndex]), 0);
                number--;
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item == null)
                    {
                        if (DialogForms[dialog].Menu != null)
                        {
                            MenuItem menuItem = FindMenuItem(DialogForms[dialog].Menu.MenuItems, id);
                            menuItem?.Parent.MenuItems.Remove(menuItem);
                        }
                    }
                    else
                    {
                        DialogButton button = item as DialogButton;
                        if (button != null)
                        {
                            button.Text = string.Empty;
                        }
                        DialogLink link = item as DialogLink;
                        if (link != null)
                        {
                            link.Text = string.Empty;
                        }
                        TabPage tab = item as TabPage;
                        if (tab != null)
                        {
                            tab.Text = string.Empty;
                        }
                        DialogCombo combo = item as DialogCombo;
                        if (combo != null)
                        {
                            // A drop-down-list combo only removes by position. An editable combo
                            // given position 0 (number -1) clears its edit text instead.
                            if (combo.DropDownStyle == ComboBoxStyle.DropDownList)
                            {
                                if (number > -1 && combo.Items.Count > 0 && number < combo.Items.Count)
                                {
                                    combo.Items.RemoveAt(number);
                                }
                            }
                            else
                            {
                                if (number == -1)
                                {
                                    combo.Text = string.Empty;
                                }
                                else
                                {
                                    if (number > -1 && combo.Items.Count > 0 && number < combo.Items.Count)
                                    {
                                        combo.Items.RemoveAt(number);
                                    }
                                }
                            }
                        }
                        DialogListBox listbox = item as DialogListBox;
                        if (listbox != null)
                        {
                            if (number > -1 && listbox.Items.Count > 0 && number < listbox.Items.Count)
                            {
                                // IgnoreSelection is raised around the removal and lowered right
                                // after. Every programmatic change to a DialogListBox or
                                // DialogCheckedListBox in this file is bracketed the same way.
                                listbox.IgnoreSelection = true;
                                listbox.Items.RemoveAt(number);
                                listbox.IgnoreSelection = false;
                            }
                        }
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            if (number > -1 && clistbox.Items.Count > 0 && number < clistbox.Items.Count)
                            {
                                clistbox.IgnoreSelection = true;
                                clistbox.Items.RemoveAt(number);
                                clistbox.IgnoreSelection = false;
                            }
                        }
                        DialogText dialogtext = item as DialogText;
                        if (dialogtext != null)
                        {
                            dialogtext.Text = string.Empty;
                            dialogtext.Invalidate();
                        }
                        GroupBox group = item as GroupBox;
                        if (group != null)
                        {
                            group.Text = string.Empty;
                        }
                        DialogCheckBox check = item as DialogCheckBox;
                        if (check != null)
                        {
                            check.Text = string.Empty;
                        }
                        DialogRadioButton radio = item as DialogRadioButton;
                        if (radio != null)
                        {
                            radio.Text = string.Empty;
                        }
                        TextBoxFix textbox = item as TextBoxFix;
                        // Multiline edit boxes work on the WrappedLines list. After the change the
                        // entries are rejoined with no separator, so the line breaks come from the
                        // entries themselves. Empty or single-line boxes are left alone.
                        if (textbox != null && textbox.Multiline && !string.IsNullOrEmpty(textbox.Text))
                        {
                            var lines = textbox.WrappedLines;
                            if (number > -1 && lines.Count > 0 && number < lines.Count)
                            {
                                lines.RemoveAt(number);
                                textbox.Text = string.Join("", lines.ToArray());
                            }
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null && rtextbox.Multiline && !string.IsNullOrEmpty(rtextbox.Text))
                        {
                            var lines = rtextbox.WrappedLines;
                            if (number > -1 && lines.Count > 0 && number < lines.Count)
                            {
                                lines.RemoveAt(number);
                                rtextbox.Text = string.Join("", lines.ToArray());
                            }
                        }
                    }
                }
            }

            // -t makes each listed button the accept button in turn, so with several button ids
            // the last one wins. Other control types are ignored.
            if (bDefaultBtn)
            {
                foreach (string id in itemIds)
                {
                    DialogButton button = FindControl(dialog, id) as DialogButton;
                    if (button != null)
                    {
                        DialogForms[dialog].AcceptButton = button;
                    }
                }
            }

            // -r empties captions and edit text, clears combos through both Text and
            // DialogCombo.Clear, and removes all list items. Menu items and other control types
            // are untouched.
            if (bClear)
            {
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        DialogLink link = item as DialogLink;
                        if (link != null)
                        {
                            link.Text = string.Empty;
                        }
                        GroupBox group = item as GroupBox;
                        if (group != null)
                        {
                            group.Text = string.Empty;
                        }
                        DialogCombo combo = item as DialogCombo;
                        if (combo != null)
                        {
                            combo.Text = string.Empty;
                            combo.Clear();
                        }
                        DialogButton button = item as DialogButton;
                        if (button != null)
                        {
                            button.Text = string.Empty;
                        }
                        TextBoxFix textbox = item as TextBoxFix;
                        if (textbox != null)
                        {
                            textbox.Text = string.Empty;
                        }
                        DialogCheckBox check = item as DialogCheckBox;
                        if (check != null)
                        {
                            check.Text = string.Empty;
                        }
                        DialogRadioButton radio = item as DialogRadioButton;
                        if (radio != null)
                        {
                            radio.Text = string.Empty;
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null)
                        {
                            rtextbox.Text = string.Empty;
                        }
                        DialogListBox listbox = item as DialogListBox;
                        if (listbox != null)
                        {
                            listbox.IgnoreSelection = true;
                            listbox.Items.Clear();
                            listbox.IgnoreSelection = false;
                        }
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            clistbox.IgnoreSelection = true;
                            clistbox.Items.Clear();
                            clistbox.IgnoreSelection = false;
                        }
                        TabPage tab = item as TabPage;
                        if (tab != null)
                        {
                            tab.Text = string.Empty;
                        }
                        DialogText dialogtext = item as DialogText;
                        if (dialogtext != null)
                        {
                            dialogtext.Text = string.Empty;
                            dialogtext.Invalidate();
                        }
                    }
                }
            }
            
            // -a takes the remaining tokens, joined by single spaces and trimmed. Combos and lists
            // get a new entry, edit boxes and tab page captions get the text appended with no
            // separator, and other captions are replaced. Ids that resolve only to menu items are
            // skipped, because item must be non-null.
            if (bAdd)
            {
                string text = string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        if (DialogForms[dialog].Menu != null)
                        {
                            FindMenuItem(DialogForms[dialog].Menu.MenuItems, id);
                        }
                        DialogLink link = item as DialogLink;
                        if (link != null)
                        {
                            link.Text = text;
                        }
                        GroupBox group = item as GroupBox;
                        if (group != null)
                        {
                            group.Text = text;
                        }
                        DialogCombo combo = item as DialogCombo;
                        if (combo != null)
                        {
                            combo.Add(text);
                        }
                        DialogButton button = item as DialogButton;
                        if (button != null)
                        {
                            button.Text = text;
                        }
                        DialogListBox listbox = item as DialogListBox;
                        if (listbox != null)
                        {
                            listbox.IgnoreSelection = true;
                            listbox.Items.Add(text);
                            listbox.IgnoreSelection = false;
                        }
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            clistbox.IgnoreSelection = true;
                            clistbox.Items.Add(text);
                            clistbox.IgnoreSelection = false;
                        }
                        DialogCheckBox check = item as DialogCheckBox;
                        if (check != null)
                        {
                            check.Text = text;
                        }
                        DialogRadioButton radio = item as DialogRadioButton;
                        if (radio != null)
                        {
                            radio.Text = text;
                        }
                        DialogText dialogtext = item as DialogText;
                        if (dialogtext != null)
                        {
                            dialogtext.Text = text;
                            dialogtext.Invalidate();
                        }
                        TextBoxFix textbox = item as TextBoxFix;
                        if (textbox != null)
                        {
                            // For a non-empty multiline box with a vertical scroll bar, the caret
                            // is moved to the end and scrolled into view so the appended text can
                            // be seen.
                            if (textbox.Multiline && !string.IsNullOrEmpty(textbox.Text))
                            {
                                textbox.Text += text;
                                if (textbox.ScrollBars == ScrollBars.Vertical || textbox.ScrollBars == ScrollBars.Both)
                                {
                                    textbox.SelectionStart = textbox.TextLength;
                                    textbox.ScrollToCaret();
                                }
                            }
                            else
                            {
                                textbox.Text += text;
                            }
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null)
                        {
                            if (rtextbox.Multiline && !string.IsNullOrEmpty(rtextbox.Text))
                            {
                                rtextbox.Text += text;
                            }
                            else
                            {
                                rtextbox.Text += text;
                            }
                        }
                        TabPage tab = item as TabPage;
                        if (tab != null)
                        {
                            tab.Text += text;
                        }
                    }
                }
            }

            // -o overwrites entry N (1-based) with the text after the number. In lists and combos,
            // an empty list or an N beyond the count appends instead, while N=0 on a non-empty
            // list changes nothing. With 3 items, "/did -o foo 5 7 hi" adds "hi" as item 4.
            // Captioned controls take the text whatever N is.
            if (bOverwrite)
            {
                // Set item at number
                if (pIndex >= param.Length)
                {
                    return;
                }
                string text = string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                int number = Num.ToInt(Num.ExtractNumber(param[pIndex]), 0);
                number--;
                // Advancing pIndex here shifts the arguments read by every later block of the same
                // command.
                pIndex++;
                string diditem = string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                foreach (string id in itemIds)
                {
                    if (DialogForms[dialog].Menu != null)
                    {
                        MenuItem menuItem = FindMenuItem(DialogForms[dialog].Menu.MenuItems, id);
                        if (menuItem != null)
                        {
                            menuItem.Text = text;
                        }
                    }
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        DialogButton button = item as DialogButton;
                        if (button != null)
                        {
                            button.Text = diditem;
                        }
                        DialogLink link = item as DialogLink;
                        if (link != null)
                        {
                            link.Text = diditem;
                        }
                        TabPage tab = item as TabPage;
                        if (tab != null)
                        {
                            tab.Text = diditem;
                        }
                        GroupBox group = item as GroupBox;
                        if (group != null)
                        {
                            group.Text = diditem;
                        }
                        DialogText dialogtext = item as DialogText;
                        if (dialogtext != null)
                        {
                            dialogtext.Text = diditem;
                            dialogtext.Invalidate();
                        }
                        DialogCheckBox check = item as DialogCheckBox;
                        if (check != null)
                        {
                            check.Text = diditem;
                        }
                        DialogRadioButton radio = item as DialogRadioButton;
                        if (radio != null)
                        {
                            radio.Text = diditem;
                        }
                        DialogCombo combo = item as DialogCombo;
                        if (combo != null)
                        {
                            if (combo.Items.Count == 0 || number + 1 > combo.Items.Count)
                            {
                                combo.Items.Add(diditem);
                            }
                            else if (number > -1 && number < combo.Items.Count && combo.Items.Count > 0)
                            {
                                combo.Items[number] = diditem;
                            }
                        }
                        DialogListBox listbox = item as DialogListBox;
                        if (listbox != null)
                        {
                            listbox.IgnoreSelection = true;
                            if (listbox.Items.Count == 0 || number + 1 > listbox.Items.Count)
                            {
                                listbox.Items.Add(diditem);
                            }
                            else if (number > -1 && number < listbox.Items.Count && listbox.Items.Count > 0)
                            {
                                listbox.Items[number] = diditem;
                            }
                            listbox.IgnoreSelection = false;

                        }
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            clistbox.IgnoreSelection = true;
                            if (clistbox.Items.Count == 0 || number + 1 > clistbox.Items.Count)
                            {
                                clistbox.Items.Add(diditem);
                            }
                            else if (number > -1 && number < clistbox.Items.Count && clistbox.Items.Count > 0)
                            {
                                clistbox.Items[number] = diditem;
                            }
                            clistbox.IgnoreSelection = false;
                        }
                        TextBoxFix textbox = item as TextBoxFix;
                        if (textbox != null)
                        {
                            // A multiline edit box replaces the WrappedLines entry at N and
                            // rejoins the list; an N outside the entries changes nothing. A
                            // single-line box is replaced whole.
                            if (textbox.Multiline)
                            {
                                var lines = textbox.WrappedLines;
                                if (number > -1 && number < lines.Count)
                                {
                                    lines[number] = diditem;
                                    textbox.Text = string.Join("", lines.ToArray());
                                }
                            }
                            else
                            {
                                textbox.Text = diditem;
                            }
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null)
                        {
                            if (rtextbox.Multiline)
                            {
                                var lines = rtextbox.WrappedLines;
                                if (number > -1 && number < lines.Count)
                                {
                                    lines[number] = diditem;
                                    rtextbox.Text = string.Join("", lines.ToArray());
                                }
                            }
                            else
                            { 
                                rtextbox.Text = diditem;
                            }
                        }
                        else if (textbox == null && combo == null && listbox == null && clistbox == null)
                        {
                            item.Text = diditem;
                        }
                    }
                }
            }
            
            
            // -i inserts the text at position N (1-based). A missing or negative number is an
            // error, and 0 is treated as 1. "/did -i foo 5 3 hi" inserts at index 2. Captioned
            // controls and tab pages simply take the text as their caption.
            if (bInsert)
            {
                // Add item at line number
                if (pIndex >= param.Length)
                {
                    return;
                }
                string number = Num.ExtractNumber(param[pIndex]);
                int inumber = Num.ToInt(number, 0);
                // ExtractNumber gives an empty string when the token has no digits, and that is
                // rejected here instead of being read as 0.
                if (inumber < 0 || string.IsNullOrEmpty(number))
                {
                    Scripting.ShowScriptError(script, "/did: " + Language.InvalidParameters, line);
                    return;
                }
                if (inumber == 0)
                {
                    inumber = 1;
                }
                pIndex++;
                inumber--;
                string diditem = string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        TabPage tab = item as TabPage;
                        if (tab != null)
                        {
                            tab.Text = diditem;
                        }
                        DialogCombo combo = item as DialogCombo;
                        if (combo != null)
                        {
                            if (combo.DropDownStyle == ComboBoxStyle.DropDownList)
                            {
                                // Both combo styles behave the same way: past the end the text is
                                // appended, otherwise it is inserted at the index. With 2 items,
                                // N=4 (index 3) appends.
                                if (inumber > combo.Items.Count)
                                {
                                    combo.Add(diditem);
                                }
                                else
                                {
                                    combo.Insert(inumber, diditem);
                                }
                            }
                            else
                            {
                                if (inumber > combo.Items.Count)
                                {
                                    combo.Add(diditem);
                                }
                                else
                                {
                                    combo.Insert(inumber, diditem);
                                }
                            }
                            
                        }
                        DialogLink link = item as DialogLink;
                        if (link != null)
                        {
                            link.Text = diditem;
                        }
                        GroupBox group = item as GroupBox;
                        if (group != null)
                        {
                            group.Text = diditem;
                        }
                        DialogButton button = item as DialogButton;
                        if (button != null)
                        {
                            button.Text = diditem;
                        }
                        DialogCheckBox check = item as DialogCheckBox;
                        if (check != null)
                        {
                            check.Text = string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                        }
                        DialogRadioButton radio = item as DialogRadioButton;
                        if (radio != null)
                        {
                            radio.Text = string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                        }
                        DialogText dialogtext = item as DialogText;
                        if (dialogtext != null)
                        {
                            dialogtext.Text = string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                            dialogtext.Invalidate();
                        }
                        DialogListBox listbox = item as DialogListBox;
                        if (listbox != null)
                        {
                            // Lists accept an index up to their count, so N = count+1 appends at
                            // the end and anything larger is ignored.
                            if (inumber > -1 && inumber <= listbox.Items.Count)
                            {
                                listbox.IgnoreSelection = true;
                                listbox.Items.Insert(inumber, diditem);
                                listbox.IgnoreSelection = false;
                            }
                        }
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            if (inumber > -1 && inumber <= clistbox.Items.Count)
                            {
                                clistbox.IgnoreSelection = true;
                                clistbox.Items.Insert(inumber, diditem);
                                clistbox.IgnoreSelection = false;
                            }
                        }
                        TextBoxFix textbox = item as TextBoxFix;
                        if (textbox != null)
                        {
                            // A non-empty multiline box inserts a new entry ending in
                            // Environment.NewLine before the existing entry at N, but only when N
                            // falls within the current entries. Empty or single-line boxes get the
                            // text appended instead.
                            if (textbox.Multiline && !string.IsNullOrEmpty(textbox.Text))
                            {
                                var lines = textbox.WrappedLines;
                                if (inumber > -1 && lines.Count > 0 && inumber < lines.Count)
                                {
                                    lines.Insert(inumber, string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ') + Environment.NewLine);
                                    textbox.Text = string.Join("", lines.ToArray());
                                }
                            }
                            else
                            {
                                textbox.Text += string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                            }
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null)
                        {
                            if (rtextbox.Multiline && !string.IsNullOrEmpty(rtextbox.Text))
                            {
                                var lines = rtextbox.WrappedLines;
                                if (inumber > -1 && lines.Count > 0 && inumber < lines.Count)
                                {
                                    lines.Insert(inumber, string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ') + Environment.NewLine);
                                    rtextbox.Text = string.Join("", lines.ToArray());
                                }
                            }
                            else
                            {
                                rtextbox.Text += string.Join(" ", param, pIndex, param.Length - pIndex).Trim(' ');
                            }
                        }
                    }
                }
            }
        
            // -n and -m set ReadOnly on edit boxes. With both, -m runs later and leaves the boxes
            // read-only.
            if (bEditable)
            {
                // Make edit boxes editable
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        TextBoxFix textbox = item as TextBoxFix;
                        if (textbox != null)
                        {
                            textbox.ReadOnly = false;
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null)
                        {
                            rtextbox.ReadOnly = false;
                        }
                    }
                } 
            }

            if (bReadOnly)
            {
                // Make edit boxes read-only
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        TextBoxFix textbox = item as TextBoxFix;
                        if (textbox != null)
                        {
                            textbox.ReadOnly = true;
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null)
                        {
                            rtextbox.ReadOnly = true;
                        }
                    }
                }
            }

            // -e and -b act on controls or, failing that, on menu items. With both, -b runs later
            // and the items end disabled.
            if (bEnable)
            {
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item == null)
                    {
                        if (DialogForms[dialog].Menu != null)
                        {
                            MenuItem menuItem = FindMenuItem(DialogForms[dialog].Menu.MenuItems, id);
                            if (menuItem != null)
                            {
                                menuItem.Enabled = true;
                            }
                        }
                    }   
                    else
                    {
                        item.Enabled = true;
                    }
                }
            }

            if (bDisable)
            {
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item == null)
                    {
                        if (DialogForms[dialog].Menu != null)
                        {
                            MenuItem menuItem = FindMenuItem(DialogForms[dialog].Menu.MenuItems, id);
                            if (menuItem != null)
                            {
                                menuItem.Enabled = false;
                            }
                        }
                    }
                    else
                    {
                        item.Enabled = false;
                    }
                }
            }

            // -h on a tab page hides the page's parent, the tab control. Other items are recorded
            // in HiddenItems and hidden, together with the DialogTabItem that FindDialogItem
            // returns for the id.
            if (bHide)
            {
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        TabPage tab = item as TabPage;
                        if (tab != null)
                        {
                            if (tab.Parent != null)
                            {
                                tab.Parent.Visible = false;
                            }
                        }
                        else
                        {
                            if (!DialogForms[dialog].HiddenItems.ContainsKey(id))
                            {
                                DialogForms[dialog].HiddenItems.Add(id, true);
                            }
                            item.Visible = false;
                            DialogTabItem newtab = DialogForms[dialog].FindDialogItem(id);
                            if (newtab != null)
                            {
                                newtab.Visible = false;
                            }
                        }
                    }
                }
            }

            // -v undoes -h: the id leaves HiddenItems and its DialogTabItem is made visible. The
            // control itself is shown directly only when the dialog has no CustomTabControl;
            // otherwise ToggleVisibleTabItems is called once after the loop.
            if (bShow)
            {
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        TabPage tab = item as TabPage;
                        if (tab != null)
                        {
                            if (tab.Parent != null)
                            {
                                tab.Parent.Visible = true;
                            }
                        }
                        else
                        {
                            if (DialogForms[dialog].HiddenItems.ContainsKey(id))
                            {
                                DialogForms[dialog].HiddenItems.Remove(id);
                            }
                            if (DialogForms[dialog].CustomTabControl == null)
                            {
                                if (!item.Visible)
                                {
                                    item.Visible = true;
                                }
                            }
                            DialogTabItem newtab = DialogForms[dialog].FindDialogItem(id);
                            if (newtab != null)
                            {
                                newtab.Visible = true;
                            }
                        }
                    }
                }
                if (DialogForms[dialog].CustomTabControl != null)
                {
                    DialogForms[dialog].ToggleVisibleTabItems();
                }
            }

            // -f selects a tab page on the dialog's tab control with BlockEvents raised during the
            // change. It leaves the tab control itself alone and gives focus to any other control.
            if (bFocus)
            {
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        // These are exact type checks. A TabPage id selects the page, and the
                        // TabControlFix itself is skipped when the dialog has a custom tab
                        // control.
                        if (item.GetType() == typeof(TabPage) && DialogForms[dialog].CustomTabControl != null)
                        {
                            DialogForms[dialog].CustomTabControl.BlockEvents = true;
                            DialogForms[dialog].CustomTabControl.SelectedTab = (TabPage)item;
                            DialogForms[dialog].CustomTabControl.BlockEvents = false;
                        }
                        else if (!(item.GetType() == typeof(TabControlFix) && DialogForms[dialog].CustomTabControl != null))
                        {
                            item.Focus();
                        }
                    }
                }
            }

            // -g loads an image into picture boxes. An optional integer icon index comes first,
            // then the path, taken as the first element returned by Strings.SplitQuotes and
            // resolved by Files.FindPath. A file that doesn't exist does nothing.
            if (bIcon)
            {
                int iconIndex = 0;
                if (pIndex < param.Length && Num.IsIntNumeric(param[pIndex]))
                {
                    iconIndex = Num.ToInt(Num.ExtractNumber(param[pIndex]), 0);
                    pIndex++;
                }

                // Use first element from quotes
                string parameter = string.Empty;
                var quote = Strings.SplitQuotes(string.Join(" ", param, pIndex, param.Length - pIndex), false);
                if (quote.Count > 0)
                {
                    parameter = Files.FindPath(quote[0]);
                }

                if (File.Exists(parameter))
                {
                    foreach (string id in itemIds)
                    {
                        if (FindControl(dialog, id) is DialogPictureBox pic)
                        {
                            // Tag keeps the image path, and the $did text query returns it for
                            // picture boxes.
                            pic.Tag = parameter;
                            // Set image, resize it to size of iconbox if larger – centred
                            Image img = Files.ImageFromFile(parameter, -1, iconIndex);
                            if (img != null)
                            {
                                // Only images larger than the box in either direction are scaled;
                                // smaller ones are assigned unchanged and not centred.
                                if (img.Width > pic.Width || img.Height > pic.Height)
                                {
                                    Image resizedImg = null;
                                    try
                                    {
                                        Rectangle newSize = Rectangle.Empty;
                                        Size imgSize = img.Size;
                                        resizedImg = new Bitmap(pic.ClientSize.Width, pic.ClientSize.Height);
                                        using (Graphics g = Graphics.FromImage(resizedImg))
                                        {
                                            // Calculate Min Ratio
                                            float ratio = Math.Min((float)g.VisibleClipBounds.Width / imgSize.Width, g.VisibleClipBounds.Height / imgSize.Height);
                                            
                                            // The bitmap is the box's client size, and the smaller
                                            // scale factor keeps the aspect ratio while the
                                            // offsets centre the result. A 64x48 image in a 32x32
                                            // box gives ratios 0.5 and 0.667, so it is drawn at
                                            // 32x24 with offset (0, 4).
                                            newSize.Width = (int) (imgSize.Width * ratio);
                                            newSize.Height = (int) (imgSize.Height * ratio);
                                            newSize.X = ((int)g.VisibleClipBounds.Width - newSize.Width) / 2;
                                            newSize.Y = ((int)g.VisibleClipBounds.Height - newSize.Height) / 2;
                                            newSize.Intersect(Rectangle.Round(g.VisibleClipBounds));
                                            
                                            g.DrawImage(img, newSize);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // If drawing throws, the exception is swallowed and the box
                                    // receives whatever bitmap was created, possibly blank, or
                                    // null.
                                    pic.Image = resizedImg;
                                }
                                else
                                {
                                    pic.Image = img;
                                }
                            }
                        }
                    }
                }
            }

            // -c selects. Leaf menu items are checked, scroll bars get a value, and tab pages
            // become selected. Combos select by position or by item, check boxes and radios are
            // checked, lists select a 1-based position, and edit boxes select text on a line.
            if (bSelect)
            {
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item == null)
                    {
                        if (DialogForms[dialog].Menu != null)
                        {
                            MenuItem menuItem = FindMenuItem(DialogForms[dialog].Menu.MenuItems, id);
                            // Only menu items with no submenu can be checked.
                            if (menuItem != null && menuItem.MenuItems.Count == 0)
                            {
                                menuItem.Checked = true;
                            }
                        }
                    }
                    else
                    {
                        ScrollBar scrollbar = item as ScrollBar;
                        if (scrollbar != null)
                        {
                            // The whole rest of the command is scanned for a number; values
                            // outside Minimum..Maximum are ignored.
                            int value = Num.ToInt(Num.ExtractNumber(string.Join(" ", param, pIndex, param.Length - pIndex)), 0);
                            if (value >= scrollbar.Minimum && value <= scrollbar.Maximum)
                            {
                                scrollbar.Value = value;
                            }
                        }
                        TabPage tabpage = item as TabPage;
                        if (tabpage != null)
                        {
                            // Tab pages are selected on CustomTabControl without the BlockEvents
                            // bracket that -f uses.
                            DialogForms[dialog].CustomTabControl.SelectedTab = tabpage;
                        }
                        DialogCombo combo = item as DialogCombo;
                        if (combo != null)
                        {
                            try
                            {
                                string txt = string.Join(" ", param, pIndex, param.Length - pIndex);
                                // A numeric argument is a 1-based position; anything else is
                                // matched against the items. Errors, such as a position outside
                                // the list, are swallowed.
                                if (Num.IsNumeric(txt))
                                {
                                    combo.SelectedIndex = Num.ToInt(Num.ExtractNumber(txt), 0) - 1;
                                }
                                else
                                {
                                    combo.SelectedItem = txt;
                                }
                            }
                            catch { }
                        }
                        DialogCheckBox check = item as DialogCheckBox;
                        if (check != null)
                        {
                            check.Checked = true;
                        }
                        DialogRadioButton radio = item as DialogRadioButton;
                        if (radio != null)
                        {
                            radio.Checked = true;
                        }
                        DialogListBox listbox = item as DialogListBox;
                        if (listbox != null)
                        {
                            if (listbox.Items.Count > 0)
                            {
                                try
                                {
                                    listbox.IgnoreSelection = true;
                                    // Without -k the previous selection is cleared first, so -k
                                    // adds to a multi-selection. With -a in the same command the
                                    // last item, the one just added, is selected instead of a
                                    // position. A missing position makes the indexing throw; the
                                    // exception is swallowed after the clearing has already
                                    // happened.
                                    if (!bKeepSelection)
                                    {
                                        listbox.ClearSelected();
                                    }
                                    if (!bAdd)
                                    {
                                        listbox.SelectedIndex = Num.ToInt(param[pIndex], 0) - 1;
                                    }
                                    else
                                    {
                                        if (listbox.Items.Count > 0)
                                        {
                                            listbox.SelectedIndex = listbox.Items.Count - 1;
                                        }
                                    }
                                }
                                catch { }
                                finally
                                {
                                    listbox.IgnoreSelection = false;
                                }
                            }
                        }
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            if (clistbox.Items.Count > 0)
                            {
                                try
                                {
                                    clistbox.IgnoreSelection = true;
                                    if (!bKeepSelection)
                                    {
                                        clistbox.ClearSelected();
                                    }
                                    if (!bAdd)
                                    {
                                        clistbox.SelectedIndex = Num.ToInt(Num.ExtractNumber(param[pIndex]), 0) - 1;
                                    }
                                    else
                                    {
                                        if (clistbox.Items.Count > 0)
                                        {
                                            clistbox.SelectedIndex = clistbox.Items.Count - 1;
                                        }
                                    }
                                }
                                catch { }
                                finally
                                {
                                    clistbox.IgnoreSelection = false;
                                }
                            }
                        }
                        TextBoxFix textbox = item as TextBoxFix;
                        if (textbox != null)
                        {
                            // Edit boxes take a 1-based line, then an optional character offset
                            // within that line and an optional length; the line must be below
                            // Lines.Length. "/did -c foo 4 2 3 5" selects 5 characters starting 3
                            // characters into the second line and scrolls to it.
                            int linenumber = pIndex < param.Length ? Num.ToInt(Num.ExtractNumber(param[pIndex]), 0) - 1 : -1;
                            if (linenumber > -1 && linenumber < textbox.Lines.Length)
                            {
                                int start = textbox.GetFirstCharIndexFromLine(linenumber);
                                if (start > -1)
                                {
                                    int length = 0;
                                    if ((pIndex + 1) < param.Length)
                                    {
                                        start += Num.ToInt(Num.ExtractNumber(param[pIndex + 1]), 0);
                                        if ((pIndex + 2) < param.Length)
                                        {
                                            length = Num.ToInt(Num.ExtractNumber(param[pIndex + 2]), 0);
                                        }
                                    }
                                    textbox.Select(start, length);
                                    textbox.ScrollToCaret();
                                } 
                            }
                        }
                        CustomRichTextBox rtextbox = item as CustomRichTextBox;
                        if (rtextbox != null)
                        {
                            int linenumber = pIndex < param.Length ? Num.ToInt(Num.ExtractNumber(param[pIndex]), 0) - 1 : -1;
                            if (linenumber > -1 && linenumber < rtextbox.Lines.Length)
                            {
                                int start = rtextbox.GetFirstCharIndexFromLine(linenumber);
                                if (start > -1)
                                {
                                    int length = 0;
                                    if ((pIndex + 1) < param.Length)
                                    {
                                        start += Num.ToInt(Num.ExtractNumber(param[pIndex + 1]), 0);
                                        if ((pIndex + 2) < param.Length)
                                        {
                                            length = Num.ToInt(Num.ExtractNumber(param[pIndex + 2]), 0);
                                        }
                                    }
                                    rtextbox.Select(start, length);
                                    rtextbox.ScrollToCaret();
                                }
                            }
                        }
                    }
                }
            }
            
            // -u reads a number from the rest of the command, and 0 or none gives -1. Lists then
            // clear all selection, or deselect just that 1-based position. Checked lists clear
            // their selection for -1 and otherwise uncheck that item. Check boxes, radios and leaf
            // menu items are unchecked.
            if (bUncheck)
            {
                int number = Num.ToInt(Num.ExtractNumber(string.Join(" ", param, pIndex, param.Length - pIndex)), 0);
                number--;
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item == null)
                    {
                        if (DialogForms[dialog].Menu != null)
                        {
                            MenuItem menuItem = FindMenuItem(DialogForms[dialog].Menu.MenuItems, id);
                            if (menuItem != null && menuItem.MenuItems.Count == 0)
                            {
                                menuItem.Checked = false;
                            }
                        }
                    }
                    else
                    {
                        TabPage tabpage = item as TabPage;
                        if (tabpage != null)
                        {
                            if (DialogForms[dialog].CustomTabControl.SelectedTab == tabpage)
                            {
                                DialogForms[dialog].CustomTabControl.SelectedTab = tabpage;
                            }
                        }
                        DialogRadioButton radio = item as DialogRadioButton;
                        if (radio != null)
                        {
                            radio.Checked = false;
                        }
                        DialogCheckBox check = item as DialogCheckBox;
                        if (check != null)
                        {
                            check.Checked = false;
                        }
                        DialogListBox listbox = item as DialogListBox;
                        if (listbox != null)
                        {
                            listbox.IgnoreSelection = true;
                            if (number < 0)
                            {
                                listbox.ClearSelected();
                            }
                            else if(listbox.SelectedIndices.Contains(number))
                            {
                                listbox.SelectedIndices.Remove(number);
                            }
                            listbox.IgnoreSelection = false;
                        }
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            clistbox.IgnoreSelection = true;
                            if (number < 0)
                            {
                                clistbox.ClearSelected();
                            }
                            else if (clistbox.Items.Count > 0 && number < clistbox.Items.Count)
                            {
                                clistbox.SetItemChecked(number, false);
                            }
                            clistbox.IgnoreSelection = false;
                        }
                    }
                }
            }

            // -s checks item N (1-based) in checked lists. N below 1 ends the command, which also
            // skips -l.
            if (bCheck)
            {
                int number = Num.ToInt(Num.ExtractNumber(string.Join(" ", param, pIndex, param.Length - pIndex)), 0);
                if (number < 1)
                {
                    return;
                }
                number--;
                foreach (string id in itemIds)
                {
                    Control item = FindControl(dialog, id);
                    if (item != null)
                    {
                        DialogCheckedListBox clistbox = item as DialogCheckedListBox;
                        if (clistbox != null)
                        {
                            if (clistbox.Items.Count > 0 && number < clistbox.Items.Count)
                            {
                                clistbox.SetItemChecked(number, true);
                            }
                        }
                    }
                }
            }
            
            // -l unchecks item N in checked lists, but only when at least one item is checked and
            // N is within range. N below 1 returns.
            if (bListUncheck)
            {
                int number = Num.ToInt(Num.ExtractNumber(string.Join(" ", param, pIndex, param.Length - pIndex)), 0);
                if (number < 1)
                {
                    return;
                }
                number--;
                foreach (string id in itemIds)
                {
                    if (FindControl(dialog, id) is DialogCheckedListBox clistbox && clistbox.CheckedItems.Count > 0 && number < clistbox.Items.Count)
                    {
                        clistbox.SetItemChecked(number, false);
                    }
                }
            }
        }

        /// <summary>
        /// Token-joined contents for the $didtok identifier. With three or more parameters they are
        /// dialog, id and character code; with fewer, the dialog comes from the script's $dname
        /// variable and the parameters are id and character code. Lists and combos join their items
        /// and edit boxes their Lines with that character, so code 44 with items a, b, c gives
        /// "a,b,c". An unknown dialog or control returns an empty string.
        /// </summary>
        internal static string DidTok(List<string> parameters, Script script)
        {
            string dialogname = string.Empty;
            if (parameters.Count > 2)
            {
                dialogname = parameters[0];
            }
            else if (script.Variables.ContainsKey("$dname"))
            {
                dialogname = script.Variables["$dname"];
            }
            string id = (parameters.Count > 2 ? parameters[1] : parameters[0]);
            // A non-numeric code becomes 0, so the items are joined with the NUL character.
            var token = (char)(parameters.Count > 2 ? Num.ToInt(Num.ExtractNumber(parameters[2]), 0) : Num.ToInt(Num.ExtractNumber
                (parameters[1]), 0));
            if (!DialogForms.ContainsKey(dialogname))
            {
                return string.Empty;
            }

            Control item = FindControl(dialogname, id);
            if (item == null)
            {
                return string.Empty;
            }

            DialogCombo combo = item as DialogCombo;
            if (combo != null)
            {
                string[] items = new string[combo.Items.Count];
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    items[i] = combo.Items[i].ToString();
                }
                return string.Join(token.ToString(), items, 0, items.Length);
            }
            DialogListBox listbox = item as DialogListBox;
            if (listbox != null)
            {
                string[] items = new string[listbox.Items.Count];
                for (int i = 0; i < listbox.Items.Count; i++)
                {
                    items[i] = listbox.Items[i].ToString();
                }
                return string.Join(token.ToString(), items, 0, items.Length);
            }
            DialogCheckedListBox clistbox = item as DialogCheckedListBox;
            if (clistbox != null)
            {
                string[] items = new string[clistbox.Items.Count];
                for (int i = 0; i < clistbox.Items.Count; i++)
                {
                    items[i] = clistbox.Items[i].ToString();
                }
                return string.Join(token.ToString(), items, 0, items.Length);
            }
            TextBoxFix textbox = item as TextBoxFix;
            if (textbox != null)
            {
                return string.Join(token.ToString(), textbox.Lines, 0, textbox.Lines.Length);
            }
            CustomRichTextBox rtextbox = item as CustomRichTextBox;
            if (rtextbox != null)
            {
                return string.Join(token.ToString(), rtextbox.Lines, 0, rtextbox.Lines.Length);
            }
            return string.Empty;
        }

        /// <summary>
        /// Handles the /didtok command: dialog name, id list, a character code, then text split on
        /// that character. Each part is added to every listed combo, list or multiline edit box. A
        /// switch token is skipped without its letters being read. "/didtok foo 5 44 a,b,,c" adds
        /// a, b and c, because empty parts are dropped.
        /// </summary>
        internal static void DidTok(string[] param, Script script, int line)
        {
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/didtok: " + Language.InsufficientParameters, line);
                return;
            }
            int pIndex = 1;
            
            if (pIndex < param.Length && !string.IsNullOrEmpty(param[pIndex]) && param[pIndex][0] == '-')
            {
                pIndex++;
            }

            if (pIndex >= param.Length)
            {
                Scripting.ShowScriptError(script, "/didtok: " + Language.InsufficientParameters, line);
                return;
            }

            string dialog = param[pIndex];
            pIndex++;

            if (!DialogForms.ContainsKey(dialog))
            {
                // Invalid dialog name
                Scripting.ShowScriptError(script, "/didtok: " + Language.InvalidParameters, line);
                return;
            }

            if (pIndex >= param.Length)
            {
                Scripting.ShowScriptError(script, "/didtok: " + Language.InsufficientParameters, line);
                return;
            }

            var ids = DidItems(param[pIndex]);
            pIndex++;
            // Only a single-id list is checked for an existing control here. With several ids,
            // those that don't resolve are skipped in the loop below.
            if (ids.Count == 0 || (ids.Count == 1 && FindControl(dialog, ids[0]) == null))
            {
                Scripting.ShowScriptError(script, "/didtok: " + string.Format("'{0}' invalid id '{1}'", dialog, param[pIndex-1]), line);
                return;
            }

            if (pIndex >= param.Length)
            {
                Scripting.ShowScriptError(script, "/didtok: " + Language.InsufficientParameters, line);
                return;
            }

            // The separator is the character with the given code; a non-numeric code gives 0.
            var token = (char) Num.ToInt(Num.ExtractNumber(param[pIndex]), 0);
            pIndex++;
            // The remaining tokens are rejoined with single spaces before splitting, so spaces
            // next to the separator stay part of the entries. param is reused to hold the parts.
            param = string.Join(" ", param, pIndex, param.Length - pIndex).Split(new[]{token}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var id in ids)
            {
                var item = FindControl(dialog, id);
                if (item != null)
                {
                    var combo = item as DialogCombo;
                    if (combo != null)
                    {
                        for (int i = 0; i < param.Length; i++)
                        {
                            combo.Add(param[i]);
                        }
                    }
                    var listbox = item as DialogListBox;
                    if (listbox != null)
                    {
                        listbox.IgnoreSelection = true;
                        for (int i = 0; i < param.Length; i++)
                        {
                            listbox.Items.Add(param[i]);
                        }

                        listbox.IgnoreSelection = false;
                    }
                    var clistbox = item as DialogCheckedListBox;
                    if (clistbox != null)
                    {
                        clistbox.IgnoreSelection = true;
                        for (int i = 0; i < param.Length; i++)
                        {
                            clistbox.Items.Add(param[i]);
                        }

                        clistbox.IgnoreSelection = false;
                    }
                    var textbox = item as TextBoxFix;
                    if (textbox != null && textbox.Multiline)
                    {
                        // Each part is appended to a multiline edit box after a line break.
                        // Single-line boxes are not changed.
                        for (int i = 0; i < param.Length; i++)
                        {
                            textbox.Text = textbox.Text + Environment.NewLine + param[i];
                        }
                    }
                    var rtextbox = item as CustomRichTextBox;
                    if (rtextbox != null && rtextbox.Multiline)
                    {
                        for (int i = 0; i < param.Length; i++)
                        {
                            rtextbox.Text = rtextbox.Text + Environment.NewLine + param[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// $dialog identifier. With one parameter it reads the property named by functionvariable
        /// from an existing dialog, chosen by number (0 returns the count, N the N-th in the
        /// registry's enumeration order) or by name. With two or more it creates the dialog named
        /// by the first parameter from the table in the second, with an optional parent selector
        /// third. When a modal dialog closes with OK, its result text is returned.
        /// </summary>
        internal static string Dialog(List<string> parameters, string functionvariable, Script script, int line)
        {
            if (parameters.Count == 1)
            {
                if (Num.IsNumeric(parameters[0]))
                {
                    var numberofdialogs = Num.ToInt(Num.ExtractNumber(parameters[0]), 0);
                    if (numberofdialogs == 0)
                    {
                        // N=0 returns how many dialogs are registered; an N beyond the count gives
                        // an empty string.
                        return DialogForms.Count.ToString();
                    }
                    if (numberofdialogs > 0 && numberofdialogs <= DialogForms.Count)
                    {
                        int i = 0;
                        foreach (string d in DialogForms.Keys)
                        {
                            i++;
                            if (i == numberofdialogs)
                            {
                                // An unknown or empty property returns the dialog's name, so
                                // $dialog(2) yields the name of the second dialog.
                                switch (functionvariable.ToLowerInvariant())
                                {
                                    case ".default":
                                        // .default reads DefaultButton, a different property from
                                        // the AcceptButton behind .ok.
                                        return DialogForms[d].DefaultButton != null ? DialogForms[d].DefaultButton.Name : string.Empty;
                                    case ".local":
                                        return DialogForms[d].Local ? "$true" : "$false";
                                    case ".dbu":
                                        return DialogForms[d].Dbu ? "$true" : "$false";
                                    case ".result":
                                        return DialogForms[d].ResultControl != null ? DialogForms[d].ResultControl.Name : string.Empty;
                                    case ".x":
                                        return DialogForms[d].Location.X.ToString();
                                    case ".y":
                                        return DialogForms[d].Location.Y.ToString();
                                    case ".w":
                                        return DialogForms[d].Width.ToString();
                                    case ".h":
                                        return DialogForms[d].Height.ToString();
                                    case ".cw":
                                        return DialogForms[d].ClientSize.Width.ToString();
                                    case ".ch":
                                        return DialogForms[d].ClientSize.Height.ToString();
                                    case ".title":
                                        return DialogForms[d].Text;
                                    case ".modal":
                                        return DialogForms[d].Modal ? "$true" : "$false";
                                    case ".state":
                                        // A hidden dialog reports "hidden"; otherwise the result
                                        // is the lowercased FormWindowState name: "normal",
                                        // "minimized" or "maximized".
                                        return DialogForms[d].Visible ? DialogForms[d].WindowState.ToString().ToLower() : "hidden";
                                    case ".table":
                                        return DialogForms[d].Table;
                                    case ".ok":
                                        return DialogForms[d].AcceptButton != null ? ((DialogButton)DialogForms[d].AcceptButton).Name : string.Empty;
                                    case ".cancel":
                                        return DialogForms[d].CancelButton != null ? ((DialogButton)DialogForms[d].CancelButton).Name : string.Empty;
                                    case ".focus":
                                        {
                                            // Follows ActiveControl through nested container
                                            // controls down to the innermost focused control. If
                                            // the dialog's active control is a container whose own
                                            // active control is an edit box, the edit box's name
                                            // is returned.
                                            ContainerControl contr = DialogForms[d];
                                            Control active = null;
                                            while (contr != null)
                                            {
                                                active = contr.ActiveControl;
                                                contr = active as ContainerControl;
                                            }
                                            return active != null ? active.Name : string.Empty;
                                        }
                                    case ".active":
                                        return DialogForms[d].Focused ? "$true" : "$false";
                                    // .tab returns the name of the selected page, or an empty
                                    // string when there is no tab control or no selection.
                                    case ".tab":
                                        return DialogForms[d].CustomTabControl != null && DialogForms[d].CustomTabControl.SelectedTab != null ? 
                                            DialogForms[d].CustomTabControl.SelectedTab.Name : string.Empty;
                                    case ".hwnd":
                                        // .hwnd returns the window handle as a number string;
                                        // reading Handle creates the handle if it doesn't exist
                                        // yet.
                                        return DialogForms[d].Handle.ToString();
                                    case ".icon":
                                        return DialogForms[d].CustomIcon;
                                    default:
                                        return d;
                                }
                            }
                        }
                    }
                    return string.Empty;
                }
                // By name, the same properties are read except .default, .local and .dbu, which
                // fall to the default and return the name. An unknown name returns an empty
                // string.
                if (DialogForms.ContainsKey(parameters[0]))
                {
                    switch (functionvariable.ToLowerInvariant())
                    {
                        case ".result":
                            return DialogForms[parameters[0]].ResultControl == null ? string.Empty : DialogForms[parameters[0]].ResultControl.Name;
                        case ".x":
                            return DialogForms[parameters[0]].Location.X.ToString();
                        case ".y":
                            return DialogForms[parameters[0]].Location.Y.ToString();
                        case ".w":
                            return DialogForms[parameters[0]].Width.ToString();
                        case ".h":
                            return DialogForms[parameters[0]].Height.ToString();
                        case ".cw":
                            return DialogForms[parameters[0]].ClientSize.Width.ToString();
                        case ".ch":
                            return DialogForms[parameters[0]].ClientSize.Height.ToString();
                        case ".title":
                            return DialogForms[parameters[0]].Text;
                        case ".modal":
                            return DialogForms[parameters[0]].Modal ? "$true" : "$false";
                        case ".state":
                            return DialogForms[parameters[0]].Visible ? DialogForms[parameters[0]].WindowState.ToString().ToLower() : "hidden";
                        case ".table":
                            return DialogForms[parameters[0]].Table;
                        case ".ok":
                            return DialogForms[parameters[0]].AcceptButton == null ? string.Empty : ((DialogButton)DialogForms[parameters[0]].AcceptButton).Name;
                        case ".cancel":
                            return DialogForms[parameters[0]].CancelButton == null ? string.Empty : ((DialogButton)DialogForms[parameters[0]].CancelButton).Name;
                        case ".focus":
                            {
                                ContainerControl contr = DialogForms[parameters[0]];
                                Control active = null;
                                while (contr != null)
                                {
                                    active = contr.ActiveControl;
                                    contr = active as ContainerControl;
                                }
                                return active == null ? string.Empty : active.Name;
                            }
                        case ".active":
                            return DialogForms[parameters[0]].Focused ? "$true" : "$false";
                        case ".tab":
                            return DialogForms[parameters[0]].CustomTabControl != null && DialogForms[parameters[0]].CustomTabControl.SelectedTab != null ?
                                DialogForms[parameters[0]].CustomTabControl.SelectedTab.Name : string.Empty;
                        case ".hwnd":
                            return DialogForms[parameters[0]].Handle.ToString();
                        case ".icon":
                            return DialogForms[parameters[0]].CustomIcon;
                        default:
                            return parameters[0];
                    }
                }
                return string.Empty;
            }
            // Creating a dialog: the table must exist in the calling script's file before a parent
            // is chosen.
            if (!Scripting.FindDialog(script != null ? script.FullPath : string.Empty, parameters[1]))
            {
                Scripting.ShowScriptError(script, "$dialog: " + Language.InvalidParameters, line);
                return string.Empty;
            }

            // Default to main form as parent
            Form parent = Options.Options.MainForm;
            // The third parameter selects the owner: -2 the main form, -3 the form of the selected
            // window, and -4 a focused dialog if one is found. Any other value, -1 included, is
            // passed to WindowControl.GetFormWindow as a window name.
            if (parameters.Count > 2)
            {
                if (Strings.Compare(parameters[2], "-2", false))
                {
                    parent = Options.Options.MainForm;
                }
                else if (Strings.Compare(parameters[2], "-3", false))
                {
                    parent = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                }
                else if (Strings.Compare(parameters[2], "-4", false))
                {
                    foreach (var frm in DialogForms.Values)
                    {
                        if (frm.Focused)
                        {
                            parent = frm;
                            break;
                        }
                    }
                    parent = parent ?? WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                }
                else
                {
                    parent = WindowControl.GetFormWindow(parameters[2]);
                }
            }

            // A name already in the registry is reported as in use, and nothing is created.
            if (DialogForms.ContainsKey(parameters[0]))
            {
                //dialog already in use
                Scripting.ShowScriptError(script, $"$dialog: '{parameters[0]}' in use", line);
                return string.Empty;
            }

            // Exactly -1 as the third parameter creates a modeless dialog, and BuildDialog then
            // also keeps its minimize box.
            bool noWindow = parameters.Count > 2 && Strings.Compare(parameters[2], "-1", false);

            // Create dialog
            DialogForm dialog = BuildDialog(script, line, parameters[0], parameters[1], noWindow, string.Empty, - 1, -1, -1, -1, script.Server, script.Channel != null ? script.Channel.Name : string.Empty, parent);
            if (dialog == null)
            {
                return string.Empty;
            }
            // A modeless dialog returns an empty string at once. Otherwise ShowDialog blocks until
            // the dialog closes, owned by the top form of the parent, and ResultText is returned
            // only for DialogResult.OK.
            if (noWindow)
            {
                dialog.Show();
            }
            else
            {
                if (dialog.ShowDialog(MainForm.GetTopForm(parent)) == DialogResult.OK)
                {
                    return dialog.ResultText;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// $did identifier. The parameters are dialog, id and an optional 1-based index, and
        /// property names what to return; an empty property or .text gives the text. A missing or
        /// non-numeric index becomes -1.
        /// </summary>
        internal static string Did(List<string> parameters, Script script, int scriptline, string property)
        {
            string dialogname = parameters[0];
            string ditem = parameters.Count > 1 ? parameters[1] : string.Empty;
            int itemIndex = parameters.Count > 2 ? Num.ToInt(Num.ExtractNumber(parameters[2]), -1) : -1;

            // If the first parameter isn't a registered dialog and the script has $dname, the
            // dialog comes from $dname and the parameters shift left. $did(5, 2) then reads item 5
            // at index 2.
            if (!DialogForms.ContainsKey(dialogname) && script != null && script.Variables.ContainsKey("$dname"))
            {
                dialogname = script.Variables["$dname"];
                ditem = parameters[0];
                itemIndex = parameters.Count > 1 ? Num.ToInt(Num.ExtractNumber(parameters[1]), -1) : -1;
            }
            
            // An empty dialog name after the fallback returns an empty string without an error.
            if (string.IsNullOrEmpty(dialogname))
            {
                return string.Empty;
            }

            if (!DialogForms.ContainsKey(dialogname))
            {
                Scripting.ShowScriptError(script, Language.InvalidParameters + ": $did", scriptline);
                return string.Empty;
            }

            // .isid checks only controls, not menu items, and reports no error for an unknown id.
            if (Strings.Compare(property, ".isid", true))
            {
                return FindControl(dialogname, ditem) == null ? "$false" : "$true";
            }

            MenuItem menuitem = null;
            // Controls are looked up first, and menu items only when no control has the id. Past
            // this point exactly one of item and menuitem is non-null.
            Control item = FindControl(dialogname, ditem);
            if (item == null)
            {
                if (DialogForms[dialogname].Menu != null)
                {
                    menuitem = FindMenuItem(DialogForms[dialogname].Menu.MenuItems, ditem);
                }  
                if (menuitem == null)
                {
                    Scripting.ShowScriptError(script, Language.InvalidParameters + ": $did", scriptline);
                    return string.Empty;
                }
            }
            switch (property.ToLower())
            {
                // .next and .prev return the neighbour in tab order within the item's parent
                // container, or "0" when there is none. Menu items give an empty string.
                case ".next":
                    if (item != null)
                    {
                        Control nextItem = item.Parent.GetNextControl(item, true);
                        return nextItem == null ? "0" : nextItem.Name;
                    }
                    return string.Empty;
                case ".prev":
                    if (item != null)
                    {
                        Control nextItem = item.Parent.GetNextControl(item, false);
                        return nextItem == null ? "0" : nextItem.Name;
                    }
                    return string.Empty;
                case ".enabled":
                    if (menuitem != null)
                    {
                        return menuitem.Enabled ? "$true" : "$false";
                    }
                    return item.Enabled ? "$true" : "$false";
                case ".visible":
                    if (item != null)
                    {
                        // True only when both the dialog and the item are visible.
                        return DialogForms[dialogname].Visible && item.Visible ? "$true" : "$false";
                    }
                    return string.Empty;
                case ".selstart":
                    {
                        if (item is TextBoxFix textbox)
                        {
                            return textbox.SelectionStart.ToString();
                        }
                        if (item is CustomRichTextBox rtextbox)
                        {
                            return rtextbox.SelectionStart.ToString();
                        }
                        return string.Empty;
                    }
                case ".selend":
                    {
                        if (item is TextBoxFix tbox)
                        {
                            // .selend is the index just past the selection, so start 3 with length
                            // 4 gives 7.
                            return (tbox.SelectionStart + tbox.SelectionLength).ToString();
                        }
                        if (item is CustomRichTextBox rtbox)
                        {
                            return (rtbox.SelectionStart + rtbox.SelectionLength).ToString();
                        }
                        return string.Empty;
                    }
                case ".edited":
                    {
                        // .edited reads IsEdited for edit boxes. For a list box it returns the
                        // item count, and for anything else "$false".
                        if (item is TextBoxFix tb)
                        {
                            return tb.IsEdited ? "$true" : "$false";
                        }
                        if (item is CustomRichTextBox rtb)
                        {
                            return rtb.IsEdited ? "$true" : "$false";
                        }
                        if (item is DialogListBox listbox)
                        {
                            return listbox.Items.Count.ToString();
                        }
                        return "$false";
                    }
                case ".lines":
                    {
                        if (item is DialogCombo combo)
                        {
                            return combo.Items.Count.ToString();
                        }
                        if (item is TextBoxFix tb2)
                        {
                            // wrapped lines
                            return (tb2.GetLineFromCharIndex(tb2.Text.Length - 1) + 1).ToString();
                        }
                        if (item is CustomRichTextBox rtb2)
                        {
                            return (rtb2.GetLineFromCharIndex(rtb2.Text.Length) + 1).ToString();
                        }
                        if (item is DialogListBox lbox)
                        {
                            return lbox.Items.Count.ToString();
                        }
                        if (item is DialogCheckedListBox listbox2)
                        {
                            return listbox2.Items.Count.ToString();
                        }
                        // Other controls count as one line when they have text and zero otherwise.
                        if (item == null || string.IsNullOrEmpty(item.Text))
                        {
                            return "0";
                        }

                        return "1";
                    }
                case ".len":
                    {
                        // .len gives the length of entry N (1-based) in combos and lists, or of
                        // WrappedLines entry N without its trailing CR/LF in multiline edit boxes.
                        // An out-of-range N and single-line edit boxes give "0". Other controls
                        // return their text length.
                        if (item is DialogCombo combo)
                        {
                            itemIndex--;
                            if (itemIndex > -1 && combo.Items.Count > 0 && itemIndex < combo.Items.Count)
                            {
                                return combo.Items[itemIndex].ToString().Length.ToString();
                            }
                            return "0";
                        }
                        if (item is TextBoxFix tb)
                        {
                            if (tb.Multiline)
                            {
                                // wrapped lines
                                var lines = tb.WrappedLines;
                                itemIndex--;
                                if (itemIndex > -1 && lines.Count > 0 && itemIndex < lines.Count)
                                {
                                    return lines[itemIndex].TrimEnd(new[] {'\r', '\n'}).Length.ToString();
                                }
                                return "0";
                            }
                            return "0";
                        }
                        if (item is CustomRichTextBox rtb)
                        {
                            if (rtb.Multiline)
                            {
                                // wrapped lines
                                var lines = rtb.WrappedLines;
                                itemIndex--;
                                if (itemIndex > -1 && lines.Count > 0 && itemIndex < lines.Count)
                                {
                                    return lines[itemIndex].TrimEnd(new[] {'\r', '\n'}).Length.ToString();
                                }
                                return "0";
                            }
                            return "0";
                        }
                        if (item is DialogListBox list)
                        {
                            itemIndex--;
                            if (itemIndex > -1 && list.Items.Count > 0 && itemIndex < list.Items.Count)
                            {
                                return list.Items[itemIndex].ToString().Length.ToString();
                            }
                            return "0";
                        }
                        if (item is DialogCheckedListBox list2)
                        {
                            itemIndex--;
                            if (itemIndex > -1 && list2.Items.Count > 0 && itemIndex < list2.Items.Count)
                            {
                                return list2.Items[itemIndex].ToString().Length.ToString();
                            }
                            return "0";
                        }
                        if (item == null)
                        {
                            return "0";
                        }

                        return item.Text.Length.ToString();
                    }
                case ".csel":
                    {
                        // .csel works on the checked state of checked lists. N=0 counts the
                        // checked items; otherwise it returns the 1-based position of the N-th
                        // checked item, with N below 1 read as 1. With items 2 and 4 checked, N=2
                        // returns "4"; fewer checked items than N returns "0".
                        if (!(item is DialogCheckedListBox clistbox))
                        {
                            return "0";
                        }
                        if (itemIndex == 0)
                        {
                            int stateCount = 0;
                            for (int i = 0; i < clistbox.Items.Count; i++)
                            {
                                if (clistbox.GetItemCheckState(i) == CheckState.Checked)
                                {
                                    stateCount++;
                                }
                            }
                            return stateCount.ToString();
                        }
                        if (itemIndex < 1)
                        {
                            itemIndex = 1;
                        }
                        int state = 0;
                        for (int i = 0; i < clistbox.Items.Count; i++)
                        {
                            if (clistbox.GetItemCheckState(i) == CheckState.Checked)
                            {
                                state++;
                                if (state == itemIndex)
                                {
                                    return (i + 1).ToString();
                                }
                            }
                        }
                        return "0";
                    }
                case ".sel":
                    {
                        // For combos, N=0 answers "1" or "0" for whether anything is selected. Any
                        // other N returns the selected position, which is "0" when nothing is
                        // selected because SelectedIndex is then -1.
                        if (item is DialogCombo combo)
                        {
                            if (itemIndex == 0)
                            {
                                if (combo.SelectedIndex > -1)
                                {
                                    return "1";
                                }
                                return "0";
                            }
                            return (combo.SelectedIndex + 1).ToString();
                        }
                        // For lists, N=0 gives the number of selected items and N gives the
                        // position of the N-th selected one, with N below 1 read as 1. Running out
                        // of selections falls through to "0".
                        if (item is DialogListBox lbox)
                        {
                            if (itemIndex == 0)
                            {
                                return lbox.SelectedIndices.Count.ToString();
                            }
                            if (itemIndex < 1)
                            {
                                itemIndex = 1;
                            }
                            int state = 0;
                            for (int i = 0; i < lbox.SelectedIndices.Count; i++)
                            {
                                state++;
                                if (state == itemIndex)
                                {
                                    return (lbox.SelectedIndices[i] + 1).ToString();
                                }
                            }
                        }
                        if (item is DialogCheckedListBox cLbox)
                        {
                            if (itemIndex == 0)
                            {
                                return cLbox.SelectedIndices.Count.ToString();
                            }
                            if (itemIndex < 1)
                            {
                                itemIndex = 1;
                            }
                            int state = 0;
                            for (int i = 0; i < cLbox.SelectedIndices.Count; i++)
                            {
                                state++;
                                if (state == itemIndex)
                                {
                                    return (cLbox.SelectedIndices[i] + 1).ToString();
                                }
                            }
                        }
                        // Scroll bars return their current value whatever N is.
                        if (item is ScrollBar scroll)
                        {
                            return scroll.Value.ToString();
                        }
                        return "0";
                    }
                case ".seltext":
                    {
                        // .seltext returns the selected combo or list item, or the selected text
                        // of an edit box. Nothing selected gives an empty string.
                        if (item is DialogCombo combo)
                        {
                            if (combo.SelectedItem == null)
                            {
                                return string.Empty;
                            }
                            return combo.SelectedItem.ToString();
                        }
                        if (item is TextBoxFix textbox)
                        {
                            if (string.IsNullOrEmpty(textbox.SelectedText))
                            {
                                return string.Empty;
                            }
                            return textbox.SelectedText;
                        }
                        if (item is CustomRichTextBox rtextbox)
                        {
                            if (string.IsNullOrEmpty(rtextbox.SelectedText))
                            {
                                return string.Empty;
                            }
                            return rtextbox.SelectedText;
                        }
                        if (item is DialogListBox lbox && lbox.SelectedItem != null)
                        {
                            return lbox.SelectedItem.ToString();
                        }
                        if (item is DialogCheckedListBox cLbox && cLbox.SelectedItem != null)
                        {
                            return cLbox.SelectedItem.ToString();
                        }
                        return string.Empty;
                    }
                case ".cstate":
                    {
                        // .cstate is "1" when item N of a checked list is checked, and "0"
                        // otherwise or when N is out of range.
                        if (item is DialogCheckedListBox cLbox)
                        {
                            itemIndex--;
                            if (itemIndex > -1 && itemIndex < cLbox.Items.Count)
                            {
                                return cLbox.GetItemCheckState(itemIndex) != CheckState.Checked ? "0" : "1";
                            }
                            return "0";
                        }
                        return "0";
                    }
                case ".state":
                    {
                        // .state is "1" when checked, "0" when not, and "2" for an indeterminate
                        // check box; menu items report their Checked state.
                        if (menuitem != null)
                        {
                            return !menuitem.Checked ? "0" : "1";
                        }
                        if (item is DialogCheckBox check)
                        {
                            if (check.CheckState == CheckState.Indeterminate)
                            {
                                return "2";
                            }
                            return !check.Checked ? "0" : "1";
                        }
                        if (item is DialogRadioButton radio)
                        {
                            return !radio.Checked ? "0" : "1";
                        }
                        return "0";
                    }
                case ".type":
                    // Types are tested in this order and the first match wins. Controls of no
                    // listed type give an empty string.
                    if (menuitem != null)
                    {
                        return "item";
                    }
                    if (item is DialogPictureBox)
                    {
                        return "icon";
                    }
                    if (item is TabPage || item is TabControl)
                    {
                        return "tab";
                    }
                    if (item is DialogCombo)
                    {
                        return "combo";
                    }
                    if (item is DialogText)
                    {
                        return "text";
                    }
                    if (item is DialogLink)
                    {
                        return "link";
                    }
                    if (item is DialogButton)
                    {
                        return "button";
                    }
                    if (item is DialogCheckBox)
                    {
                        return "check";
                    }
                    if (item is TextBoxFix || item is CustomRichTextBox)
                    {
                        return "edit";
                    }
                    if (item is DialogListBox || item is DialogCheckedListBox)
                    {
                        return "list";
                    }
                    if (item is DialogRadioButton)
                    {
                        return "radio";
                    }
                    if (item is GroupBox)
                    {
                        return "box";
                    }
                    if (item is ScrollBar)
                    {
                        return "scroll";
                    }
                    return string.Empty;
                default:
                    {
                        // Any property not handled above, other than an empty one or .text,
                        // returns an empty string.
                        if (!string.IsNullOrEmpty(property) && !Strings.Compare(property, ".text", true))
                        {
                            return string.Empty;
                        }
                        if (menuitem != null)
                        {
                            return menuitem.Text;
                        }
                        if (item is DialogCombo dcombo)
                        {
                            // Combo text: N=-1 (no index) is the edit text, 0 is the selected
                            // item, and N is the N-th entry.
                            if (itemIndex == -1)
                            {
                                return dcombo.Text;
                            }
                            if (itemIndex == 0)
                            {
                                if (dcombo.SelectedItem == null)
                                {
                                    return string.Empty;
                                }
                                return dcombo.SelectedItem.ToString();
                            }

                            itemIndex--;
                            if (itemIndex > -1 && dcombo.Items.Count > 0 && itemIndex < dcombo.Items.Count)
                            {
                                return dcombo.Items[itemIndex].ToString();
                            }
                            return string.Empty;
                        }
                        if (item is TextBoxFix tbox)
                        {
                            // Multiline, non-empty edit boxes answer with a WrappedLines entry
                            // stripped of CR/LF, and no index returns the first entry. Other edit
                            // boxes return their whole text.
                            if (tbox.Multiline && !string.IsNullOrEmpty(tbox.Text))
                            {
                                // wrapped lines
                                var lines = tbox.WrappedLines;
                                if (itemIndex == -1 && lines.Count > 0)
                                {
                                    return lines[0].TrimEnd(new[] {'\r', '\n'});
                                }
                                itemIndex--;
                                if (itemIndex > -1 && lines.Count > 0 && itemIndex < lines.Count)
                                {
                                    return lines[itemIndex].TrimEnd(new[] {'\r', '\n'});
                                }
                                return string.Empty;
                            }
                            return tbox.Text;
                        }
                        if (item is CustomRichTextBox rtbox)
                        {
                            if (rtbox.Multiline && !string.IsNullOrEmpty(rtbox.Text))
                            {
                                // wrapped lines
                                var lines = rtbox.WrappedLines;
                                if (itemIndex == -1 && lines.Count > 0)
                                {
                                    return lines[0].TrimEnd(new[] {'\r', '\n'});
                                }
                                itemIndex--;
                                if (itemIndex > -1 && lines.Count > 0 && itemIndex < lines.Count)
                                {
                                    return lines[itemIndex].TrimEnd(new[] {'\r', '\n'});
                                }
                                return string.Empty;
                            }
                            return rtbox.Text;
                        }
                        if (item is DialogListBox dlistbox)
                        {
                            // Lists need an index; without one the result is empty.
                            if (itemIndex == -1)
                            {
                                return string.Empty;
                            }
                            itemIndex--;
                            if (itemIndex > -1 && dlistbox.Items.Count > 0 && itemIndex < dlistbox.Items.Count)
                            {
                                return dlistbox.Items[itemIndex].ToString();
                            }
                            return string.Empty;
                        }
                        if (item is DialogCheckedListBox dclistbox)
                        {
                            if (itemIndex == -1)
                            {
                                return string.Empty;
                            }
                            itemIndex--;
                            if (itemIndex > -1 && dclistbox.Items.Count > 0 && itemIndex < dclistbox.Items.Count)
                            {
                                return dclistbox.Items[itemIndex].ToString();
                            }
                            return string.Empty;
                        }
                        if (item is DialogPictureBox picbox)
                        {
                            // Picture boxes return the path that /did -g stored in Tag.
                            return picbox.Tag == null ? string.Empty : picbox.Tag.ToString();
                        }
                        return item.Text;
                    }
            }
        }

        /// <summary>
        /// $didwm finds the first entry matching a wildcard pattern at or after a 1-based start and
        /// returns its 1-based position. It returns "0" when nothing matches, and an empty string
        /// when the dialog or control can't be found. The parameters are id and pattern; or dialog,
        /// id and pattern (id, pattern and start when the first is numeric); or dialog, id, pattern
        /// and start.
        /// </summary>
        internal static string DidWm(List<string> parameters, Script script)
        {
            string dname = string.Empty;
            string did;
            string text;
            int num = 1;
            int count = parameters.Count;

            switch (count)
            {
                case 2:
                    did = parameters[0];
                    text = parameters[1];
                    break;
                // With three parameters, a numeric first one is taken as the id, so $didwm(5, *x*,
                // 2) searches id 5 from entry 2. A dialog name passed in this form must not look
                // numeric.
                case 3:
                    if (!Num.IsNumeric(parameters[0]))
                    {
                        dname = parameters[0];
                        did = parameters[1];
                        text = parameters[2];
                    }
                    else
                    {
                        did = parameters[0];
                        text = parameters[1];
                        num = Num.ToInt(Num.ExtractNumber(parameters[2]), 1);
                    }
                    break;
                default:
                    dname = parameters[0];
                    did = parameters[1];
                    text = parameters[2];
                    num = Num.ToInt(Num.ExtractNumber(parameters[3]), 1);
                    break;
            }

            // As in $did, an unregistered dialog name falls back to the script's $dname variable.
            if (!DialogForms.ContainsKey(dname) && script != null && script.Variables.ContainsKey("$dname"))
            {
                dname = script.Variables["$dname"];
            }

            if (!DialogForms.ContainsKey(dname))
            {
                return string.Empty;
            }

            Control item = FindControl(dname, did);
            if (item == null)
            {
                return string.Empty;
            }

            // Start positions below 1 are read as 1 and then made 0-based.
            if (num < 1)
            {
                num = 1;
            }
            num--;
            // MetaRegexExt.WildCard turns the wildcard text into the Regex used for every test
            // below.
            Regex r = MetaRegexExt.WildCard(text, true);

            if (item is DialogCombo combo)
            {
                for (int i = num; i < combo.Items.Count; i++)
                {
                    if (r.IsMatch(combo.Items[i].ToString()))
                    {
                        return (i + 1).ToString();
                    }
                }
            }
            if (item is DialogListBox box)
            {
                for (int i = num; i < box.Items.Count; i++)
                {
                    if (r.IsMatch(box.Items[i].ToString()))
                    {
                        return (i + 1).ToString();
                    }
                }
            }
            if (item is DialogCheckedListBox listbox)
            {
                for (int i = num; i < listbox.Items.Count; i++)
                {
                    if (r.IsMatch(listbox.Items[i].ToString()))
                    {
                        return (i + 1).ToString();
                    }
                }
            }
            // Edit boxes search their Lines and return a 1-based line number.
            if (item is TextBoxFix textbox)
            {
                for (int i = num; i < textbox.Lines.Length; i++)
                {
                    if (r.IsMatch(textbox.Lines[i]))
                    {
                        return (i + 1).ToString();
                    }
                }
            }
            if (item is CustomRichTextBox rtextbox)
            {
                for (int i = num; i < rtextbox.Lines.Length; i++)
                {
                    if (r.IsMatch(rtextbox.Lines[i]))
                    {
                        return (i + 1).ToString();
                    }
                }
            }
            return "0";
        }

        /// <summary>
        /// $didreg takes the same parameter forms and gives the same return values as $didwm, but
        /// the pattern is a regular expression built through MetaRegexExt. An invalid pattern
        /// returns an empty string.
        /// </summary>
        internal static string DidReg(List<string> parameters, Script script)
        {
            string dname = string.Empty;
            string did;
            string text;
            int num = 1;
            int count = parameters.Count;

            switch (count)
            {
                case 2:
                    did = parameters[0];
                    text = parameters[1];
                    break;
                case 3:
                    if (!Num.IsNumeric(parameters[0]))
                    {
                        dname = parameters[0];
                        did = parameters[1];
                        text = parameters[2];
                    }
                    else
                    {
                        did = parameters[0];
                        text = parameters[1];
                        num = Num.ToInt(Num.ExtractNumber(parameters[2]), 1);
                    }
                    break;
                default:
                    dname = parameters[0];
                    did = parameters[1];
                    text = parameters[2];
                    num = Num.ToInt(Num.ExtractNumber(parameters[3]), 1);
                    break;
            }

            if (!DialogForms.ContainsKey(dname) && script != null && script.Variables.ContainsKey("$dname"))
            {
                dname = script.Variables["$dname"];
            }

            if (!DialogForms.ContainsKey(dname))
            {
                return string.Empty;
            }

            Control item = FindControl(dname, did);
            if (item == null)
            {
                return string.Empty;
            }
            MetaRegexExt r = new MetaRegexExt(text);
            if (!r.ValidRegex)
            {
                return string.Empty;
            }
            if (item is DialogCombo combo)
            {
                for (int i = num - 1; i < combo.Items.Count; i++)
                {
                    if (r.IsMatch(combo.Items[i].ToString()))
                    {
                        return (i + 1).ToString();
                    }
                }
            }

            // For list and edit box searches the start is clamped to at least 1 and converted to
            // 0-based.
            if (num < 1)
            {
                num = 1;
            }

            num--;
            if (item is DialogListBox listbox)
            {
                for (int i = num; i < listbox.Items.Count; i++)
                {
                    if (r.IsMatch(listbox.Items[i].ToString()))
                    {
                        return (i + 1).ToString();
                    }
                }
            }

            if (item is DialogCheckedListBox clistbox)
            {
                for (int i = num; i < clistbox.Items.Count; i++)
                {
                    if (r.IsMatch(clistbox.Items[i].ToString()))
                    {
                        return (i + 1).ToString();
                    }
                }
            }

            if (item is TextBoxFix textbox)
            {
                for (int i = num; i < textbox.Lines.Length; i++)
                {
                    if (r.IsMatch(textbox.Lines[i]))
                    {
                        return (i + 1).ToString();
                    }
                }
            }

            if (item is CustomRichTextBox rtextbox)
            {
                for (int i = num; i < rtextbox.Lines.Length; i++)
                {
                    if (r.IsMatch(rtextbox.Lines[i]))
                    {
                        return (i + 1).ToString();
                    }
                }
            }

            return "0";
        }

        /// <summary>
        /// True when the id names a control (a direct child or a tab page) or, if the dialog has a
        /// menu, a menu item at any depth.
        /// </summary>
        internal static bool FindItem(DialogForm form, string id)
        {
            if (FindControl(form, id) != null)
            {
                return true;
            }
            if (form.Menu != null)
            {
                return FindMenuItem(form.Menu.MenuItems, id) != null;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the dialog name isn't registered.
        /// </summary>
        internal static Control FindControl(string name, string id)
        {
            if (DialogForms.ContainsKey(name))
            {
                return FindControl(DialogForms[name], id);
            }
            return null;
        }

        /// <summary>
        /// Searches only the form's direct children, by Name (which ControlCollection compares
        /// without regard to case), and the pages of CustomTabControl. Controls placed inside a tab
        /// page or another container are not found here. A null form returns null.
        /// </summary>
        internal static Control FindControl(DialogForm form, string id)
        {
            if (form == null)
            {
                return null;
            }
            if (form.Controls.ContainsKey(id))
            {
                return form.Controls[id];
            }
            if (form.CustomTabControl != null && form.CustomTabControl.TabPages.ContainsKey(id))
            {
                return form.CustomTabControl.TabPages[id];
            }
            return null;
        }

        /// <summary>
        /// Depth-first search: each item's Name is compared with Strings.Compare before its submenu
        /// is searched, and the first match is returned, or null when none matches.
        /// </summary>
        private static MenuItem FindMenuItem(Menu.MenuItemCollection collection, string id)
        {
            MenuItem item = null;
            for (int i = 0; i < collection.Count; i++)
            {
                if (Strings.Compare(collection[i].Name, id, true))
                {
                    item = collection[i];
                    break;
                }
                if (collection[i].MenuItems.Count > 0)
                {
                    item = FindMenuItem(collection[i].MenuItems, id);
                    if (item != null)
                    {
                        break;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Expands an id list split on commas. A part containing a period is first passed through
        /// Num.ExtractNumber, and a numeric part is kept as is. A non-numeric part of the form a-b
        /// adds every id from a to b when both are non-negative integers and b is at least a.
        /// "1,3-5,8" gives 1, 3, 4, 5, 8; names, reversed ranges like "5-3" and other parts are
        /// dropped.
        /// </summary>
        private static List<string> DidItems(string ids)
        {
            var ret = new List<string>();
            foreach (var idsubstring in ids.Split(','))
            {
                var noPeriod = idsubstring.IndexOf('.') < 0;
                var substring = noPeriod ? idsubstring : Num.ExtractNumber(idsubstring);
                if (Num.IsNumeric(substring))
                {
                    ret.Add(substring);
                }
                else
                {
                    var range = idsubstring.Split('-');
                    if (range.Length > 1)
                    {
                        if (int.TryParse(range[0], out int num1) && int.TryParse(range[1], out int num2) && num2 >= num1 && num2 >= 0 && num1 >= 0)
                        {
                            for (int j = num1; j < num2 + 1; j++)
                            {
                                ret.Add(j.ToString());
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Creates, registers and lays out a dialog from a table, or returns null after removing it
        /// again. name is the registry key and initial title, desktop keeps the minimize box, and
        /// text overrides the title. x, y, w and h apply only in pairs above -1, before the table
        /// is read. ClientSize is later set from dialog.OrgSize, replacing any w and h given here.
        /// </summary>
        private static DialogForm BuildDialog(Script script, int line,
            string name, string table, bool desktop, string text, int x, int y, int w, int h, Server server, string channel, Form owner)
        {
            // Without a calling script, a temporary Script wraps the dialog file with the given
            // server, channel and the server's own user, and line becomes -1. In this mode parse
            // errors are shown at the end through the message-and-window overload.
            bool runCoreErrors = script == null;
            string file = script != null ? script.FullPath : string.Empty;
            if (runCoreErrors)
            {
                // Run core error codes if a script has not been created
                line = -1;
                script = new Script(new CoreScript(Scripting.FindDialogFile(file, table))) { Server = server, Channel = server != null && server.Channels.ContainsKey(channel) ? server.Channels[channel] : null, User = server != null && server.Users.ContainsKey(server.Nick) ? server.Users[server.Nick] : null };
            }
            DialogForm dialog = new DialogForm();
            // The dialog is registered before its table is parsed, and every failure path below
            // removes the entry again.
            DialogForms.Add(name, dialog);
            dialog.Name = name;
            dialog.Text = name;

            try
            {
                dialog.Icon = Icons.MainIcon;
            }
            catch { }
            // Defaults set before the table is read: no maximize box, a fixed dialog border,
            // manual placement, the system dialog font, and no minimize box unless desktop is set.
            dialog.MaximizeBox = false;
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.Manual;
            dialog.Server = server;
            if (!desktop)
            {
                dialog.MinimizeBox = false;
            }
            dialog.Table = table;
            dialog.Font = SystemFonts.DialogFont;

            if (!string.IsNullOrEmpty(text))
            {
                dialog.Text = text;
            }
            if (w > -1 && h > -1)
            {
                dialog.Size = new Size(w, h);
            }
            if (x > -1 && y > -1)
            {
                dialog.Location = new Point(x, y);
            }
            // Base units are read once here for converting the whole layout, split into the
            // low-word horizontal and high-word vertical values.
            int baseUnits = NativeMethods.GetDialogBaseUnits();
            int baseUnitX = baseUnits & 0xFFFF;
            int baseUnitY = baseUnits / 0x10000;

            // parse table for controls
            Menu.MenuItemCollection mitem = null;
            // radiogroup and mitem carry state across table lines. The radio group counter is
            // passed by reference to each radio line, and mitem holds the current menu collection
            // shared by menu and item lines.
            int radiogroup = 1;
            bool isSized = false;
            // local is stored on the dialog and read back through $dialog(N).local.
            var table1 = Scripting.FindDialog(script.FullPath, table, out var local);
            dialog.Local = local;
            for (int i = 0; i < table1.Count; i++)
            {
                // Each table line is split on single spaces and dispatched on its first word,
                // compared in lower case. Blank lines and unknown keywords are skipped.
                string[] param = table1[i].Split(' ');
                if (param.Length == 0 || string.IsNullOrEmpty(param[0]))
                {
                    continue;
                }
                switch (param[0].ToLower())
                {
                    case "title":
                        DialogItems.AddTitle(dialog, param, script, line);
                        break;
                    case "size":
                        isSized = true;
                        DialogItems.AddSize(dialog, param, script, line, owner);
                        break;
                    // Option words may carry leading dashes. pixels and dbu pick the unit, with
                    // the last one winning; notheme sets NoTheme and a fixed single border; and
                    // any word starting with disable sets Disable.
                    case "option":
                        if (param.Length > 1)
                        {
                            for (int j = 1; j < param.Length; j++)
                            {
                                switch (param[j].ToLower().TrimStart('-'))
                                {
                                    case "pixels":
                                        dialog.Dbu = false;
                                        break;
                                    case "dbu":
                                        dialog.Dbu = true;
                                        break;
                                    case "notheme":
                                        dialog.NoTheme = true;
                                        dialog.FormBorderStyle = FormBorderStyle.FixedSingle;
                                        break;
                                    default:
                                        if (param[j].ToLower().TrimStart('-').StartsWith("disable",  StringComparison.OrdinalIgnoreCase))
                                        {
                                            dialog.Disable = true;
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    case "tab":
                        DialogItems.AddTab(dialog, param, line, script);
                        break;
                    case "combo":
                        DialogItems.AddCombo(dialog, param, line, script);
                        break;
                    case "text":
                        DialogItems.AddText(dialog, param, line, script);
                        break;
                    case "link":
                        DialogItems.AddLink(dialog, param, line, script);
                        break;
                    case "button":
                        DialogItems.AddButton(dialog, param, line, script);
                        break;
                    case "icon":
                        DialogItems.AddIcon(dialog, param, line, script);
                        break;
                    case "check":
                        DialogItems.AddCheck(dialog, param, line, script);
                        break;
                    case "edit":
                        DialogItems.AddEdit(dialog, param, line, script);
                        break;
                    case "list":
                        DialogItems.AddList(dialog, param, line, script);
                        break;
                    case "radio":
                        DialogItems.AddRadio(dialog, param, line, script, ref radiogroup);
                        break;
                    case "box":
                        DialogItems.AddBox(dialog, param, line, script);
                        break;
                    case "scroll":
                        DialogItems.AddScroll(dialog, param, line, script);
                        break;
                    case "menu":
                        DialogItems.AddMenu(dialog, param, line, ref mitem, script);
                        break;
                    case "item":
                        DialogItems.AddItem(dialog, param, line, ref mitem, script);
                        break;
                }
                // The first line that sets script.Error stops parsing and unregisters the dialog.
                // Only the temporary core script reports its message here.
                if (script.Error)
                {
                    // Imediately stop parsing dialog and remove it
                    DialogForms.Remove(name);
                    if (runCoreErrors && !string.IsNullOrEmpty(script.ErrorMsg))
                    {
                        Scripting.ShowScriptError(script.ErrorMsg, script.Window);
                    }
                    return null;
                }
            }
            
            // must have size
            if (!isSized)
            {
                // Set error code & return null
                Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table, no size specified", dialog.Table), 0);
                // The dialog is unregistered after the error, so the name can be used again.
                DialogForms.Remove(name);
                return null;
            }
            
            // In dialog units, the client size and every direct child's location and size are
            // converted to pixels. Edit, list and picture boxes are resized through Size, other
            // controls through ClientSize. With base units 8 and 16, a control at (10, 20) moves
            // to (20, 40).
            if (dialog.Dbu)
            {
                w = dialog.OrgSize.Width * baseUnitX / 4;
                h = dialog.OrgSize.Height * baseUnitY / 8;
                if (dialog.Menu != null)
                {
                    h -= SystemInformation.MenuHeight;
                }
                dialog.ClientSize = new Size(w, h);
                // Convert controls from Dbus to pixels
                for (int i = 0; i < dialog.Controls.Count; i++)
                {
                    Control item = dialog.Controls[i];
                    item.Location = new Point(item.Location.X * baseUnitX / 4, item.Location.Y * baseUnitY / 8);
                    if (item is TextBoxFix  || item is DialogListBox || item is DialogCheckedListBox || item is CustomRichTextBox || item is DialogPictureBox)
                    {
                        item.Size = new Size(item.Width * baseUnitX / 4, item.Height * baseUnitY / 8);
                    }
                    else
                    {
                        item.ClientSize = new Size(item.ClientSize.Width * baseUnitX / 4, item.ClientSize.Height * baseUnitY / 8);
                    }
                }
                // Controls on tab pages are converted the same way, page by page.
                if (dialog.CustomTabControl != null)
                {
                    for (int i = 0; i < dialog.CustomTabControl.TabCount; i++)
                    {
                        TabPage tab = dialog.CustomTabControl.TabPages[i];
                        for (int j = 0; j < tab.Controls.Count; j++)
                        {
                            Control item = tab.Controls[j];
                            item.Location = new Point(item.Location.X * baseUnitX / 4, item.Location.Y * baseUnitY / 8);
                            if (item is TextBoxFix || item is DialogListBox || item is DialogCheckedListBox || item is CustomRichTextBox || item is PictureBox)
                            {
                                item.Size = new Size(item.Size.Width * baseUnitX / 4, item.Size.Height * baseUnitY / 8);
                            }
                            else
                            {
                                item.ClientSize = new Size(item.ClientSize.Width * baseUnitX / 4, item.ClientSize.Height * baseUnitY / 8);
                            }
                        }
                    }
                }
            }
            else
            {
                // In pixels, OrgSize is used directly, less the menu height when there is a menu.
                w = dialog.OrgSize.Width;
                h = dialog.Menu == null ? dialog.OrgSize.Height : dialog.OrgSize.Height - SystemInformation.MenuHeight;
                dialog.ClientSize = new Size(w, h);
            }

            // When OrgLocation holds a position, only dialog-unit mode copies it here, without
            // conversion. With no position, the dialog is centred over its owner in screen
            // coordinates and passed to GetLocation: an 800x600 owner whose client origin is at
            // (100, 100) and a 400x300 dialog give (300, 250).
            if (dialog.OrgLocation.X != -1 && dialog.OrgLocation.Y != -1)
            {
                if (dialog.Dbu)
                {
                    dialog.Location = new Point(dialog.OrgLocation.X, dialog.OrgLocation.Y);
                }
                
            }
            else
            {
                if (owner != null)
                {
                    Point co = owner.PointToScreen(Point.Empty);
                    co.X += (owner.Width - dialog.Width) / 2;
                    co.Y += (owner.Height - dialog.Height) / 2;
                    Point loc = GetLocation(dialog.Size, co, owner);
                    dialog.Location = loc;
                }
                else
                {
                    // Without an owner, the main form is used for centring; GetLocation also falls
                    // back to it.
                    Point co = Options.Options.MainForm.PointToScreen(Point.Empty);
                    co.X += (Options.Options.MainForm.Width - dialog.Width) / 2;
                    co.Y += (Options.Options.MainForm.Height - dialog.Height) / 2;
                    Point loc = GetLocation(dialog.Size, co, owner);
                    dialog.Location = loc;
                }
            }

            // Anchors are set only now, after the form's final client size, so the resizing above
            // doesn't move or stretch anchored controls. Each name goes to the first direct child
            // with that name, or else to the first match on a tab page.
            foreach (string itemname in dialog.AnchorStyles.Keys)
            {
                bool found = false;
                for (int j = 0; j < dialog.Controls.Count; j++)
                {
                    if (Strings.Compare(dialog.Controls[j].Name, itemname, true))
                    {
                        dialog.Controls[j].Anchor = dialog.AnchorStyles[itemname];
                        found = true;
                        break;
                    }
                }

                if (!found && dialog.CustomTabControl != null)
                {
                    for (int j = 0; j < dialog.CustomTabControl.TabCount; j++)
                    {
                        TabPage tab = dialog.CustomTabControl.TabPages[j];
                        for (int k = 0; k < tab.Controls.Count; k++)
                        {
                            if (Strings.Compare(tab.Controls[k].Name, itemname, true))
                            {
                                tab.Controls[k].Anchor = dialog.AnchorStyles[itemname];
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }   
                }
            }

            // Z-order
            Control[] c = new Control[dialog.Controls.Count];
            // A snapshot of the child order is iterated because SetChildIndex reorders
            // dialog.Controls during the loop. Index 0 is the front of the z-order.
            dialog.Controls.CopyTo(c, 0);
            
            // Bring group boxes to the front, then move the other controls in front of them
            for (int i = c.Length - 1; i > -1; i--)
            {
                Control item = c[i];
                if (item is GroupBox)
                {
                    dialog.Controls.SetChildIndex(item, 0);
                }
            }

            // The second pass moves every control that isn't a group box to the front, leaving
            // group boxes behind the controls drawn over them.
            c = new Control[dialog.Controls.Count];
            dialog.Controls.CopyTo(c, 0);
            for (int i = 0; i < c.Length; i++)
            {
                Control item = dialog.Controls[i];
                if (!(item is GroupBox))
                {
                    dialog.Controls.SetChildIndex(item, 0);
                }
            }

            // The first tab page is selected, and ToggleVisibleTabItems is run once for that
            // initial page.
            if (dialog.CustomTabControl != null && dialog.CustomTabControl.TabCount > 0)
            {
                dialog.CustomTabControl.SelectedTab = dialog.CustomTabControl.TabPages[0];
                dialog.ToggleVisibleTabItems();
            }

            return dialog;
        }

        /// <summary>
        /// Clamps a proposed top-left corner to the screen holding most of the owner, or of the
        /// main form when owner is null. Only a dialog wider or taller than that screen is moved to
        /// the screen's left or top edge; a dialog that fits keeps its location even if it extends
        /// past an edge. A 2000-pixel-wide dialog on a 1920-pixel screen gets X = screen.Left.
        /// </summary>
        internal static Point GetLocation(Size s, Point location, Form owner)
        {
            owner = owner ?? Options.Options.MainForm;
            Rectangle screen = Screen.GetBounds(owner.Bounds);
            if (s.Width > screen.Width)
            {
                location.X = screen.Left;
            }

            if (s.Height > screen.Height)
            {
                location.Y = screen.Top;
            }

            return location;
        }
    }
}
