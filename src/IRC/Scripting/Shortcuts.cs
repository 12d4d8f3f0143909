/*
 * Maps F1–F12 presses, with Shift, Ctrl or Alt, to a script alias name and runs that alias with
 * the nick list's selected nicknames appended. Returns 0 for other keys, 1 when no such alias
 * exists, and 2 after running it.
 */
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Core;

namespace ZensaLix.IRC.Scripting
{
    internal static class Shortcuts
    {
        internal static int ProccessKeys(Keys keyData, FormWindow formWindow)
        {
            // Masks off the modifier bits, leaving the key code; 112 to 123 are F1 through F12.
            int lKeyData = (int)keyData & 0xFFFF;
            if (lKeyData >= 112 && lKeyData <= 123)//function keys
            {
                //check for modifier keys
                string command = (keyData & Keys.KeyCode).ToString();
                // Prefixes stack in reverse of check order, so Ctrl+Shift+F5 gives "csF5".
                if (((int)keyData | 65536) == (int)keyData) command = "s" + command; //Shift key 
                if (((int)keyData | 131072) == (int)keyData) command = "c" + command; //Ctrl key
                if (((int)keyData | 262144) == (int)keyData) command = "a" + command; //Alt key 

                if (Scripting.FindAlias("/" + command, string.Empty) == null)
                    return 1;
                else
                {
                    var nicks = new StringBuilder();
                    nicks.Append(' ');
                    if (formWindow?.Nicklist != null)
                    {
                        for (var i = 0; i < formWindow.Nicklist.SelectedIndices.Count; i++)
                        {
                            // Skips indices outside the item list before reading their text.
                            if (formWindow.Nicklist.SelectedIndices[i] > -1 &&
                                formWindow.Nicklist.SelectedIndices[i] < formWindow.Nicklist.Items.Count)
                            {
                                nicks.Append(IrcCore.StripPrefixfromNick(
                                    formWindow.Nicklist.Items[formWindow.Nicklist.SelectedIndices[i]].Text,
                                    formWindow.Server));
                                nicks.Append(' ');
                            }
                        }
                    }

                    // Trim drops the trailing space, and with no selection the lone leading one,
                    // giving e.g. "F2 alice bob".
                    Scripting.ExecuteAlias("/" + (command + nicks).Trim(' '), IRC.Client.WindowControl.SelectedWindow, null,
                        0, false, false, false);
                    return 2;
                }
            }

            return 0;
        }
    }
}
