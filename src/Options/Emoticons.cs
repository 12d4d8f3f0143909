using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.Utils;

namespace ZensaLix.Options
{
    #region Static Entry

    /// <summary>
    /// Class to hold struct of the Emoticons Options (Files, includes, excludes)
    /// </summary>
    internal static class Emoticons
    {
        /// <summary>
        /// Gets or sets whether emotes should be stretched to line heigh
        /// </summary>
        internal static bool Stretch;
        
        /// <summary>
        /// List containing the Emoticon files
        /// </summary>
        internal static readonly List<ImageItem> Files = new List<ImageItem>();

        /// <summary>
        /// Gets or sets whether word boundries shwould be enforced
        /// </summary>
        internal static bool WordBoundry = true;
        /// <summary>
        /// Gets or sets a regex string warp to apply to Emotes
        /// </summary>
        internal static string EmoteRegex = string.Empty;

        /// <summary>
        /// List containing window which will not display Emoticons
        /// </summary>
        internal static readonly CsList ExcludeList = new CsList();
        /// <summary>
        /// List containing windows which will display Emoticons
        /// </summary>
        internal static readonly CsList IncludeList = new CsList();

        /// <summary>
        /// GetStruct reads this field directly, so it always agrees with IgnoreCase.
        /// </summary>
        static bool ignoreCase = true;
        /// <summary>
        /// Gets or sets whether to ignore the case of the emotes
        /// </summary>
        internal static bool IgnoreCase
        {
            get { return ignoreCase; }
            set { ignoreCase = value; }
        }

        static bool animateGifs;
        /// <summary>
        /// Gets or sets whether Animate emotes should be animated
        /// </summary>
        internal static bool AnimateGifs
        {
            get { return animateGifs; }
            set
            {
                // Only a change acts. Turning animation off stops every item and resets its index.
                // Turning it on starts nothing; GetImage starts items on request.
                if (value != animateGifs)
                {
                    animateGifs = value;
                    if (!animateGifs)
                    {
                        for (int i = 0; i < Files.Count; i++)
                        {
                            Files[i].Stop();
                            Files[i].ResetIndex();
                        }
                    }
                }
            }
        }

