/*
 * Holds the sound settings: a per-event table of what to play, one folder per audio type, beep
 * settings and on/off switches whose setters act on the sound player at once. Init must run before
 * SetSound, because SetSound indexes SoundEvents directly and a missing event would throw
 * KeyNotFoundException. Init clears both tables first, so calling it again resets them instead of
 * failing on duplicate keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.Options
{
    #region Static Entry

    internal static class SoundOptions
    {
        /// <summary>
        /// Filled by Init with one SoundItem per event; SetSound only changes these existing
        /// entries.
        /// </summary>
        internal static readonly Dictionary<SoundEvent, SoundItem> SoundEvents = new Dictionary<SoundEvent, SoundItem>();
        /// <summary>
        /// Keys compare ignoring case, so SetFolder("wave", …) updates the "Wave" entry.
        /// </summary>
        internal static Dictionary<string, string> Folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal static readonly CsList BeepingIncludeList = new CsList();
        internal static readonly CsList BeepingExcludeList = new CsList();

        internal static int Beeps = 5;
        internal static int BeepDelay = 100;

        static bool useSounds;
        internal static bool UseSounds
        {
            get { return useSounds; }
            // Every assignment of false stops all playing sounds, even when sounds were already
            // off.
            set
            {
                useSounds = value;
                if (!useSounds)
                {
                    Sounds.StopAll();
                }
            }
        }

        static bool muteSound;
        internal static bool MuteSound
        {
            get { return muteSound; }
            // The status bar label is updated only once the status bar exists. The volume call
            // runs on every assignment, with suffix 1 when muting and 2 when unmuting.
            set
            {
                muteSound = value;
                if (Options.MainForm.Statusbar != null)
                {
                    Options.MainForm.Statusbar.MuteLabel.Text = string.Format(Language.Mute0, MuteSound ? Language.On.ToUpper() : Language.Off.ToUpper());
                }
                Sounds.Vol(new[] { "/!.vol", "-pwmu" + (muteSound ? "1" : "2") });
            }
        }        
        
        internal static bool UseCustomBeep;
        internal static string CustomBeepFile;

        internal static bool PlayActiveWindows;
        internal static bool FocusedSound;

        internal static void Init()
        {
            SoundEvents.Clear();
            SoundEvents.Add(SoundEvent.Connect, new SoundItem());
            SoundEvents.Add(SoundEvent.Disconnect, new SoundItem());
            SoundEvents.Add(SoundEvent.Join, new SoundItem());
            SoundEvents.Add(SoundEvent.Part, new SoundItem());
            SoundEvents.Add(SoundEvent.Invite, new SoundItem());
            SoundEvents.Add(SoundEvent.Kick, new SoundItem());
            SoundEvents.Add(SoundEvent.Notice, new SoundItem());
            SoundEvents.Add(SoundEvent.DccSend, new SoundItem());
            SoundEvents.Add(SoundEvent.DccChat, new SoundItem());
            SoundEvents.Add(SoundEvent.DccChatMsg, new SoundItem());
            SoundEvents.Add(SoundEvent.PrivMsg, new SoundItem());
            SoundEvents.Add(SoundEvent.ChanMsg, new SoundItem());
            SoundEvents.Add(SoundEvent.Buffer, new SoundItem());
            SoundEvents.Add(SoundEvent.DccSuccess, new SoundItem());
            SoundEvents.Add(SoundEvent.DccFail, new SoundItem());
            SoundEvents.Add(SoundEvent.NotifyOnline, new SoundItem());
            SoundEvents.Add(SoundEvent.NotifyOffline, new SoundItem());
            SoundEvents.Add(SoundEvent.OpenPrivateWindow, new SoundItem());
            SoundEvents.Add(SoundEvent.OpenDccChatWindow, new SoundItem());

            Folders.Clear();
            // All five types start in the same Sounds folder under the configuration directory.
            Folders.Add("Wave", Path.Combine(Program.ConfDir, "Sounds"));
            Folders.Add("Midi", Path.Combine(Program.ConfDir, "Sounds"));
            Folders.Add("Mp3", Path.Combine(Program.ConfDir, "Sounds"));
            Folders.Add("Wma", Path.Combine(Program.ConfDir, "Sounds"));
            Folders.Add("Ogg", Path.Combine(Program.ConfDir, "Sounds"));
        }

        /// <summary>
        /// The play mode comes from the stored value: empty gives 0 with no file, "1" gives 1 with
        /// no file, and anything else gives 2, with the value resolved through Files.FindPath as
        /// the file.
        /// </summary>
        internal static void SetSound(string sound, SoundEvent soundEvent)
        {
            if (string.IsNullOrEmpty(sound))
            {
                SoundEvents[soundEvent].Play = 0;
                SoundEvents[soundEvent].File = string.Empty;
            }
            else if (Strings.Compare(sound, "1", false))
            {
                SoundEvents[soundEvent].Play = 1;
                SoundEvents[soundEvent].File = string.Empty;
            }
            else
            {
                SoundEvents[soundEvent].Play = 2;
                SoundEvents[soundEvent].File = Files.FindPath(sound);
            }
        }

        internal static void SetFolder(string folder, string path)
        {
            // Only the five folder names added by Init can be set; unknown names are ignored.
            if (Folders.ContainsKey(folder))
            {
                Folders[folder] = Files.FindPath(path);
            }
        }
    }

    #endregion
}
