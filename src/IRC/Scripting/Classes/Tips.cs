/*
 * Lets scripts count, query and create custom taskbar notifications kept in the main form's
 * notifier list. IgnoreTips answers "$true" or "$false" from the exclude list. Tip either reads a
 * property of an existing custom tip, chosen by 1-based position or by name, or shows a new tip
 * stacked above the existing notifiers. When the newest notifier has the same title, the new text
 * is merged into it instead. Creating a tip also closes the oldest notifier once the queue limit
 * is passed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes;

static class Tips
{
    /// <summary>
    /// Returns "$false" when the first parameter is on the exclude list and "$true" otherwise; the
    /// list is only read here.
    /// </summary>
    internal static string IgnoreTips(List<string> parameters)
    {
        return TipsOptions.TipsExcludeList.Contains(parameters[0]) ? "$false" : "$true";
    }

    internal static string Tip(List<string> parameters, Script script, int line, string property)
    {
        var winId = 0;
        var idx = 0;

        // One parameter means a lookup: a number below 1 returns the count of custom tips, a
        // positive number N picks the Nth custom tip, and any other text picks a custom tip by
        // name. Non-custom notifiers are skipped by both the count and the position.
        if (parameters.Count == 1) // # Get count or tip name
        {
            TaskbarNotifier tip = null;

            if (Num.IsIntNumeric(parameters[0]))
            {
                var n = Num.ToInt(parameters[0]);

                // For example "0" with three custom tips among five notifiers returns "3".
                if (n < 1)
                {
                    foreach (var t in Options.Options.MainForm.TaskbarNotifiers)
                        if (t.TipItem == Enums.TipsItem.Custom)
                            ++idx;

                    return idx.ToString();
                }

                idx = 0;
                // Only custom tips advance the position, so "2" selects the second custom notifier
                // even if other kinds sit before it; a position past the end leaves tip null and
                // yields an empty string.
                foreach (var t in Options.Options.MainForm.TaskbarNotifiers)
                    if (t.TipItem == Enums.TipsItem.Custom)
                    {
                        ++idx;
                        if (n != idx)
                            continue;
                        tip = t;
                        break;
                    }
            }
            else
            {
                foreach (var t in Options.Options.MainForm.TaskbarNotifiers)
                    if (t.TipItem == Enums.TipsItem.Custom && Strings.Compare(t.Name, parameters[0], true))
                    {
                        tip = t;
                        break;
                    }
            }

            if (tip != null)
            {
                // With no property the name is returned; an unrecognised property falls through to
                // the empty string below.
                if (string.IsNullOrEmpty(property))
                    return tip.Name;

                switch (property)
                {
                    case ".name": return tip.Name;
                    case ".title": return tip.OrgTitle;
                    case ".text": return tip.OrgText;
                    case ".delay": return tip.Delay.ToString();
                    case ".iconfn": return tip.IconFn;
                    case ".iconpos": return tip.IconPos.ToString();
                    case ".alias": return tip.Alias;
                    case ".wid": return tip.WindowId.ToString();
                }
            }
            return string.Empty;
        }

        // Creation parameters are positional: name, title, text, seconds (default 10), icon file,
        // icon index, alias and window id; without a window id, the window of the script's server
        // is used when one is found.
        var seconds = parameters.Count > 3 ? Num.ToInt(parameters[3], 10) : 10;
        var title = parameters.Count > 1 ? parameters[1] : string.Empty;
        var text = parameters.Count > 2 ? parameters[2] : string.Empty;
        var iconPos = parameters.Count > 5 ? Num.ToInt(parameters[5]) : 0;
        var alias = parameters.Count > 6 ? parameters[6] : string.Empty;

        if (parameters.Count > 7)
        {
            winId = Num.ToInt(parameters[7], 0);
        }
        else
        {
            if (script.Server != null)
            {
                var window = WindowControl.GetFormWindow(script.Server.Name);
                if (window != null)
                    winId = window.WindowId;
            }
        }

        // Clamps the display time: 0 is kept, anything below 3 (negatives included) becomes 3, and
        // anything above 60 becomes 60, so 1 gives 3 and 90 gives 60.
        if (seconds != 0 && seconds < 3)
            seconds = 3;

        if (seconds > 60)
            seconds = 60;

        // Both title and text are required; either one empty reports a script error and nothing is
        // shown.
        if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(text))
        {
            Scripting.ShowScriptError(script, "Invalid parameters: $tip", line);
            return string.Empty;
        }

        Icon icon;
        if (parameters.Count > 4 && !string.IsNullOrEmpty(parameters[4]))
        {
            icon = Files.IconFromFile(Files.FindPath(Strings.NoQt(parameters[4])), 1, iconPos);
            if (icon == null)
            {
                Scripting.ShowScriptError(script, "Error loading icon: $tip", line);
                return string.Empty;
            }
        }
        else
        {
            icon = Icons.MainIcon;
        }

        // Each existing notifier shrinks the usable area by its height plus a 4-pixel gap, so the
        // new tip stacks above them; two tips 80 high take 168 pixels off.
        var screen = TipsOptions.GetWorkingArea();

        foreach (var t in Options.Options.MainForm.TaskbarNotifiers)
            screen.Height -= t.ActualHeight + 4;

        var show = true;

        // If the newest notifier has the same title, the text is appended to it while the combined
        // line count stays within 30: 28 lines plus 2 merges, 29 plus 2 opens a new tip.
        if (Options.Options.MainForm.TaskbarNotifiers.Count > 0 &&
            Strings.Compare(Options.Options.MainForm.TaskbarNotifiers[Options.Options.MainForm.TaskbarNotifiers.Count - 1].OrgTitle,
                title, true))
        {
            var curLines = Options.Options.MainForm.TaskbarNotifiers[Options.Options.MainForm.TaskbarNotifiers.Count - 1]
                .Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length;
            var addLines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length;
            if (curLines + addLines <= 30)
            {
                show = false;
                Options.Options.MainForm.TaskbarNotifiers[Options.Options.MainForm.TaskbarNotifiers.Count - 1]
                    .AddText(text, false);
            }
        }

        if (show)
        {
            var t = new TaskbarNotifier
            {
                Name = parameters[0],
                Alias = alias,
                IconFn = (parameters.Count > 4 ? parameters[4] : string.Empty),
                IconPos = iconPos
            };
            Options.Options.MainForm.TaskbarNotifiers.Add(t);
            t.Show(title, text, seconds * 1000, Files.IconToImage(icon), winId, script.Server, Enums.TipsItem.Custom,
                screen.Bottom - 5, screen);

            // When the list now exceeds the queue limit, the oldest notifier at index 0 is closed.
            if (Options.Options.MainForm.TaskbarNotifiers.Count > TipsOptions.QueueTips)
                Options.Options.MainForm.TaskbarNotifiers[0].Close();
        }

        if (TipsOptions.FullscreenTips && !Options.Options.MainForm.CheckFullscreen.Enabled)
            Options.Options.MainForm.CheckFullscreen.Start();

        // The return value is the number of custom tips in the list after this call.
        idx = 0;
        foreach (var t in Options.Options.MainForm.TaskbarNotifiers)
            if (t.TipItem == Enums.TipsItem.Custom)
            {
                ++idx;
                continue;
            }

        return idx.ToString();
    }
}
