/*
 * Plays, queues and controls sound files for script commands and identifiers through named player
 * aliases: adiircplayer for mp3-style files, adiircplayer2 for midi, adiircplayer3 for wave, plus
 * a "highlight" alias. Each request goes either to the WmPlayer wrapper or, when that is switched
 * off or has failed, to MCI command strings. Shared static state ties the calls together.
 * Filenames remembers the last file per alias, SongVolumes and Mute hold per-alias settings that
 * Play reapplies on each open, Players lists aliases Play started through MCI, and SongQueue holds
 * files waiting their turn. Splay and Vol parse command flags and drive Play, Stop, Pause, Resume,
 * DoSeek, SetVolume and ToggleMute. SongEnd handles a completion report, fires plugin and script
 * events, then starts the next queued file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class Sounds
    {
        /// <summary>
        /// True while the WMP wrapper is usable. Every backend method tests it together with UseWmp
        /// and sets it to false after any exception from WmPlayer, so later calls take the MCI path
        /// unless it is set again.
        /// </summary>
        internal static bool WmpInstalled;
        /// <summary>
        /// Wrapper that the WMP branch of each backend method calls; it is only touched while
        /// UseWmp and WmpInstalled are both true.
        /// </summary>
        internal static WMPlayer WmPlayer;
        #region static properties

        /// <summary>
        /// First-in, first-out list of files waiting to play. Splay appends with -q while one of
        /// the three aliases is playing, -c empties it, and PlayNext takes from the front.
        /// </summary>
        private static readonly List<SongQueueItem> SongQueue = new List<SongQueueItem>();
        /// <summary>
        /// Per-alias volume on the 0..1000 scale that GetVolume produces. It is stored before being
        /// applied, so Play can reuse it on every open and Vol can report it back on the 0..65535
        /// scale.
        /// </summary>
        internal static readonly Dictionary<string, int> SongVolumes = new Dictionary<string, int>();
        /// <summary>
        /// Per-alias mute state. Play turns audio off at open time for an alias marked true, so a
        /// mute set while an alias is idle still applies to its next song.
        /// </summary>
        internal static readonly Dictionary<string, bool> Mute = new Dictionary<string, bool>();
        /// <summary>
        /// Last file started on each alias, keyed case-insensitively. Stop does not remove entries,
        /// so SongEnd can still report the name after stopping.
        /// </summary>
        internal static Dictionary<string, string> Filenames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Aliases started by the MCI path of Play. Each success appends one entry, so a name can
        /// appear more than once, and SongEnd removes one entry per completion.
        /// </summary>
        internal static List<string> Players = new List<string>();
        /// <summary>
        /// Preference switch; the WMP branch is taken only when this and WmpInstalled are both
        /// true.
        /// </summary>
        internal static bool UseWmp = true;

        #endregion static properties

        /// <summary>
        /// Pending queue entry holding the fully resolved path and the alias it must play on.
        /// PlayNext uses this alias instead of the one that just finished.
        /// </summary>
        internal class SongQueueItem
        {
            internal string Filename;
            internal string Player;
        }

        /// <summary>
        /// With a property, reads the header of the resolved file and returns that field, giving
        /// booleans as "$true" or "$false". With no property, returns the sound folder for a type
        /// keyword or for the file's extension. A missing file, an unknown property or an exception
        /// while reading gives an empty string whenever a property was supplied.
        /// </summary>
        internal static string Mp3(List<string> parameters, string property)
        {
            // GetPath adds a sound folder chosen by extension when the parameter has no directory
            // part; FindPath then resolves the result.
            var file = Files.FindPath(GetPath(parameters[0]));
            try
            {
                if (File.Exists(file))
                {
                    // The header is read even when property is empty. In that case no case matches
                    // and control drops to the folder lookup below.
                    var mpeg = new MediaPlayers.Mpeg();
                    mpeg.ReadMp3(file, true);
                    switch (property)
                    {
                        case ".album":
                            return mpeg.Album;
                        case ".title":
                            return mpeg.Title;
                        case ".artist":
                            return mpeg.Artist;
                        case ".year":
                            return mpeg.Year;
                        case ".comment":
                            return mpeg.Comment;
                        case ".genre":
                            return mpeg.Genre;
                        case ".track":
                            return mpeg.Track;
                        case ".length":
                            return mpeg.Duration;
                        case ".version":
                            return mpeg.Version;
                        case ".bitrate":
                            return mpeg.Bitrate.ToString();
                        // ".variable" and ".vbr" return the same flag.
                        case ".variable":
                            return mpeg.VariableBitrate ? "$true" : "$false";
                        case ".sample":
                            return mpeg.Frequency.ToString();
                        case ".mode":
                            return mpeg.Mode;
                        case ".copyright":
                            return mpeg.Copyright ? "$true" : "$false";
                        case ".private":
                            return mpeg.Private ? "$true" : "$false";
                        case ".crc":
                            return mpeg.Protected ? "$true" : "$false";
                        case ".layer":
                            return mpeg.Layer;
                        case ".vbr":
                            return mpeg.VariableBitrate ? "$true" : "$false";
                        case ".id3":
                            return mpeg.Id3Version;
                        case ".tag":
                            return mpeg.TagCount;
                        case ".tags":
                            return mpeg.Tags;
                    }
                }
            }
            catch
            {
            }
            // Reached after a failed read, a missing file or an unmatched property. Only an empty
            // property gets a folder; anything else returns empty.
            if (string.IsNullOrEmpty(property))
            {
                // Keywords are compared after lowercasing, so "MP3" and "mp3" both give the Mp3
                // folder. Otherwise the extension decides, and any unrecognised extension, .wav
                // included, maps to the Wave folder.
                switch (parameters[0].ToLower())
                {
                    case "midi":
                        return Options.SoundOptions.Folders["Midi"];
                    case "mp3":
                        return Options.SoundOptions.Folders["Mp3"];
                    case "wma":
                        return Options.SoundOptions.Folders["Wma"];
                    case "ogg":
                        return Options.SoundOptions.Folders["Ogg"];
                }
                if (file.EndsWith(".mid", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".midi", StringComparison.OrdinalIgnoreCase))
                {
                    return Options.SoundOptions.Folders["Midi"];
                }
                if (file.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                {
                    return Options.SoundOptions.Folders["Mp3"];
                }
                if (file.EndsWith(".wma", StringComparison.OrdinalIgnoreCase))
                {
                    return Options.SoundOptions.Folders["Wma"];
                }
                if (file.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
                {
                    return Options.SoundOptions.Folders["Ogg"];
                }
                return Options.SoundOptions.Folders["Wave"];
            }
            return string.Empty;
        }

        /// <summary>
        /// ".mute" reports whether a player is muted, no property reports its volume on a 0..65535
        /// scale, and any other property returns empty. Type names map to aliases as follows: wave
        /// to adiircplayer3, mid or midi to adiircplayer2, mp3 or song to adiircplayer. "master"
        /// queries the system master volume.
        /// </summary>
        internal static string Vol(List<string> parameters, string property)
        {
            if (Strings.Compare(property, ".mute", true))
            {
                // A C# string switch is case-sensitive, so only lowercase type names match. An
                // alias never passed to ToggleMute reports "$false".
                switch (parameters[0])
                {
                    case "wave":
                        return Mute.ContainsKey("adiircplayer3") && Mute["adiircplayer3"] ? "$true" : "$false";
                    case "mid":
                    case "midi":
                        return Mute.ContainsKey("adiircplayer2") && Mute["adiircplayer2"] ? "$true" : "$false";
                    case "mp3":
                    case "song":
                        return Mute.ContainsKey("adiircplayer") && Mute["adiircplayer"] ? "$true" : "$false";
                    case "master":
                        var mute = MasterVolume.GetMasterVolumeMute();
                        return mute ? "$true" : "$false";
                    default:
                        return "$false";
                }
            }
            if (!string.IsNullOrEmpty(property)) return string.Empty;
            switch (parameters[0])
            {
                case "wave":
                    // Stored volumes are on 0..1000, so 500 becomes 500 * 65535 / 1000 = 32767
                    // with integer division. An alias with no stored volume reports the full
                    // 65535.
                    return SongVolumes.ContainsKey("adiircplayer3") ? (SongVolumes["adiircplayer3"] * 65535 / 1000).ToString() : "65535";
                case "mid":
                case "midi":
                    return SongVolumes.ContainsKey("adiircplayer2") ? (SongVolumes["adiircplayer2"] * 65535 / 1000).ToString() : "65535";
                case "mp3":
                case "song":
                    return SongVolumes.ContainsKey("adiircplayer") ? (SongVolumes["adiircplayer"] * 65535 / 1000).ToString() : "65535";
                case "master":
                    var volume = MasterVolume.GetMasterVolume();
                    // The master level is multiplied by 65535 and truncated, so 0.5 gives 32767.
                    return ((int)(volume * 65535.0f)).ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Stop leaves Players unchanged, so the loop walks the whole list, and every entry except
        /// "highlight" is stopped, once per occurrence.
        /// </summary>
        internal static void StopAll()
        {
            for (var t = 0; t < Players.Count; t++)
                if (!Strings.Compare(Players[t], "highlight", true)) Stop(Players[t]);
        }

        /// <summary>
        /// param[1], if it starts with '-', holds flags. v targets the master volume, p
        /// adiircplayer, w adiircplayer3 and m adiircplayer2, while uN with N=1 mutes and N=2
        /// unmutes the chosen targets. A following numeric parameter sets the level, 0..65535, on
        /// every chosen target. Without a target flag nothing happens, even when a number is given.
        /// </summary>
        internal static void Vol(string[] param)
        {
            var index = 1;
            bool master = false, mp3 = false, midi = false, wave = false;
            var mute = -1;
            if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '-')
            {
                for (var i = 0; i < param[index].Length; i++)
                {
                    var flag = param[index][i];
                    switch (flag)
                    {
                        case 'v':
                            master = true;
                            break;
                        case 'u':
                            // Only the one digit directly after 'u' is read and consumed. "-pu1w"
                            // selects mp3 and wave and mutes both, while "-u" alone or "-u0"
                            // leaves the mute state untouched.
                            if (i + 1 < param[index].Length && char.IsDigit(param[index][i + 1]))
                            {
                                i++;
                                mute = Num.ToInt(param[index][i].ToString(), 0);
                            }
                            break;
                        case 'p':
                            mp3 = true;
                            break;
                        case 'w':
                            wave = true;
                            break;
                        case 'm':
                            midi = true;
                            break;
                    }
                }
                // param[0] is never parsed. After a flag word, the volume is looked for in the
                // following parameter.
                index++;
            }
            if (!master && !mp3 && !midi && !wave) return;
            if (master)
            {
                // Mute changes are applied before the level, so "-vu2 30000" first unmutes the
                // master and then sets it.
                if (mute == 2)
                {
                    MasterVolume.SetMasterVolumeMute(false);
                }
                else if (mute == 1)
                {
                    MasterVolume.SetMasterVolumeMute(true);
                }
            }
            if (mp3)
            {
                switch (mute)
                {
                    case 1:
                        ToggleMute("adiircplayer", true);
                        break;
                    case 2:
                        ToggleMute("adiircplayer", false);
                        break;
                }
            }
            if (midi)
            {
                switch (mute)
                {
                    case 1:
                        ToggleMute("adiircplayer2", true);
                        break;
                    case 2:
                        ToggleMute("adiircplayer2", false);
                        break;
                }
            }
            if (wave)
            {
                switch (mute)
                {
                    case 1:
                        ToggleMute("adiircplayer3", true);
                        break;
                    case 2:
                        ToggleMute("adiircplayer3", false);
                        break;
                }
            }
            // The level is optional; a missing or non-numeric parameter ends the command after the
            // mute changes.
            if (index >= param.Length || !Num.IsNumeric(param[index])) return;
            var volume = (int)Num.ToDouble(Num.ExtractNumber(param[index]), 0);
            // Out-of-range levels are clamped, so 70000 becomes 65535 and -5 becomes 0.
            if (volume < 0) volume = 0;
            if (volume > 65535) volume = 65535;
            // Player aliases take the 0..1000 value from GetVolume, so 32767 becomes 501. The
            // master takes a 0..1 fraction, so 32767 / 65535 is about 0.5.
            var playerVolume = GetVolume(volume);
            if (master) MasterVolume.SetMasterVolume(volume / 65535.0f);
            if (mp3) SetVolume("adiircplayer", playerVolume);
            if (midi) SetVolume("adiircplayer2", playerVolume);
            if (wave) SetVolume("adiircplayer3", playerVolume);
        }

        /// <summary>
        /// Returns "mpegvideo" for every input, so the MCI device type never depends on the file's
        /// extension.
        /// </summary>
        internal static string GetMediaType(string file)
        {
            return "mpegvideo";
        }

        /// <summary>
        /// Flags: c clears the queue, q queues, m, w and p pick the alias, and n and o are accepted
        /// but ignored. The remaining parameters form either a file name or one of the keywords
        /// stop, pause, resume, seek and skip. A numeric last parameter is split off as the
        /// position for seek or for the start of playback.
        /// </summary>
        internal static void Splay(string[] param, Script script, int line)
        {
            var index = 1;
            var clear = false;
            var queue = false;
            var midi = false;
            var mp3 = false;
            var wave = false;
            if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '-')
            {
                for (var i = 0; i < param[index].Length; i++)
                {
                    var flag = param[index][i];
                    switch (flag)
                    {
                        case 'n':
                        case 'o':
                            break;
                        case 'c':
                            clear = true;
                            break;
                        case 'q':
                            queue = true;
                            break;
                        case 'm':
                            midi = true;
                            break;
                        case 'w':
                            wave = true;
                            break;
                        case 'p':
                            mp3 = true;
                            break;
                    }
                }
                index++;
            }
            // When several type flags are given, p wins over m, and m wins over w.
            var player = "adiircplayer";
            if (mp3)
            {
                player = "adiircplayer";
            }
            else if (midi)
            {
                player = "adiircplayer2";
            }
            else if (wave)
            {
                player = "adiircplayer3";
            }
            var type = "mpegvideo";
            // For param = [x, "-p", "song.mp3", "5000"], index becomes 2, ms 5000 and file
            // "song.mp3". Without a trailing number, ms is -1 and all remaining parameters join
            // with spaces into the name.
            var ms = Num.IsNumeric(param[param.Length - 1]) ? Num.ToInt(param[param.Length - 1], -1) : -1;
            var file = ms > -1 ? string.Join(" ", param, index, param.Length - index - 1).Trim() : string.Join(" ", param, index, param.Length - index).Trim();
            var useMediaType = false;
            var fullpath = Files.FindPath(GetPath(file));
            // With no type flag, the alias follows the extension and useMediaType is set, so stop
            // and skip act on all three aliases.
            if (!midi && !mp3 && !wave)
            {
                useMediaType = true;
                if (fullpath.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) || fullpath.EndsWith(".wave", StringComparison.OrdinalIgnoreCase))
                { // fall back to wave type
                    player = "adiircplayer3";
                    wave = true;
                }
                else if (fullpath.EndsWith(".mid", StringComparison.OrdinalIgnoreCase) || fullpath.EndsWith(".midi", StringComparison.OrdinalIgnoreCase))
                { // fall back to midi type
                    player = "adiircplayer2";
                    midi = true;
                }
                else
                { // fall back to mp3 type
                    player = "adiircplayer";
                    mp3 = true;
                }
                type = GetMediaType(fullpath);
            }

            // Clearing happens before queuing, so "-cq" replaces the whole queue with this one
            // file.
            if (clear) SongQueue.Clear();
            // This check runs before the keyword switch and queues the resolved path. An alias
            // that is only paused does not count as playing, so in that case the file plays at
            // once.
            if (queue && (IsPlaying("adiircplayer") || IsPlaying("adiircplayer2") || IsPlaying("adiircplayer3")))
            {
                SongQueue.Add(new SongQueueItem { Filename = fullpath, Player = player });
                return;
            }

            switch (file.ToLower())
            {
                case "stop":
                    if (mp3 || useMediaType) Stop("adiircplayer");
                    if (midi || useMediaType) Stop("adiircplayer2");
                    if (wave || useMediaType) Stop("adiircplayer3");
                    break;
                case "pause":
                    Pause(player);
                    break;
                case "resume":
                    Resume(player);
                    break;
                // The MCI seek in DoSeek also issues play, so the paused state is read first and
                // restored afterwards.
                case "seek":
                    var paused = IsPaused(player);
                    DoSeek(player, ms);
                    if (paused) Pause(player);
                    break;
                // PlayNext plays the front of the queue on that item's own alias; with an empty
                // queue, skip only stops.
                case "skip":
                    if (mp3 || useMediaType) Stop("adiircplayer");
                    if (midi || useMediaType) Stop("adiircplayer2");
                    if (wave || useMediaType) Stop("adiircplayer3");
                    PlayNext(player, true);
                    break;
                default:
                    // Any other text is treated as a file; empty text is reported as invalid
                    // parameters.
                    if (!string.IsNullOrEmpty(file))
                    {
                        file = fullpath;
                        if (!File.Exists(file))
                        {
                            Scripting.ShowScriptError(script, "/splay: " + string.Format(Language.NoSuchFile0, file), line);
                            break;
                        }

                        // Play also returns true when options disable or mute sounds, so no error
                        // is shown in that case.
                        if (!Play(file, type, ms, player, false)) Scripting.ShowScriptError(script, "/splay: unable to play '" + file + "'", line);
                        break;
                    }
                    Scripting.ShowScriptError(script, "/splay: " + Language.InvalidParameters, line);
                    break;
            }
        }

        /// <summary>
        /// The MCI path asks for "status &lt;alias&gt; mode" into a 260-character buffer and
        /// compares the reply with "playing". If the call throws, the buffer stays empty and the
        /// answer is false.
        /// </summary>
        internal static bool IsPlaying(string player)
        {
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    return WmPlayer.IsPlaying(player);
                }
                catch (Exception ex)
                {
                    // One exception here disables the WMP path for every later call in this class.
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return false;
            }
            var sb = new StringBuilder(260);
            try { var _ = NativeMethods.mciSendString("status " + player + " mode", sb, 260, IntPtr.Zero); } catch (Exception e) { Tools.SDebug("IsPlaying: " + e.Message); }
            return Strings.Compare(sb.ToString(), "playing", true);
        }

        /// <summary>
        /// Uses the same status query as IsPlaying but matches the reply against "paused".
        /// </summary>
        internal static bool IsPaused(string player)
        {
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    return WmPlayer.IsPaused(player);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return false;
            }
            var sb = new StringBuilder(260);
            try { var _ = NativeMethods.mciSendString("status " + player + " mode", sb, 260, IntPtr.Zero); } catch (Exception e) { Tools.SDebug("IsPaused: " + e.Message); }
            return Strings.Compare(sb.ToString(), "paused", true);
        }

        /// <summary>
        /// Returns "0" for an alias that is neither playing nor paused. Otherwise it returns the
        /// backend's position text, with "0" when MCI replies with nothing.
        /// </summary>
        internal static string Position(string player)
        {
            if (!IsPlaying(player) && !IsPaused(player)) return "0";
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    return WmPlayer.Position(player);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return "0";
            }
            var sb = new StringBuilder(260);
            try { var _ = NativeMethods.mciSendString("status " + player + " position", sb, 260, IntPtr.Zero); } catch (Exception e) { Tools.SDebug("Position: " + e.Message); }
            return sb.Length > 0 ? sb.ToString() : "0";
        }

        /// <summary>
        /// The stored name stays in Filenames after a stop, but this accessor hides it unless the
        /// alias is playing or paused.
        /// </summary>
        internal static string Filename(string player)
        {
            if (!IsPlaying(player) && !IsPaused(player)) return string.Empty;
            return !Filenames.ContainsKey(player) ? string.Empty : Filenames[player];
        }

        /// <summary>
        /// Returns "0" when the alias is idle. The MCI reply is returned as it is, possibly empty,
        /// and a WMP exception returns an empty string.
        /// </summary>
        internal static string Length(string player)
        {
            if (!IsPlaying(player) && !IsPaused(player)) return "0";
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    return WmPlayer.Length(player);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return string.Empty;
            }
            var sb = new StringBuilder(260);
            try { var _ = NativeMethods.mciSendString("status " + player + " length", sb, 260, IntPtr.Zero); } catch (Exception e) { Tools.SDebug("Length: " + e.Message); }
            return sb.ToString();
        }

        /// <summary>
        /// Takes the front of SongQueue and plays it on the queued alias, using the default media
        /// type and no start position; Play's result is not checked.
        /// </summary>
        internal static void PlayNext(string player, bool stop)
        {
            // stop applies to the alias passed in, which can differ from the alias stored in the
            // queued item.
            if (stop) Stop(player);
            if (SongQueue.Count == 0) return;
            var file = SongQueue[0].Filename;
            var p = SongQueue[0].Player;
            SongQueue.RemoveAt(0);
            Play(file, GetMediaType(file), -1, p, false);
        }

        /// <summary>
        /// Positions are 1-based, so pos 1 gives Players[0]. Zero, negative or past-the-end
        /// positions give "adiircplayer".
        /// </summary>
        internal static string GetPlayer(int pos)
        {
            pos--;
            if (pos > -1 && pos < Players.Count && Players.Count > 0) return Players[pos];
            return "adiircplayer";
        }

        /// <summary>
        /// Uses the same 1-based position as GetPlayer; an out-of-range position removes nothing.
        /// </summary>
        internal static void RemovePlayer(int pos)
        {
            pos--;
            if (pos > -1 && pos < Players.Count && Players.Count > 0) Players.RemoveAt(pos);
        }

        /// <summary>
        /// Stops the alias first, so one alias plays one file at a time. Non-highlight requests
        /// report success without playing when options disable or mute sounds. Otherwise the file
        /// name is recorded and the request goes to WMP, or to MCI, which opens the file under the
        /// alias, applies mute or volume, seeks when a position is given, and plays with
        /// notification.
        /// </summary>
        internal static bool Play(string file, string type, int pos, string player, bool highlight)
        {
            Stop(player);
            if (!highlight)
            {
                // Filenames is not updated on this early return.
                if (!Options.SoundOptions.UseSounds || Options.SoundOptions.MuteSound) return true;
            }
            // Recorded before the backend is chosen, so Filename, Stop and SongEnd can find the
            // name on both paths.
            if (!Filenames.ContainsKey(player)) Filenames.Add(player, file);
            else Filenames[player] = file;
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    return WmPlayer.Play(file, type, pos, player, highlight);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return false;
            }
            try
            {
                // The file is opened under the player name as its alias, and every later MCI
                // command addresses the device by that alias.
                var code = NativeMethods.mciSendString(string.Format("open \"{0}\" type " + type + " alias " + player, file), null, 0, Options.Options.MainForm.Handle);
                if (code == 277) // SPLAY bug when opening files starting with ID3v2
                {
                    // The copy's name is the MD5 of the original path plus its extension. The same
                    // file therefore reuses one copy, and Stop can rebuild the name to delete it.
                    var frame = Path.Combine(Options.Options.TmpFolder, Strings.Md5(file) + Path.GetExtension(file));
                    int num;
                    using (var fs = File.OpenRead(file))
                    {
                        // ReadV2 returns the byte length of the leading tag block, or 0 when the
                        // file does not start with one; the copy begins right after that block.
                        num = ReadV2(fs);
                        // An existing copy is reused, not rewritten.
                        if (num > 0 && !File.Exists(frame))
                        {
                            var buffer = new byte[2048];
                            fs.Position = num;
                            using (var sw = File.OpenWrite(frame))
                            {
                                int count;
                                while ((count = fs.Read(buffer, 0, buffer.Length)) > 0) sw.Write(buffer, 0, count);
                            }
                        }
                    }
                    // When no leading block is found, code stays at its failing value and the
                    // check below closes the alias.
                    if (num > 0)
                        code = NativeMethods.mciSendString(string.Format("open \"{0}\" type " + type + " alias " + player, frame),
                                          null, 0, Options.Options.MainForm.Handle);
                }
                // A nonzero code at any setup step closes the alias so the name can be opened
                // again. A failed play uses Stop instead, which also deletes the temporary copy.
                if (code != 0)
                {
                    Tools.SDebug("/splay error open (" + code + ")");
                    Close(player);
                    return false;
                }
                // Mute takes precedence: a muted alias opens with audio off, and its stored volume
                // is not sent.
                if (Mute.ContainsKey(player) && Mute[player])
                {
                    code = NativeMethods.mciSendString("setaudio " + player + " off", null, 0, IntPtr.Zero);
                    if (code != 0)
                    {
                        Tools.SDebug("/splay error setaudio off (" + code + ")");
                        Close(player);
                        return false;
                    }
                }
                else
                {
                    // Without a stored volume, 1000 is sent, the top of the 0..1000 scale that
                    // GetVolume produces.
                    var volume = SongVolumes.ContainsKey(player) ? SongVolumes[player].ToString() : "1000";
                    code = NativeMethods.mciSendString("setaudio " + player + " volume to " + volume, null, 0, IntPtr.Zero);
                    if (code != 0)
                    {
                        Tools.SDebug("/splay error setaudio volume " + volume + " (" + code + ")");
                        Close(player);
                        return false;
                    }
                }
                // A pos of -1 means playback starts from the beginning.
                if (pos > -1)
                {
                    code = NativeMethods.mciSendString("seek " + player + " to " + pos, null, 0, IntPtr.Zero);
                    if (code != 0)
                    {
                        Tools.SDebug("/splay error seek " + pos + " (" + code + ")");
                        Close(player);
                        return false;
                    }
                }
                // "notify" with the main form's handle asks MCI to post a completion message to
                // that window once playback ends.
                code = NativeMethods.mciSendString("play " + player + " notify", null, 0, Options.Options.MainForm.Handle);
                if (code != 0)
                {
                    Tools.SDebug("/splay error play (" + code + ")");
                    Stop(player);
                    return false;
                }
                // Only the MCI path appends to Players; the WMP branch above returns without
                // touching it.
                Players.Add(player);
                return true;
            }
            catch (Exception ex)
            {
                Tools.SDebug("/splay: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// On MCI, seeking is followed by play, so a paused or stopped alias starts playing from
        /// the new position; Splay re-pauses afterwards when needed.
        /// </summary>
        internal static void DoSeek(string player, int pos)
        {
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    WmPlayer.DoSeek(player, pos);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return;
            }
            NativeMethods.mciSendString("seek " + player + " to " + pos, null, 0, IntPtr.Zero);
            NativeMethods.mciSendString("play " + player + " notify", null, 0, Options.Options.MainForm.Handle);
        }

        /// <summary>
        /// Expects the 0..1000 scale produced by GetVolume. The value is cached before the backend
        /// call, even if that call fails, so the next Play and the Vol identifier use it.
        /// </summary>
        internal static void SetVolume(string player, int volume)
        {
            if (!SongVolumes.ContainsKey(player)) SongVolumes.Add(player, volume);
            else SongVolumes[player] = volume;

            if (UseWmp && WmpInstalled)
            {
                try
                {
                    WmPlayer.SetVolume(player, volume);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return;
            }
            NativeMethods.mciSendString("setaudio " + player + " volume to " + volume, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Sets, rather than flips, the state: true turns audio off and false turns it on. The
        /// state is cached first so Play reapplies it on the next open.
        /// </summary>
        internal static void ToggleMute(string player, bool mute)
        {
            if (!Mute.ContainsKey(player)) Mute.Add(player, mute);
            else Mute[player] = mute;

            if (UseWmp && WmpInstalled)
            {
                try
                {
                    WmPlayer.ToggleMute(player, mute);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return;
            }
            NativeMethods.mciSendString("setaudio " + player + " " + (mute ? "off" : "on"), null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// The WMP branch returns without looking for temporary copies. On MCI, the file name is
        /// read before stop and close because Filename returns empty once the alias is neither
        /// playing nor paused, so an alias that is already idle gets no copy cleanup. All
        /// exceptions are swallowed so callers such as Play and StopAll carry on.
        /// </summary>
        internal static void Stop(string player)
        {
            try
            {
                if (UseWmp && WmpInstalled)
                {
                    try
                    {
                        WmPlayer.Stop(player);
                    }
                    catch (Exception ex)
                    {
                        WmpInstalled = false;
                        Tools.SDebug("Sounds: " + ex.Message);
                    }
                    return;
                }
                var file = Filename(player);
                NativeMethods.mciSendString("stop " + player, null, 0, IntPtr.Zero);
                NativeMethods.mciSendString("close " + player, null, 0, IntPtr.Zero);
                if (!string.IsNullOrEmpty(file))
                {
                    try
                    {
                        var frame = Path.Combine(Options.Options.TmpFolder, Strings.Md5(file) + Path.GetExtension(file));
                        if (File.Exists(frame)) File.Delete(frame);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Releases the MCI alias without stopping it or looking for temporary copies; Play calls
        /// it after a failed setup step, and it does nothing under WMP.
        /// </summary>
        private static void Close(string player)
        {
            if (UseWmp && WmpInstalled) return;
            NativeMethods.mciSendString("close " + player, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Pauses the alias through whichever backend is active; under MCI the alias stays open and
        /// can be resumed.
        /// </summary>
        private static void Pause(string player)
        {
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    WmPlayer.Pause(player);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return;
            }
            NativeMethods.mciSendString("pause " + player, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Resumes a paused alias through whichever backend is active.
        /// </summary>
        private static void Resume(string player)
        {
            if (UseWmp && WmpInstalled)
            {
                try
                {
                    WmPlayer.Resume(player);
                }
                catch (Exception ex)
                {
                    WmpInstalled = false;
                    Tools.SDebug("Sounds: " + ex.Message);
                }
                return;
            }
            NativeMethods.mciSendString("resume " + player, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Removes double quotes and keeps any path that has a directory part. A bare name gets the
        /// sound folder for its extension, so "tune.mid" goes to the Midi folder, while "ping.wav"
        /// or an unknown extension goes to the Wave folder. If GetDirectoryName throws, the input
        /// is treated as a bare name.
        /// </summary>
        private static string GetPath(string file)
        {
            file = file.Replace("\"", string.Empty);
            try
            {
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(file))) return file;
            }
            catch
            {
            }
            if (file.EndsWith(".mid", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".midi", StringComparison.OrdinalIgnoreCase))
            {
                return Files.CombineNoChecks(Options.SoundOptions.Folders["Midi"], file);
            }
            if (file.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                return Files.CombineNoChecks(Options.SoundOptions.Folders["Mp3"], file);
            }
            if (file.EndsWith(".wma", StringComparison.OrdinalIgnoreCase))
            {
                return Files.CombineNoChecks(Options.SoundOptions.Folders["Wma"], file);
            }
            if (file.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
            {
                return Files.CombineNoChecks(Options.SoundOptions.Folders["Ogg"], file);
            }
            return Files.CombineNoChecks(Options.SoundOptions.Folders["Wave"], file);
        }

        /// <summary>
        /// Maps 0..65535 to 0..1000 by dividing by 65.35, truncating and clamping. 6535 gives 100,
        /// and 65535 gives 1002, which is clamped to 1000.
        /// </summary>
        internal static int GetVolume(int vol)
        {
            int v = (int)(vol / 65.35);
            if (v > 1000) v = 1000;
            if (v < 0) v = 0;
            return v;
        }

        /// <summary>
        /// Reads the first 10 bytes and returns 0 unless the first three match fixed values and the
        /// fourth is at most 4. The size comes from bytes 6 to 9, each shifted 7 bits further, plus
        /// 10. For bytes 0, 0, 2, 1 that is 1 + (2 &lt;&lt; 7) = 257, plus 10 = 267, the offset
        /// where copying starts.
        /// </summary>
        private static int ReadV2(Stream fs)
        {
            var buffer = new byte[10];
            fs.Position = 0;
            fs.Read(buffer, 0, buffer.Length);
            if (buffer[0] != 73 || buffer[1] != 68 || buffer[2] != 51) return 0;
            int ivn = buffer[3];
            if (ivn < 0 || ivn > 4) return 0;
            fs.Position = 0;
            fs.Read(buffer, 0, buffer.Length);
            return ((buffer[9] & 0xFF) | ((buffer[8] & 0xFF) << 7) | ((buffer[7] & 0xFF) << 14) | ((buffer[6] & 0xFF) << 21)) + 10;
        }

        /// <summary>
        /// Receives an alias, a state and a 1-based Players position, and handles only states 8, 1
        /// and 0. Each handled call removes one Players entry, by position when pos is above -1 and
        /// otherwise the first entry with that name. "highlight" is only stopped. State 8 alone
        /// goes on to notify plugins, fire script events, stop the alias and start the next queued
        /// file.
        /// </summary>
        internal static void SongEnd(string player, int state, int pos)
        {
            var hl = Strings.Compare(player, "highlight", true);
            if (state != 8 && state != 1 && state != 0) return;
            if (pos > -1) RemovePlayer(pos);
            else if (Players.Contains(player)) Players.Remove(player);
            if (hl)
            {
                Stop(player);
                return;
            }
            // States 1 and 0 end here, without events and without advancing the queue.
            if (state != 8) return;
            Plugins.PluginControl.PluginHostv2.SendSongEnd(Filenames.ContainsKey(player) ? Filenames[player] : string.Empty);
            // adiircplayer2 gives MIDIEND, adiircplayer3 gives WAVEEND, and any other alias,
            // adiircplayer included, gives MP3END.
            var ev = "MP3END";
            switch (player)
            {
                case "adiircplayer2":
                    ev = "MIDIEND";
                    break;
                case "adiircplayer3":
                    ev = "WAVEEND";
                    break;
            }
            switch (ev)
            {
                case "MP3END":
                    Plugins.PluginControl.PluginHostv2.SendSongMp3End(Filenames.ContainsKey(player) ? Filenames[player] : string.Empty);
                    break;
                case "MIDIEND":
                    Plugins.PluginControl.PluginHostv2.SendSongMidiEnd(Filenames.ContainsKey(player) ? Filenames[player] : string.Empty);
                    break;
                case "WAVEEND":
                    Plugins.PluginControl.PluginHostv2.SendSongWaveEnd(Filenames.ContainsKey(player) ? Filenames[player] : string.Empty);
                    break;
            }
            // Stop does not clear Filenames, so the script events below still receive $filename.
            Stop(player);
            if (Scripting.Events)
            {
                // Access levels are checked against the user's own nick with a wildcard mask.
                var address = GUI.QuickConnect.Nick + "!*@*";
                var name = string.Empty;
                var window = Client.WindowControl.GetFormWindow(Client.WindowControl.SelectedWindow);
                for (var x = 0; x < Scripting.OnEvents.Count; x++)
                {
                    var ce = Scripting.OnEvents[x];
                    // name holds the path of the last script that fired, so further entries from
                    // that script are skipped until another script fires. TriggerParams[0] is the
                    // level and TriggerParams[1] the event name.
                    if (Strings.Compare(name, ce.FullPath, true) ||
                        ce.TriggerParams == null ||
                        !Strings.Compare(ce.TriggerParams[1], "SONGEND", true) ||
                        !Grouping.CheckGroup(ce) ||
                        !UserAccessLevels.CheckAccessLevel(ce.TriggerParams[0], address, out var alev)) continue;
                    name = ce.FullPath;
                    var temp = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$filename", Filenames.ContainsKey(player) ? Filenames[player] : string.Empty }, { "$ulevel", alev }, { "$clevel", ce.TriggerParams[0].TrimStart('+') } };
                    // The shared counter advances once per fired event. Once it reaches
                    // long.MaxValue - 1, events get 0 and the counter stops advancing.
                    var eventId = Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0;
                    Scripting.OnEvent(new Script(ce), "SONGEND", eventId, string.Empty, null, null, window?.Server,
                                      Client.WindowControl.SelectedWindow, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, temp,
                                      new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                      new List<string>(), new List<Scripting.Calias>(), new List<IRC.Core.ModeParser.ModesStruct>(), null, null, true, false, string.Empty, false, string.Empty);
                }
                // The second pass fires the type-specific event. Resetting name lets a script that
                // handled SONGEND also handle this event.
                name = string.Empty;
                for (var x = 0; x < Scripting.OnEvents.Count; x++)
                {
                    var ce = Scripting.OnEvents[x];
                    if (Strings.Compare(name, ce.FullPath, true) ||
                        ce.TriggerParams == null ||
                        !Strings.Compare(ce.TriggerParams[1], ev, true) ||
                        !Grouping.CheckGroup(ce) ||
                        !UserAccessLevels.CheckAccessLevel(ce.TriggerParams[0], address, out var alev)) continue;
                    name = ce.FullPath;
                    var temp = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$filename", Filenames.ContainsKey(player) ? Filenames[player] : string.Empty }, { "$ulevel", alev }, { "$clevel", ce.TriggerParams[0].TrimStart('+') } };
                    var eventId = Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0;
                    Scripting.OnEvent(new Script(ce), ev, eventId, string.Empty, null, null, window?.Server,
                                      Client.WindowControl.SelectedWindow, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, temp,
                                      new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                      new List<string>(), new List<Scripting.Calias>(), new List<IRC.Core.ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }

            // The alias is already stopped, so PlayNext is told not to stop it again; the next
            // queued file starts on its own alias.
            PlayNext(player, false);
        }
    }
}
