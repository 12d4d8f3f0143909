/*
 * Runs the /download command and the matching $download lookup for scripts. Named downloads run
 * asynchronously through a WebClient with a request timeout and are tracked in a static,
 * case-insensitive dictionary. Download starts, lists or cancels entries. The WebClient completion
 * handler Completed deletes failed files, notifies plugins, fires DOWNLOAD script events and
 * removes the entry. Cancelling sets a flag first, so Completed removes a cancelled entry without
 * notifying plugins or firing events.
 */
#region

using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using System;
using System.ComponentModel;
using Uri = System.Uri;
using ZensaLix.Plugins.ApiV2.Interfaces;
using UserVariable = ZensaLix.IRC.Scripting.UserVariable;
using ZensaLix.Plugins;
using ZensaLix.IRC.Core;
using WindowControl = ZensaLix.IRC.Client.WindowControl;

#endregion

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class Downloads
    {
        
        #region Downloader
        /// <summary>
        /// Active downloads keyed by name. Names are unique regardless of case, and an entry lives
        /// from start until Completed removes it.
        /// </summary>
        internal static Dictionary<string, DownloadItem> List = new Dictionary<string, DownloadItem>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// parameters[0] is a wildcard pattern and the optional parameters[1] is the 1-based match
        /// index N, defaulting to 1. With N = 0 the number of matching names is returned. An
        /// unknown property falls back to the name.
        /// </summary>
        internal static string Download(List<string> parameters, string property)
        {
            int counter = 1;
            if (parameters.Count == 2)
            {
                counter = Num.ToInt(parameters[1], 1);
            }
            
            Regex r = MetaRegexExt.WildCard(parameters[0], true);

            int c = 0;
            // The loop walks a copy of the keys, so the dictionary can change during the walk
            // without breaking it.
            var keys = new string[List.Keys.Count];
            List.Keys.CopyTo(keys, 0);
            foreach (string key in keys)
            {
                if (!List.ContainsKey(key) || !r.IsMatch(key)) continue;
                c++;

                if (c != counter) continue;
                switch (property.ToLower())
                {
                    case ".name":
                        return List[key].Name;
                    case ".url":
                        return List[key].Url;
                    case ".file":
                        return List[key].Filename;
                    default:
                        return List[key].Name;
                }
            }
            if (counter == 0) return c.ToString();
            return string.Empty;
        }
        internal static void Download(string[] param, Core.Server server, string window, Script script, int line)
        {
            // Re-splitting the joined arguments keeps quoted items together, so a file path with
            // spaces stays one argument.
            var s = Strings.SplitQuotes(string.Join(" ", param), true);
            int n = 1;
            bool overwrite = false;
            bool cancel = false;
            bool list = false;
            // Only one flag token is read: c cancels, l lists, o allows overwriting. Other
            // characters are ignored.
            if (n < s.Count && !string.IsNullOrEmpty(s[n]) && s[n][0] == '-')
            {
                for (int i = 0; i < s[n].Length; i++)
                {
                    switch (s[n][i])
                    {
                        case 'c':
                            cancel = true;
                            break;
                        case 'l':
                            list = true;
                            break;
                        case 'o':
                            overwrite = true;
                            break;
                    }
                }
                n++;
            }

            if (list)
            {
                if (List.Count == 0)
                {
                    Scripting.ClientMessage("No open downloads", window);
                    return;
                }
                Scripting.ClientMessage($"{"Open downloads"}:", window);
                foreach (string key in List.Keys)
                {
                    Scripting.ClientMessage(key + " Url: " + List[key].Url + " File: " + List[key].Filename, window);
                }
                return;
            }

            if (n >= s.Count)
            {
                Scripting.ShowScriptError(script, "/download: " + Language.InsufficientParameters, line);
                return;
            }
            string name = s[n];
            n++;

            if (cancel)
            {
                // A name containing '*', '&' or '?' is treated as a wildcard and cancels every
                // match. If nothing matches, it does so silently.
                if (name.IndexOf('*') > -1 || name.IndexOf('&') > -1 || name.IndexOf('?') > -1)
                {
                    var r = MetaRegexExt.WildCard(name, true);
                    var keys = new string[List.Count];
                    List.Keys.CopyTo(keys, 0);
                    foreach (string d in keys)
                    {
                        if (!r.IsMatch(d) || !List.ContainsKey(d)) continue;
                        // Cancelled is set before CancelAsync so that Completed, seeing the flag,
                        // drops the entry without plugin notice or events. The partial file is
                        // deleted, ignoring errors.
                        List[d].Cancelled = true;
                        List[d].WebClient.CancelAsync();
                        try
                        {
                            File.Delete(List[d].Filename);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    return;
                }
                if (!List.ContainsKey(name))
                {
                    Scripting.ShowScriptError(script, "/download: " + string.Format(Language.NoSuchDownload0, name), line);
                    return;
                }
                List[name].Cancelled = true;
                List[name].WebClient.CancelAsync();
                try
                {
                    File.Delete(List[name].Filename);
                }
                catch
                {
                    // ignored
                }
                return;
            }

            // Starting a download needs three arguments after the flags: name, url and file.
            if (n + 1 >= s.Count)
            {
                Scripting.ShowScriptError(script, "/download: " + Language.InsufficientParameters, line);
                return;
            }
            string url = s[n];
            n++;

            if (List.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, "/download: " + string.Format(Language.Download0AlreadyExists, name), line);
                return;
            }
            Uri uri;
            try
            {
                uri = new Uri(url);
            }
            catch
            {
                Scripting.ShowScriptError(script, "/download: invalid url", line);
                return;
            }

            // The target path is resolved from the unquoted file argument.
            string localFile = Files.FindPath(Strings.NoQt(s[n]));

            if (File.Exists(localFile))
            {
                if (overwrite)
                {
                    try
                    {
                        File.Delete(localFile);
                    }
                    catch
                    {
                        Scripting.ShowScriptError(script, "/download: " + string.Format(Language.CouldNotOverwriteFile0, localFile), line);
                        return;
                    }
                }
                else
                {
                    Scripting.ShowScriptError(script, "/download: " + string.Format(Language.File0AlreadyExists, localFile), line);
                    return;
                }
            }

            PluginControl.PluginHostv2.SendDownloadStart(name, url, localFile);
            var item = new DownloadItem
                {
                    Name = name,
                    Url = Strings.NoQt(url),
                    Filename = localFile,
                    WebClient = new CustomWebClient()
                };
            // The handler captures the name and server, and the entry is added before the async
            // download begins, so Completed can look it up.
            item.WebClient.DownloadFileCompleted += (sender, e) => Completed(name, e, server);
            List.Add(name, item);
            item.WebClient.DownloadFileAsync(uri, localFile);

        }

        /// <summary>
        /// Exits at once if the entry is already gone. Otherwise it deletes the file when the
        /// download failed.
        /// </summary>
        private static void Completed(string name, AsyncCompletedEventArgs e, Core.Server server)
        {
            // dictionary already removed
            if (!List.ContainsKey(name)) return;

            // if we got an error trying to download remove the file if it exists)
            if (e.Error != null)
            {
                try
                {
                    File.Delete(List[name].Filename);
                }
                catch
                {
                    // ignored
                }
            }

            // download has been cancelled, remove from dictionary and return
            if (List[name].Cancelled)
            {
                if (List.ContainsKey(name))
                {
                    List.Remove(name);
                }
                return;
            }

            // Error downloads still reach plugins and events, with the error message passed along;
            // a successful download passes an empty string.
            PluginControl.PluginHostv2.SendDownloadEnd(name, List[name].Url, List[name].Filename, e.Error != null ? e.Error.Message : string.Empty);
            if (Scripting.Events)
            {
                string cMask = ((server != null ? server.Nick : QuickConnect.Nick) + "!*@*");

                string lastTriggered = string.Empty;
                for (int i = 0; i < Scripting.OnEvents.Count; i++)
                {
                    var o = Scripting.OnEvents[i];
                    string accessLevel;
                    if (Strings.Compare(lastTriggered, o.FullPath, true)) continue;
                    if (o.TriggerParams == null || !Strings.Compare(o.TriggerParams[1], "DOWNLOAD", true)) continue;
                    if (!Grouping.CheckGroup(o)) continue;
                    if (!UserAccessLevels.CheckAccessLevel(o.TriggerParams[0], cMask, out accessLevel)) continue;

                    // TriggerParams[2] is matched against the download name, as a regex when the
                    // event is marked as one and as a wildcard otherwise. Regex patterns are also
                    // stored in RegularExp.MetaRegexExt.
                    var reg = o.Regex
                        ? new MetaRegexExt(o.TriggerParams[2])
                        : new MetaRegexExt(o.TriggerParams[2], true);
                    if (o.Regex)
                        RegularExp.MetaRegexExt = reg;

                    if (!reg.ValidRegex || reg.Matches(name).Count == 0) continue;
                    lastTriggered = o.FullPath;
                    var evars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    evars.Add("$ulevel", accessLevel);
                    evars.Add("$clevel", o.TriggerParams[0].TrimStart('+'));
                    evars.Add("$download", name);
                    evars.Add("$downloaderr", e.Error != null ? e.Error.Message : string.Empty);

                    // Event ids count up and restart at 0 when the counter reaches long.MaxValue -
                    // 1.
                    long eventId = Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0L;

                    Scripting.OnEvent(new Script(o), "DOWNLOAD", eventId, string.Empty, null, null, server, server != null ? server.Name : WindowControl.SelectedWindow, new string[0], new string[0],
                       new string[0], new string[0], new string[0], new string[0], evars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                       new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(),
                       new List<Core.ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
            // Removal happens only after the events have run, so handlers can still query the
            // entry through $download.
            if (List.ContainsKey(name))
            {
                List.Remove(name);
            }
        }
        #endregion
    }

    internal sealed class CustomWebClient : WebClient
    {
        /// <summary>
        /// Every request this client makes gets a 30000 ms Timeout, provided the base class creates
        /// one.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var w = base.GetWebRequest(uri);
            if (w != null)
            {
                w.Timeout = 30 * 1000; // 30 second timeout
                return w;
            }
            return null;
        }
    }

    /// <summary>
    /// State of one /download entry. Cancelled is set by the cancel path and read by Completed.
    /// </summary>
    internal class DownloadItem
    {
        internal string Name;
        internal string Url;
        internal string Filename;
        internal WebClient WebClient;
        internal bool Cancelled;
    }
}
