/*
 * Replaces the word at the caret in a text box with a completion, picking the source from its
 * first character: a command list for "/", evaluated script identifiers for "$", a global
 * variable's value for "%", known channels for a channel prefix, and otherwise nicknames. Repeated
 * calls on the same word step through matches, because static fields keep the originally typed
 * fragment, the last inserted match, the suffix appended after it and the word's start index
 * between calls. Complete resets this state when the word start changes or the caret no longer
 * follows the stored suffix. GetCmd, GetUser and GetChannel return the next candidate after the
 * last match, and Complete wraps to the start of the list when they return empty. Before the text
 * box is edited, TABCOMP script events see the proposed text and can halt the completion, which
 * clears the cycle state.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using static ZensaLix.Utils.Notify;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static ZensaLix.IRC.Scripting.MetaIdentifiers;

namespace ZensaLix.IRC.Client
{
    internal static class TabComplete
    {
        /// <summary>
        /// Set when the fragment was empty or just "#"; while set, later calls keep the fragment as
        /// "" or "#" instead of capturing the previously inserted match as a new fragment.
        /// </summary>
        private static bool lastTabEmpty;
        /// <summary>
        /// The fragment as first typed; later calls match against it rather than against the text
        /// now in the box, so cycling keeps the original prefix.
        /// </summary>
        private static string lastTabCheck = string.Empty;
        /// <summary>
        /// The last inserted completion, without prefix or suffix; the Get helpers skip it, and its
        /// index in the candidate list is where the next search starts.
        /// </summary>
        private static string lastTabMatch = string.Empty;
        /// <summary>
        /// Suffix appended after the last match; Complete checks that the text before the caret
        /// ends with it to know the caret still sits right after a completion.
        /// </summary>
        private static string lastTabSuffix = string.Empty;
        /// <summary>
        /// Start index of the word completed on the previous call; a different start on the next
        /// call means a different word and forces a reset.
        /// </summary>
        private static int lastPointer;

        /// <summary>
        /// Resets the tabcomplete state
        /// </summary>
        internal static void ResetTab()
        {
            lastTabEmpty = false;
            lastTabCheck = string.Empty;
            lastTabMatch = string.Empty;
            lastTabSuffix = string.Empty;
            lastPointer = 0;
        }

        /// <summary>
        /// Tabcomplete - completes a user, command or channel
        /// </summary>
        /// <param name="textBox">Current textbox to check</param>
        internal static void Complete(TextBoxBase textBox)
        {
            var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (!General.UseTabcomplete || textBox == null || formWindow == null || formWindow.Server == null)
            {
                return;
            }
            var currentText = textBox.Text;
            bool userComplete = false;
            string lastCheck;
            string newMatch = string.Empty;
            // Index of the character just before the caret, or -1 when the caret is at the start
            // of the text.
            int pointer = textBox.SelectionStart - 1;
            if (pointer > currentText.Length - 1)
            {
                pointer = currentText.Length - 1;
            }
            // End of the range to replace; recomputed below unless the previous suffix is still
            // present.
            int end = pointer;
            //if we're in the middle of a tabcomplete check if lastcheck has a suffix and is part of our matched item
            bool lastTabSuffixMatches = false;
            if (!string.IsNullOrEmpty(lastTabSuffix))
            {
                // Checks whether the text just before the caret is the stored suffix. Example:
                // suffix ": ", text "bob: " with the caret at 5 gives pointer 4, the substring at
                // 3 of length 2 is ": ", so end becomes 5 and pointer moves to 2, the last letter
                // of "bob", and the suffix will be replaced along with the nick.
                lastTabSuffixMatches = Strings.Compare(Strings.SafeSubstring(currentText, (pointer + 1) - lastTabSuffix.Length, lastTabSuffix.Length), lastTabSuffix, false);
                if (lastTabSuffixMatches)
                {
                    end = pointer + 1;
                    pointer -= lastTabSuffix.Length;
                }
                else
                {
                    // The caret has moved away from the previous completion, so the cycle starts
                    // over.
                    ResetTab();
                }
            }
            if (pointer > 0)
            {
                int i = pointer;
                // Scans back to whitespace to find the whole token; if it begins with "$" or "%"
                // and evaluation is enabled, the entire token, commas included, is the fragment.
                for (; i > -1 && currentText[i] != ' ' && currentText[i] != '\n' && currentText[i] != '\r'; i--) { }
                if (i + 1 < currentText.Length && !Messages.DisableEval && (currentText[i + 1] == '$' || currentText[i + 1] == '%'))
                {
                    pointer = i;
                }
                else
                {
                    // Otherwise commas also end the word, so in "#a,#b" only "#b" is completed.
                    while (pointer > -1 && currentText[pointer] != ' ' && currentText[pointer] != '\n' && currentText[pointer] != '\r' && currentText[pointer] != ',')
                    {
                        pointer--;
                    }
                }
                if (pointer > -1)
                {
                    // Steps from the delimiter onto the first character of the word.
                    pointer++;
                }
            }
            // A caret at the very start leaves pointer at -1; the word then starts at 0.
            if (pointer < 0)
            {
                pointer = 0;
            }
            if (!lastTabSuffixMatches)
            {
                // Without a previous suffix, the range runs forward to the next whitespace, so
                // characters after the caret belonging to the same word are replaced too.
                end = pointer;
                while (end < currentText.Length && currentText[end] != ' ' && currentText[end] != '\n' && currentText[end] != '\r')
                {
                    end++;
                }
            }
            if (pointer != lastPointer)
            {
                //new word, reset
                ResetTab();
            }
            lastPointer = pointer;

            // On the first call of a cycle the fragment is read from the text; on later calls the
            // stored fragment is reused.
            if (string.IsNullOrEmpty(lastTabCheck))
            {
                lastCheck = currentText.Substring(pointer, end - pointer);
                // Empty or bare "#" fragments are not stored, since the text will soon hold a
                // match; lastTabEmpty keeps later calls in this mode, and each call then moves on
                // from lastTabMatch.
                if (lastTabEmpty || string.IsNullOrEmpty(lastCheck) || Strings.Compare(lastCheck, "#", false))
                {
                    lastTabEmpty = true;
                    // Once in empty mode the word may be a previously inserted channel, so it is
                    // reduced to "#" if it begins with one and to "" otherwise.
                    lastCheck = lastCheck.StartsWith("#", StringComparison.Ordinal) ? "#" : string.Empty;
                }
                else
                {
                    lastTabCheck = lastCheck;
                }
            }
            else
            {
                lastCheck = lastTabCheck;
            }
            if (lastCheck.Length > 0 && lastCheck[0] == '/')
            {
                int currentIndex = 0;
                if (!string.IsNullOrEmpty(lastTabMatch))
                {
                    // Finds the index of the previous match; there is no break, so with duplicate
                    // entries the last one wins.
                    for (int i = 0; i < Options.Options.Commands.Count; i++)
                    {
                        if (Strings.Compare(Options.Options.Commands[i], lastTabMatch, true))
                        {
                            currentIndex = i;
                        }
                    }
                }
                else
                {
                    currentIndex = 0;
                }
                // GetCmd starts at the previous match's index but skips the entry equal to it, so
                // the next matching command after it is returned.
                newMatch = GetCmd(lastCheck, currentIndex);
                if (string.IsNullOrEmpty(newMatch)) //loop around
                {
                    newMatch = GetCmd(lastCheck, 0);
                }
            }
            else if (lastCheck.Length > 0 && lastCheck[0] == '$' && !Messages.DisableEval)
            {
                //script identifier
                Script tmpScript = new Script(new CoreScript(string.Empty))
                {
                    User = formWindow.Server.Users.ContainsKey(formWindow.WindowName) ? formWindow.Server.Users[formWindow.WindowName] : formWindow.Server.Users.ContainsKey(formWindow.Server.Nick) ? formWindow.Server.Users[formWindow.Server.Nick] : null,
                    Channel = Scripting.Scripting.FindChannel(formWindow),
                    Server = formWindow.Server,
                    Window = formWindow.Name
                };
                // The temporary script above gives the evaluation its context: the user named by
                // the window if the server knows it, else the user entry for the own nick. The
                // fragment's identifiers are parsed and evaluated, and the result becomes the
                // match.
                List<StringToken> ctok = ParseIdentifiers(lastCheck, false, false, null, 1, false);
                newMatch = Scripting.Scripting.ExecuteIdentifiersWrapper(tmpScript, 1, ctok);
            }
            else if (General.TabcompleteVariables && lastCheck.Length > 0 && lastCheck[0] == '%' && !Messages.DisableEval)
            {
                //find match
                newMatch = Scripting.Scripting.GlobalVariables.ContainsKey(lastCheck) ? Scripting.Scripting.GlobalVariables[lastCheck].Val : lastCheck;
            }
            else if (Tools.IsChan(formWindow.Server.ChannelPrefix, lastCheck))
            {
                List<string> checkList = new List<string>();
                // A lone prefix character in a channel window, at the start of a cycle, completes
                // straight to the current channel.
                if (lastCheck.Length == 1 && formWindow.WindowType == WindowType.Channel && string.IsNullOrEmpty(lastTabMatch))
                {
                    newMatch = formWindow.WindowName;
                }
                else
                {
                    // Candidates come from open channel windows on the switchbar, then channels
                    // saved for this network, then favorites listing no networks or this network's
                    // label; repeats are dropped by exact, case-sensitive comparison.
                    for (int i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; i++)
                    {
                        var tmp = WindowControl.GetFormWindow(Options.Options.MainForm.Switchbar.Items[i].Name);
                        if (tmp != null && tmp.WindowType == WindowType.Channel)
                        {
                            if (!checkList.Contains(tmp.WindowName))
                            {
                                checkList.Add(tmp.WindowName);
                            }
                        }
                    }
                    if (formWindow.Server != null && !string.IsNullOrEmpty(formWindow.Server.NetworkLabel))
                    {
                        var network = Networks.GetNetwork(Networks.SavedNetworks, formWindow.Server.NetworkLabel);
                        if (network != null)
                        {
                            for (int i = 0; i < network.Channels.Count; i++)
                            {
                                if (!checkList.Contains(network.Channels[i].Name))
                                {
                                    checkList.Add(network.Channels[i].Name);
                                }
                            }
                        }
                    }
                    if (formWindow.Server != null)
                    {
                        for (int i = 0; i < FavoriteList.GlobalFavoriteList.Count; i++)
                        {
                            var tmp = FavoriteList.GlobalFavoriteList[i];
                            if (tmp.Networks.Count == 0 || tmp.Networks.Contains(formWindow.Server.NetworkLabel))
                            {
                                if (!checkList.Contains(tmp.Channel))
                                {
                                    checkList.Add(tmp.Channel);
                                }
                            }
                        }
                    }
                    // Sorted, then in a channel window on the first call the current channel is
                    // moved to the front so it is offered first.
                    checkList.Sort();
                    if (formWindow.WindowType == WindowType.Channel && string.IsNullOrEmpty(lastTabMatch))
                    {
                        if (checkList.Contains(formWindow.WindowName))
                        {
                            checkList.Remove(formWindow.WindowName);
                        }
                        checkList.Insert(0, formWindow.WindowName);
                    }
                    int lastIndex = 0;
                    if (!string.IsNullOrEmpty(lastTabMatch))
                    {
                        // Unlike the command search, this stops at the first case-insensitive
                        // match of the previous completion.
                        for (int i = 0; i < checkList.Count; i++)
                        {
                            if (Strings.Compare(checkList[i], lastTabMatch, true))
                            {
                                lastIndex = i;
                                break;
                            }
                        }
                    }
                    // The next matching channel after the previous one, wrapping to the start when
                    // none follows.
                    newMatch = GetChannel(lastCheck, lastIndex, checkList);
                    if (string.IsNullOrEmpty(newMatch)) //loop around
                    {
                        newMatch = GetChannel(lastCheck, 0, checkList);
                    }
                }
            }
            else if (!string.IsNullOrEmpty(lastCheck) || General.CycleEmptyTabcomplete)
            {
                // Marks a nick completion, which alone gets the configured prefix and suffix.
                userComplete = true;
                int lastIndex = 0;
                string[] recentNicks = null;
                bool manualSort = false;
                // A fragment beginning with the prefix that would be inserted (the first-word one
                // at the start of the text, the other elsewhere) is matched on what follows it.
                if (pointer <= 0 && !string.IsNullOrEmpty(General.FirstWordPrefix) && lastCheck.StartsWith(General.FirstWordPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    lastCheck = lastCheck.Substring(General.FirstWordPrefix.Length);
                }
                else if (pointer > 0 && !string.IsNullOrEmpty(General.TabCompletePrefix) && lastCheck.StartsWith(General.TabCompletePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    lastCheck = lastCheck.Substring(General.TabCompletePrefix.Length);
                }
                // A leading "=" is removed from both the fragment and the last match for
                // searching, and put back on the result after the search. Example: "=al" cycles
                // nicks starting with "al" and inserts "=alice".
                if (lastCheck.StartsWith("=", StringComparison.Ordinal))
                {
                    manualSort = true;
                    lastCheck = lastCheck.Substring(1);
                    if (lastTabMatch.StartsWith("=", StringComparison.Ordinal))
                    {
                        lastTabMatch = lastTabMatch.Substring(1);
                    }
                }
                if (formWindow.Nicklist != null)
                {
                    // In a channel with recent-nick ordering, the nicklist items are copied and
                    // sorted by NicklistSorting built from the channel's data; otherwise
                    // recentNicks stays null and GetUser reads the nicklist in display order.
                    if (General.UseRecentNicks && formWindow.Server.Channels.ContainsKey(formWindow.WindowName))
                    {
                        recentNicks = new string[formWindow.Nicklist.Items.Count];
                        formWindow.Nicklist.Items.CopyTo(recentNicks);
                        NicklistSorting nc = new NicklistSorting(formWindow.Server.Channels[formWindow.WindowName]);
                        Array.Sort(recentNicks, nc);
                    }
                }
                else
                {
                    // Windows without a nicklist use a built list: the own nick, the window name
                    // for chat and private windows, the window name minus its first character for
                    // chat windows, and notify list nicks, sorted.
                    List<string> tmpNickList = new List<string>();
                    tmpNickList.Add(formWindow.Server.Nick);
                    if (formWindow.WindowType == WindowType.Chat || formWindow.WindowType == WindowType.Private)
                    {
                        if (!tmpNickList.Contains(formWindow.WindowName))
                        {
                            tmpNickList.Add(formWindow.WindowName);
                        }
                    }
                    if (formWindow.WindowType == WindowType.Chat && !tmpNickList.Contains(formWindow.WindowName.Substring(1)))
                    {
                        tmpNickList.Add(formWindow.WindowName.Substring(1));
                    }
                    foreach (string nick in NotifyList.Keys)
                    {
                        if (!tmpNickList.Contains(nick))
                        {
                            tmpNickList.Add(nick);
                        }
                    }
                    tmpNickList.Sort();
                    recentNicks = tmpNickList.ToArray();
                }
                if (!string.IsNullOrEmpty(lastTabMatch))
                {
                    // The server's user mode prefix characters, stripped from nicks before
                    // comparing.
                    char[] userPrefixes = formWindow.Server.UserPrefix.ToCharArray();
                    if (recentNicks != null)
                    {
                        for (int i = 0; i < recentNicks.Length; i++)
                        {
                            string nick = recentNicks[i];
                            for (int j = 0; j < userPrefixes.Length; j++)
                            {
                                // Removes one leading mode prefix from the nick unless the
                                // fragment itself starts with that character, so "@bob" compares
                                // as "bob" unless "@" was typed.
                                if (!lastCheck.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal) && nick.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal))
                                {
                                    nick = nick.Substring(1);
                                    break;
                                }
                            }
                            // No break here, so if several entries equal the previous match, the
                            // last one's index is used.
                            if (Strings.Compare(nick, lastTabMatch, true))
                            {
                                lastIndex = i;
                            }
                        }
                    }
                    else
                    {
                        // Reached only when recentNicks is null, which happens only when a
                        // nicklist exists and recent ordering is not used.
                        for (int i = 0; i < formWindow.Nicklist.Items.Count; i++)
                        {
                            string nick = formWindow.Nicklist.Items[i].Text;
                            for (int j = 0; j < userPrefixes.Length; j++)
                            {
                                if (!lastCheck.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal) && nick.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal))
                                {
                                    nick = nick.Substring(1);
                                    break;
                                }
                            }
                            if (Strings.Compare(nick, lastTabMatch, true))
                            {
                                lastIndex = i;
                            }
                        }
                    }
                }
                else
                {
                    lastIndex = 0;
                }
                // Example: candidates [alice, al, bob], fragment "al", last match "alice" at 0:
                // the search from 0 skips alice and returns al. Next call: al is at 1, nothing
                // after it matches, so the wrap from 0 returns alice again.
                newMatch = GetUser(lastCheck, lastIndex, formWindow, recentNicks);
                if (string.IsNullOrEmpty(newMatch)) //loop around
                {
                    newMatch = GetUser(lastCheck, 0, formWindow, recentNicks);
                }
                if (manualSort && !string.IsNullOrEmpty(newMatch))
                {
                    newMatch = "=" + newMatch;
                }
            }
            // Decorations apply only to nick completions in an Editbox; the first-word variants
            // are used when the word starts at index 0.
            string firstSuffix = userComplete && textBox is Editbox ? General.FirstWordSuffix : string.Empty;
            string defaultSuffix = userComplete && textBox is Editbox ? General.TabCompleteSuffix : string.Empty;
            string firstPrefix = userComplete && textBox is Editbox ? General.FirstWordPrefix : string.Empty;
            string defaultPrefix = userComplete && textBox is Editbox ? General.TabCompletePrefix : string.Empty;
            if (pointer < 0)
            {
                pointer = 0;
            }
            if (!string.IsNullOrEmpty(newMatch))
            {
                // Only a local preview of the resulting text, passed to script events; the text
                // box itself is not edited until the events have run.
                currentText = currentText.Remove(pointer, end - pointer);
                currentText = currentText.Insert(pointer, (pointer == 0 ? firstPrefix : defaultPrefix) + newMatch + (pointer == 0 ? firstSuffix : defaultSuffix));
            }

            //script support
            bool halt = false;
            if (Scripting.Scripting.Events)
            {
                // Hostmask built from the own nick, used for the access level check of each event.
                string hostmask = ((formWindow != null && formWindow.Server != null) ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
                string scriptname = string.Empty;
                for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    var script = Scripting.Scripting.OnEvents[i];
                    string actionLevel;
                    // A handler runs if it is not from the same script file as the last one that
                    // fired, its trigger is TABCOMP, its group is enabled and the access level
                    // check passes; once halted, entries flagged NotHalted are skipped.
                    if (!Strings.Compare(scriptname, script.FullPath, true) && script.TriggerParams != null && Strings.Compare(script.TriggerParams[1], "TABCOMP", true) && Grouping.CheckGroup(script) && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], hostmask, out actionLevel) && !(script.NotHalted & halt))
                    {
                        Channel curChannel = Scripting.Scripting.FindChannel(formWindow);
                        // The trigger's match parameter is evaluated against the preview text;
                        // IsWindowTok decides whether the event applies to this window and yields
                        // the matched key for $matchkey.
                        string checkText = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, curChannel, null, formWindow.Server, formWindow.Name, currentText, string.Empty, string.Empty);
                        string actualText;
                        if (Tokens.IsWindowTok(formWindow.WindowType, formWindow.WindowName, checkText, out actualText))
                        {
                            scriptname = script.FullPath;
                            Dictionary<string, string> tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            tokens.Add("$halted", halt ? "$true" : "$false");
                            tokens.Add("$ulevel", actionLevel);
                            tokens.Add("$clevel", script.TriggerParams[0].TrimStart(new char[] { '+' }));
                            tokens.Add("$matchkey", actualText);
                            // The handler gets the preview text in several split forms; any
                            // handler reporting a halt sets halt for the rest of the loop.
                            bool halted = Scripting.Scripting.OnBeforeEvent(new Script(script), "TABCOMP", null, curChannel, formWindow.Server, formWindow.Name, currentText.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries), new string[] { }, currentText.Split(new char[] { ' ' }), new string[] { }, new string[] { }, currentText.Split(new char[] { ' ' }), tokens, new List<Core.ModeParser.ModesStruct>(), halt);
                            if (!halt && halted)
                            {
                                halt = true;
                            }
                        }
                    }
                }
            }
            // Halting clears the match state so the next call captures a fresh fragment, but
            // lastPointer and lastTabEmpty are kept.
            if (halt)
            {
                //clear our last matches if we're halting
                lastTabMatch = string.Empty;
                lastTabCheck = string.Empty;
                lastTabSuffix = string.Empty;
            }
            // On a halt or when nothing matched, the text box is left unchanged.
            if (halt || string.IsNullOrEmpty(newMatch))
            {
                return;
            }

            // Selecting the word (plus any previous suffix) and assigning SelectedText replaces
            // just that range in the text box.
            textBox.Select(pointer, end - pointer);
            textBox.SelectedText = (pointer == 0 ? firstPrefix : defaultPrefix) + newMatch + (pointer == 0 ? firstSuffix : defaultSuffix);
            // The bare match is kept, with "=" when one was requested, so the next call can find
            // its index and skip it.
            lastTabMatch = newMatch;
            //store the suffix we used
            lastTabSuffix = pointer == 0 ? firstSuffix : defaultSuffix;
        }

        /// <summary>
        /// Performs the same insertion as the end of Complete for a range and match given by the
        /// caller, and records the match and suffix as Complete does; lastTabCheck and lastPointer
        /// are left untouched.
        /// </summary>
        internal static void WriteMatch(TextBoxBase textBox, bool nicks, int pointer, int end, string newMatch)
        {
            string firstSuffix = nicks && textBox is Editbox ? General.FirstWordSuffix : string.Empty;
            string defaultSuffix = nicks && textBox is Editbox ? General.TabCompleteSuffix : string.Empty;
            string firstPrefix = nicks && textBox is Editbox ? General.FirstWordPrefix : string.Empty;
            string defaultPrefix = nicks && textBox is Editbox ? General.TabCompletePrefix : string.Empty;
            textBox.Select(pointer, end - pointer);
            textBox.SelectedText = (pointer == 0 ? firstPrefix : defaultPrefix) + newMatch + (pointer == 0 ? firstSuffix : defaultSuffix);
            lastTabMatch = newMatch;

            lastTabSuffix = pointer == 0 ? firstSuffix : defaultSuffix;
        }

        /// <summary>
        /// Returns the first command at or after lastIndex that starts with the fragment, ignoring
        /// case, and is not the last match; empty when none is left, and the caller then wraps to
        /// 0.
        /// </summary>
        private static string GetCmd(string checkText, int lastIndex)
        {
            for (int i = lastIndex; i < Options.Options.Commands.Count; i++)
            {
                if (Options.Options.Commands[i].StartsWith(checkText, StringComparison.OrdinalIgnoreCase) && !Strings.Compare(Options.Options.Commands[i], lastTabMatch, true))
                {
                    return Options.Options.Commands[i];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Searches the sorted array when one is given, otherwise the nicklist from lastIndex on,
        /// stripping one mode prefix the fragment lacks; returns the first nick starting with the
        /// fragment that is not the last match, or empty.
        /// </summary>
        private static string GetUser(string checkText, int lastIndex, FormWindow formWindow, IList<string> recentnicks)
        {
            char[] userPrefixes = formWindow.Server.UserPrefix.ToCharArray();
            if (recentnicks != null)
            {
                for (int i = lastIndex; i < recentnicks.Count; i++)
                {
                    string nick = recentnicks[i];
                    for (int j = 0; j < userPrefixes.Length; j++)
                    {
                        if (!checkText.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal) && nick.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal))
                        {
                            nick = nick.Substring(1);
                            break;
                        }
                    }
                    if (nick.StartsWith(checkText, StringComparison.OrdinalIgnoreCase) && !Strings.Compare(nick, lastTabMatch, true))
                    {
                        return nick;
                    }
                }
            }
            else
            {
                if (formWindow.Nicklist != null)
                {
                    for (int i = lastIndex; i < formWindow.Nicklist.Items.Count; i++)
                    {
                        string nick = formWindow.Nicklist.Items[i].Text;
                        for (int j = 0; j < userPrefixes.Length; j++)
                        {
                            if (!checkText.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal) && nick.StartsWith(userPrefixes[j].ToString(), StringComparison.Ordinal))
                            {
                                nick = nick.Substring(1);
                                break;
                            }
                        }
                        if (nick.StartsWith(checkText, StringComparison.OrdinalIgnoreCase) && !Strings.Compare(nick, lastTabMatch, true))
                        {
                            return nick;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same search over the given channel list: the first entry at or after lastIndex that
        /// starts with the fragment and differs from the last match, or empty when none is left.
        /// </summary>
        private static string GetChannel(string checkText, int lastIndex, IList<string> channels)
        {
            for (int i = lastIndex; i < channels.Count; i++)
            {
                if (channels[i].StartsWith(checkText, StringComparison.OrdinalIgnoreCase) && !Strings.Compare(channels[i], lastTabMatch, true))
                {
                    return channels[i];
                }
            }
            return string.Empty;
        }
    }
}