        static bool useEmoticons;
        /// <summary>
        /// Gets or sets whether emotes should be shown in the emote includes / excludes 
        /// Setting this will refresh all windows
        /// </summary>
        internal static bool UseEmoticons 
        {
            get
            {
                return useEmoticons;
            }
            set
            {
                // Only a real change refreshes windows, so that lines are measured and drawn again
                // with or without emoticons.
                bool prev = useEmoticons;
                useEmoticons = value;
                if (prev != useEmoticons)
                {
                    foreach (FormWindow window in WindowControl.Windows)
                    {
                        if (window.TextView != null)
                        {
                            window.TextView.ReMeasureLines();
                            window.TextView.ResizeMessages();
                            window.TextView.Invalidate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to use regular expression emotes
        /// </summary>
        internal static bool UseRegex;

        /// <summary>
        /// Built by Load. It is null when there are no keys or the pattern failed to compile, and
        /// then Replace returns text unchanged.
        /// </summary>
        static Regex regex;

        /// <summary>
        /// Returns a copy of the emoticon list
        /// This is a brand new list and is not a reference to the orginal
        /// </summary>
        internal static List<ImageItem> Clone()
        {
            // Only Filename, ImageKey and a copy of Image are carried over. LineHeight and the
            // window list start empty. The copies are unaffected when StopTimers disposes the
            // originals.
            List<ImageItem> tmp = new List<ImageItem>(); 
            for (int i = 0; i < Files.Count; i++)
            {
                ImageItem ii = Files[i];
                ImageItem ii2 = new ImageItem();
                ii2.Filename = ii.Filename;
                ii2.ImageKey = ii.ImageKey;
                if (ii.Image != null)
                {
                    ii2.Image = (Image) ii.Image.Clone();
                }
                tmp.Add(ii2);
            }
            return tmp;
        }

        #region GetImage

        /// <summary>
        /// Get an emoticon image and toggle animation
        /// </summary>
        /// <returns>Returns an emoticon Image Structure</returns>
        internal static ImageItem GetImage(FormWindow formWindow, string imageKey, short lineHeight, bool start = false)
        {
            // LineHeight is overwritten on each call, so the last caller's height applies. Each
            // window is registered only once.
            ImageItem emoticon = GetStruct(imageKey);
            if (emoticon != null)
            {
                emoticon.LineHeight = lineHeight;
                if (formWindow != null)
                {
                    if (!emoticon.FormWindows.Contains(formWindow))
                    {
                        emoticon.FormWindows.Add(formWindow);
                    }
                }
                if (start)
                {
                    emoticon.Start();
                }
            }
            return emoticon;
        }

        #endregion

        #region StopTimers

        /// <summary>
        /// Stop timers and clear the emoticon list
        /// </summary>
        internal static void StopTimers()
        {
            // Items are disposed, including any that GetImage handed out earlier.
            for (int i = 0; i < Files.Count; i++)
            {
                // stop all emotes from animating
                Files[i].Stop();
                Files[i].Dispose();
            }

            // clear the array
            Files.Clear();
        }

        #endregion

        #region Load

        /// <summary>
        /// Reads the emoticons section of the options
        /// </summary>
        internal static void Load()
        {
            // The old items are disposed before the reload, so no timers from the previous list
            // keep running.
            StopTimers();

            StringBuilder sb = new StringBuilder();
            List<string> keys = new List<string>();

            for (int i = 0; i < Options.FirstRunOptions.Count; i++)
            {
                // Only the first [Emoticons] section is read. It ends at a blank line or at the
                // next line starting with '['.
                if (!Strings.Compare(Options.FirstRunOptions[i], "[Emoticons]", true))
                {
                    continue;
                }

                i++;
                while (i < Options.FirstRunOptions.Count && !string.IsNullOrEmpty(Options.FirstRunOptions[i]))
                {
                    if (Options.FirstRunOptions[i][0] == '[')
                    {
                        break;
                    }
                    string opt = Options.FirstRunOptions[i];
                    if (!opt.StartsWith("Emoticon_", StringComparison.OrdinalIgnoreCase))
                    {
                        i++;
                        continue;
                    }

                    int pos = Strings.FindFirstChar(opt, '=');
                    if (pos > 0)
                    {
                        string[] ii = new string[2];
                        // "Emoticon_" is 9 characters, so pos - 9 is the key length. For
                        // "Emoticon_:)=smile.png", '=' is at 11 and the key is ":)".
                        ii[0] = opt.Substring(9, pos - 9).Replace("\\\\", "\\").Replace("\\=", "=");
                        pos++;
                        ii[1] = ZensaLix.Utils.Files.FindPath(opt.Substring(pos, opt.Length - pos));

                        // An empty key would add an empty alternative to the pattern, which
                        // matches everywhere.
                        if (!string.IsNullOrEmpty(ii[0]))
                        {
                            keys.Add(ii[0]);
                            ImageItem ii2 = new ImageItem();
                            ii2.ImageKey = ii[0];
                            ii2.Filename = ii[1];
                            Files.Add(ii2);
                        }
                    }
                    i++;
                }
                break;
            }
            // Sorting in descending order puts a longer key ahead of any key that is its prefix.
            // Alternation tries alternatives left to right, so ":))" is tried before ":)".
            keys.Sort(
                delegate(string c1, string c2)
                {
                    return string.Compare(c2, c1, StringComparison.OrdinalIgnoreCase);
                });
            for (int i = 0; i < keys.Count; i++)
            {
                // Keys are escaped so they match literally. The leading '|' is removed with
                // Substring(1).
                sb.Append('|');
                sb.Append(Regex.Escape(keys[i]));
            }

            try
            {
                if (UseRegex)
                {
                    // The user pattern must contain "<emote>". Replace substitutes group 1, so the
                    // alternation has to remain the first group.
                    regex = sb.Length > 0
                                ? new Regex(EmoteRegex.Replace("<emote>", "(" + sb.ToString().Substring(1) + ")"),
                                            IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                                : null;
                }
                else
                {
                    if (WordBoundry)
                    {
                        // An emote counts only between whitespace or the line ends. In ":)," the
                        // comma prevents a match.
                        regex = sb.Length > 0
                                    ? new Regex(@"(?<=^|\s)(" + sb.ToString().Substring(1) + ")(?=\\s|$)",
                                                IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                                    : null;
                    }
                    else
                    {
                        regex = sb.Length > 0
                                    ? new Regex(@"(" + sb.ToString().Substring(1) + ")",
                                                IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                                    : null;
                    }
                }
            }
            catch (Exception)
            {
                // A bad user pattern turns emoticons off instead of throwing.
                regex = null;
                Tools.SDebug("Invalid emoticons regex: " + sb);
            }
        }

        #endregion

        #region Replace

        /// <summary>
        /// Regex based replace, if not active returns the string
        /// </summary>
        internal static string Replace(string text)
        {
            if (regex == null)
            {
                return text;
            }
            return regex.Replace(text, "\uF001$1\uF001");
        }

        #endregion

        #region EmoticonsInWindow

        /// <summary>
        /// Exclusions win over inclusions. A bare window name is checked before "network:window".
        /// Anything not listed follows UseEmoticons.
        /// </summary>
        internal static bool EmoticonsInWindow(FormWindow formWindow)
        {
            if (formWindow == null)
            {
                return false;
            }
            if (ExcludeList.Contains(formWindow.WindowName))
            {
                return false;
            }
            if (formWindow.Server != null && ExcludeList.Contains(formWindow.Server.Network + ":" + formWindow.WindowName))
            {
                return false;
            }
            if (IncludeList.Contains(formWindow.WindowName))
            {
                return true;
            }
            if (formWindow.Server != null && IncludeList.Contains(formWindow.Server.Network + ":" + formWindow.WindowName))
            {
                return true;
            }
            return UseEmoticons;
        }

        #endregion

        #region Private

        /// <summary>
        /// Get an Emoticon Image struct by Key
        /// If not found returns null
        /// </summary>
        /// <returns>ImageInfo</returns>
        static ImageItem GetStruct(string key)
        {
            // Returns the first key that matches. Case sensitivity follows IgnoreCase.
            for (int i = 0; i < Files.Count; i++)
            {
                if (Strings.Compare(key, Files[i].ImageKey, ignoreCase))
                {
                    return Files[i];
                }
            }
            return null;
        }

        #endregion

    }

    #endregion

}
