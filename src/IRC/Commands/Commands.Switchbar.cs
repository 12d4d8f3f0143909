/*
 * Two console commands that set a client option from an optional "on" or "off" argument and then
 * report the resulting state in the selected window, passing quiet on to ClientMessage. The
 * switchbar command changes only the main form's switchbar visibility, while the event-beep
 * command also writes the new value to the UseSounds entry of the Sounds config section.
 */
using System;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        internal static void Switchbar(string[] param, bool quiet)
        {
            if (param.Length == 2 && Strings.Compare(param[1], "on", true))
            {
                Options.Options.MainForm.Switchbar.ToggleSwitchbar(true);
            }

            if (param.Length == 2 && Strings.Compare(param[1], "off", true))
            {
                Options.Options.MainForm.Switchbar.ToggleSwitchbar(false);
            }

            // Any other argument changes nothing, but the current state is still reported.
            Scripting.Scripting.ClientMessage(
                String.Format(Language.SwitchbarIs0,
                    Options.Options.MainForm.Switchbar.Visible
                        ? Language.On.ToLower()
                        : Language.Off.ToLower()), Client.WindowControl.SelectedWindow, false,
                quiet);
        }
    }

    internal static partial class Commands
    {
        internal static void Ebeeps(string[] param, bool quiet)
        {
            if (param.Length == 2 && Strings.Compare(param[1], "on", true))
            {
                SoundOptions.UseSounds = true;
                // The flag is stored as the string "True" or "False" alongside the in-memory
                // setting.
                Files.SaveConfig("Sounds", "UseSounds", "True");
            }

            if (param.Length == 2 && Strings.Compare(param[1], "off", true))
            {
                SoundOptions.UseSounds = false;
                Files.SaveConfig("Sounds", "UseSounds", "False");
            }

            Scripting.Scripting.ClientMessage(
                String.Format(Language.EventBeepsAre0,
                    SoundOptions.UseSounds
                        ? Language.On.ToLower()
                        : Language.Off.ToLower()),
                Client.WindowControl.SelectedWindow, false,
                quiet);
        }
    }
}
