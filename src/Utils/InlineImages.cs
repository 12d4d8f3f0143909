/*
 * Shows inline previews of linked images in chat windows, keeping a disk cache of downloaded
 * images and an in-memory cache of decoded ones. CheckUrls picks a window's URLs that pass the
 * blacklist and URL patterns and hands each to DownloadImage. DownloadImage joins any download
 * already running for the same URL, uses the disk cache, or starts a background thread that copies
 * or downloads the file. When the file is ready, InsertPreview runs on the UI thread through the
 * main form's Invoke and calls GetPreview, which decodes the file into a shared InlineImageItem
 * and inserts a marker line into each waiting window. Per-window include and exclude lists
 * override the global switch, and a timer trims the disk cache every 15 minutes while previews are
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Proxy;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils.RegexExt;
using ZensaLix.Utils.WebClientProxy;

namespace ZensaLix.Utils
{
    static class InlineImages
    {
        internal static string CacheFolder = Path.Combine(Program.ConfDir, Path.Combine("Cache", "Preview"));
        /// <summary>
        /// Every file check, write, delete and size count in this class uses this folder, and each
        /// cached file is named by Strings.Md5 of its URL.
        /// </summary>
        internal static string RealCacheFolder = Path.Combine(Program.ConfDir, Path.Combine("Cache", "Preview"));

        /// <summary>
        /// Tracks one URL being fetched together with every window and line index waiting for it,
        /// so several windows asking for the same URL share a single download.
        /// </summary>
        internal class DownloadImageItem
        {
            internal string Url;
            internal string File;
            internal Thread Thread;

            /// <summary>
            /// The lock covers reading the list reference only; callers add to and loop over the
            /// returned list directly.
            /// </summary>
            internal List<DownloadImageWindow> DownloadImageWindows
            {
                get
                {
                    lock (_lock)
                    {
                        return downloadImageWindows;
                    }
                }
            }

            readonly List<DownloadImageWindow> downloadImageWindows = new List<DownloadImageWindow>();
            readonly object _lock = new object();
        }

        /// <summary>
        /// One waiting request: the target window and the formatted-line index passed on to
        /// InsertReplaceLine when the preview is inserted.
        /// </summary>
        internal class DownloadImageWindow
        {
            internal FormWindow FormWindow;
            internal int Index;
        }

        /// <summary>
        /// Holds only downloads still running; DownloadImage adds an entry before starting the
        /// thread, and the thread removes it on the UI thread when it finishes or fails.
        /// </summary>
        internal static List<DownloadImageItem> DownloadImageItems = new List<DownloadImageItem>();

        internal static bool UseTempFolder;

        /// <summary>
        /// Byte limit per image, checked against both the Content-Length header and the bytes
        /// actually streamed.
        /// </summary>
        internal static long MaxBytes = 2048000;

        /// <summary>
        /// Disk cache limit in megabytes; Cleanup multiplies it by 1024 * 1024, so 300 gives
        /// 314572800 bytes.
        /// </summary>
        internal static int MaxCache = 300;

        internal static bool UseProxy;

        /// <summary>
        /// Changing the value makes every window that has a TextView rebuild its previews; setting
        /// the same value does nothing.
        /// </summary>
        internal static short MaxLines
        {
            get { return maxLines; }
            set
            {
                if (maxLines == value) return;
                maxLines = value;
                foreach (var window in IRC.Client.WindowControl.Windows)
                {
                    if (window.TextView != null)
                        window.TextView.UpdateAllPreviews();
                }
            }
        }

        /// <summary>
        /// Decoded images shared between windows, keyed by URL and line height together, so one URL
        /// shown at two line heights gets two entries.
        /// </summary>
        internal static readonly List<InlineImageItem> ImageCache = new List<InlineImageItem>();

        /// <summary>
        /// URL patterns that allow a preview; a pattern starting with "/" is passed to MetaRegexExt
        /// as it stands.
        /// </summary>
        internal static readonly CsList Urls = new CsList();

        /// <summary>
        /// Patterns checked before Urls; any match skips the URL even when a Urls pattern also
        /// matches.
        /// </summary>
        internal static readonly CsList BlacklistUrls = new CsList();

        internal static CsList ExcludeList = new CsList();

        internal static CsList IncludeList = new CsList();

        /// <summary>
        /// Turning animation off stops every cached image and resets its frame index, so animations
        /// stay frozen on their first frame; turning it on starts nothing here.
        /// </summary>
        internal static bool AnimateGifs
        {
            get { return animateGifs; }
            set
            {
                if (value == animateGifs) return;
                animateGifs = value;
                if (animateGifs) return;
                for (var i = 0; i < ImageCache.Count; i++)
                {
                    ImageCache[i].Stop();
                    ImageCache[i].ResetIndex();
                }
            }
        }

        /// <summary>
        /// Enabling starts the cleanup timer if it is not already running. Disabling aborts and
        /// drops all running downloads and strips previews from every window that is not on the
        /// include list. The timer is kept while the include list has entries, because those
        /// windows still use the cache.
        /// </summary>
        internal static bool UseInlineImages
        {
            get { return useInlineImages; }
            set
            {
                if (value == useInlineImages) return;
                useInlineImages = value;
                if (useInlineImages)
                {
                    // Make sure clean up thread is running
                    if (cleanThread == null)
                    {
                        // Both the first run and the period are 900000 ms, so the first trim
                        // happens 15 minutes after enabling, not at once.
                        cleanThread = new System.Threading.Timer(Cleanup, null, 900000, 900000); //run every 15 mins
                    }
                    return;
                }
                // Stop and destory all the previews as we're now disabled
                for (var i = DownloadImageItems.Count - 1; i >= 0; i--)
                {
                    // Abort errors are swallowed so that one thread failing to stop does not keep
                    // the rest of the list from being cleared.
                    if (DownloadImageItems[i].Thread != null)
                    {
                        try { DownloadImageItems[i].Thread.Abort(); }
                        catch { }
                    }
                    DownloadImageItems.RemoveAt(i);
                }
                // Windows kept by the include list keep their previews; InlineImagesInWindow now
                // returns false for all other windows because the global flag is off.
                foreach (var window in IRC.Client.WindowControl.Windows)
                {
                    if (window.TextView != null && !InlineImagesInWindow(window))
                        window.TextView.RemoveAllPreviews();
                }
                // Leaving early keeps the timer running for included windows.
                if (IncludeList.Count > 0) return;
                // Only destroy the clean up thread if we didn't set include list
                if (cleanThread != null)
                {
                    cleanThread.Dispose();
                    cleanThread = null;
                }
            }
        }

        /// <summary>
        /// Replaces both lists with text input split on '¦' or ',' and trimmed, with blanks and
        /// repeats dropped; for example "#a, #b¦#a" becomes #a and #b. It then collects names that
        /// were added to or removed from either list (the symmetric difference) and only touches
        /// windows whose plain name or "Network:Name" is in that set.
        /// </summary>
        internal static void UpdateIncludeExclude(string include, string exclude)
        {
            var newIncludeList = new CsList();
            foreach (var item in include.Split('¦', ','))
            {
                var chan = item.Trim();
                if (string.IsNullOrEmpty(chan)) continue;
                if (newIncludeList.Contains(chan)) continue;
                newIncludeList.Add(chan);
            }
            // IncludeList is still the old list here, so the first Except gives names dropped and
            // the second gives names added; together they are every name whose status changed.
            var additionsIncludeList = IncludeList.Except(newIncludeList, new IRC.Core.MyComparer<string>());
            var removalsIncludeList = newIncludeList.Except(IncludeList, new IRC.Core.MyComparer<string>());
            var changedIncludes = additionsIncludeList.Concat(removalsIncludeList).ToList();

            var newExcludeList = new CsList();
            foreach (var item in exclude.Split('¦', ','))
            {
                var chan = item.Trim();
                if (string.IsNullOrEmpty(chan)) continue;
                if (newExcludeList.Contains(chan)) continue;
                newExcludeList.Add(chan);
            }
            var additionsExcludeList = ExcludeList.Except(newExcludeList, new IRC.Core.MyComparer<string>());
            var removalsExcludeList = newExcludeList.Except(ExcludeList, new IRC.Core.MyComparer<string>());
            var changedExcludes = additionsExcludeList.Concat(removalsExcludeList).ToList();

            // The new lists must be in place before the window loop, because InlineImagesInWindow
            // reads them.
            ExcludeList = newExcludeList;
            IncludeList = newIncludeList;

            foreach (var window in IRC.Client.WindowControl.Windows)
            {
                if (window.TextView == null) continue;
                if (changedIncludes.Contains(window.WindowName) || (window.Server != null && changedIncludes.Contains(window.Server.Network + ":" + window.WindowName)) ||
                    changedExcludes.Contains(window.WindowName) || (window.Server != null && changedExcludes.Contains(window.Server.Network + ":" + window.WindowName)))
                {
                    // Changes here only remove previews; a window newly allowed gets previews
                    // again only as new URLs come through CheckUrls.
                    if (!InlineImagesInWindow(window))
                        window.TextView.RemoveAllPreviews();
                }
            }
        }

        /// <summary>
        /// Per-window override: useDefault clears the window from both lists, include moves it to
        /// IncludeList, and exclude moves it to ExcludeList. The branches are checked in that
        /// order, so useDefault wins when several flags are set. Previews are removed only when the
        /// window ends up disallowed.
        /// </summary>
        internal static void UpdateIncludeExclude(FormWindow formWindow, string window, bool useDefault, bool include, bool exclude)
        {
            if (useDefault)
            {
                if (ExcludeList.Contains(window))
                    ExcludeList.Remove(window);
                if (IncludeList.Contains(window))
                    IncludeList.Remove(window);
            }
            else if (include)
            {
                if (ExcludeList.Contains(window))
                    ExcludeList.Remove(window);
                if (!IncludeList.Contains(window))
                    IncludeList.Add(window);
            }
            else if (exclude)
            {
                if (!ExcludeList.Contains(window))
                    ExcludeList.Add(window);
                if (IncludeList.Contains(window))
                    IncludeList.Remove(window);
            }
            if (formWindow != null && formWindow.TextView != null &&
                !InlineImagesInWindow(formWindow))
                formWindow.TextView.RemoveAllPreviews();
        }

        /// <summary>
        /// Checks in a fixed order: exclusion by plain name or "Network:Name" first, then inclusion
        /// by either form, then the global UseInlineImages flag. A window listed in both lists is
        /// therefore excluded, and an included window gets previews even when the global flag is
        /// off.
        /// </summary>
        internal static bool InlineImagesInWindow(FormWindow formWindow)
        {
            if (formWindow == null) return false;
            if (ExcludeList.Contains(formWindow.WindowName)) return false;
            if (formWindow.Server != null && ExcludeList.Contains(formWindow.Server.Network + ":" + formWindow.WindowName)) return false;
            if (IncludeList.Contains(formWindow.WindowName)) return true;
            if (formWindow.Server != null && IncludeList.Contains(formWindow.Server.Network + ":" + formWindow.WindowName)) return true;
            return UseInlineImages;
        }

        /// <summary>
        /// Rebuilds Urls and BlacklistUrls from the "[InlineImagesUrls]" section of
        /// FirstRunOptions, where each line has the form name=pattern. Reading stops at an empty
        /// line, the next "[" section header, or the end of the options. The default
        /// image-extension pattern is used only when the section is missing entirely, so an empty
        /// section leaves Urls empty.
        /// </summary>
        internal static void LoadUrls(bool useinlineimages)
        {
            Urls.Clear();
            BlacklistUrls.Clear();
            var found = false;
            for (var i = 0; i < Options.Options.FirstRunOptions.Count; i++)
            {
                if (!Options.Options.FirstRunOptions[i].Compare("[InlineImagesUrls]", true)) continue;
                found = true;
                i++;
                while (i < Options.Options.FirstRunOptions.Count && !string.IsNullOrEmpty(Options.Options.FirstRunOptions[i]))
                {
                    // We've reached a new section stop reading
                    if (Options.Options.FirstRunOptions[i][0] == '[') break;
                    var val = Options.Options.FirstRunOptions[i];
                    // Lines without '=' or starting with it (index 0) are skipped.
                    var index = val.FindFirstChar('=');
                    if (index > 0)
                    {
                        var args = new string[2];
                        args[0] = val.Substring(0, index);
                        ++index;
                        args[1] = val.Substring(index, val.Length - index);
                        // A ",1" suffix marks a blacklist entry: "x=/foo/,1" puts "/foo/" in
                        // BlacklistUrls, while "x=/foo/" goes to Urls.
                        if (args[1].EndsWith(",1", StringComparison.Ordinal))
                        {
                            if (!BlacklistUrls.Contains(args[1].Substring(0, args[1].Length - 2)))
                                BlacklistUrls.Add(args[1].Substring(0, args[1].Length - 2));
                        }
                        else if (!Urls.Contains(args[1]))
                        {
                            Urls.Add(args[1]);
                        }
                    }
                    ++i;
                }
                break;
            }
            if (!found)
            {
                Urls.Add(@"/.*\.(?:jpe?g|gif|png|tiff|ico)$/i");
            }
            // Set last, so the timer can start through the property setter once the patterns are
            // loaded.
            UseInlineImages = useinlineimages;
        }

        /// <summary>
        /// Timer callback. When the total size of the cache folder is over MaxCache megabytes, it
        /// deletes files in the sorted order until the total falls to two thirds of the limit.
        /// Files that cannot be deleted are skipped, and their size still counts toward the total.
        /// </summary>
        internal static void Cleanup(object state)
        {
            if (!UseInlineImages && IncludeList.Count == 0) return;
            //Cleanup Cache
            var folder = RealCacheFolder;
            if (!Directory.Exists(folder)) return;
            // get size of folder
            long size = 0;
            var dInfo = new DirectoryInfo(folder);
            var fileEntries = dInfo.GetFiles();
            // DateTime values are not strings, so this comparer falls back to their IComparable
            // ordering, which puts the earliest-created file first. The trim loop below walks that
            // order from the first entry forwards.
            Array.Sort(fileEntries, (x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.CreationTime, y.CreationTime));
            for (var i = 0; i < fileEntries.Length; i++)
            {
                size += fileEntries[i].Length;
            }
            // get max size of folder
            long maxSize = MaxCache * 1024 * 1024;
            // Trim if size is too large
            if (size <= maxSize) return;
            // Trimming goes below the limit so that the next timer run does not have to trim again
            // at once: 314572800 - 104857600 = 209715200 bytes, or 200 MB with the default
            // MaxCache.
            maxSize = maxSize - (maxSize / 3);
            for (var i = 0; i < fileEntries.Length; i++)
            {
                var byteSize = fileEntries[i].Length;
                try
                {
                    File.Delete(fileEntries[i].FullName);
                    // The size is subtracted only after a successful delete, so a locked file does
                    // not make the folder look smaller than it is.
                    size -= byteSize;
                }
                catch { }
                if (size <= maxSize) break;
            }
        }

        /// <summary>
        /// Clears previews from every window, then stops, disposes and drops every cached image,
        /// whichever windows still referred to it.
        /// </summary>
        internal static void RemoveAllUrls()
        {
            //remove all the preview images from the chat window
            foreach (var window in IRC.Client.WindowControl.Windows)
            {
               if (window.TextView != null) window.TextView.RemoveAllPreviews();
            }
            // Looping over a copy lets ImageCache.Remove run inside the loop without changing the
            // sequence being walked.
            var images = new InlineImageItem[ImageCache.Count];
            ImageCache.CopyTo(images, 0);
            for (var i = 0; i < images.Length; i++)
            {
                var item = images[i];
                item.FormWindows.Clear();
                item.Stop();
                item.Dispose();
                ImageCache.Remove(item);
            }
        }

        /// <summary>
        /// Drops one window's reference to the cached image for this URL and line height. The image
        /// is stopped and disposed only when no window refers to it anymore.
        /// </summary>
        internal static void RemoveUrl(FormWindow formWindow, string url, short lineHeight)
        {
            var images = new InlineImageItem[ImageCache.Count];
            ImageCache.CopyTo(images, 0);
            for (var i = 0; i < images.Length; i++)
            {
                var item = images[i];
                if (item.LineHeight != lineHeight) continue;
                if (!item.Url.Compare(url, true)) continue;
                if (item.FormWindows.Contains(formWindow))
                    item.FormWindows.Remove(formWindow);
                // Other windows still show this image, so it stays cached.
                if (item.FormWindows.Count != 0) continue;
                item.Stop();
                item.Dispose();
                ImageCache.Remove(item);
            }
        }

        /// <summary>
        /// Decides which URLs from a new line get a preview: it takes up to six entries (indexes 0
        /// through 5) with control formatting stripped. For each, it checks the blacklist, then
        /// every Urls pattern, calling DownloadImage once per matching pattern. The window's
        /// current FormattedLines count is the line index the preview is later inserted at.
        /// </summary>
        internal static void CheckUrls(System.Collections.Generic.List<Urls.UrlItem> urls, FormWindow formWindow, bool forcePaint)
        {
            if (ExcludeList.Contains(formWindow.WindowName)) return;
            if (formWindow.Server != null && ExcludeList.Contains(formWindow.Server.Network + ":" + formWindow.WindowName)) return;

            // Only load the first few urls
            var urlFourList = new CsList();
            for (var i = 0; i < urls.Count; i++)
            {
                if (!urlFourList.Contains(urls[i].Url)) urlFourList.Add(urls[i].Url.StripAll());
                if (i >= 5) break;
            }
            for (var j = 0; j < urlFourList.Count; j++)
            {
                var url = urlFourList[j];
                // Check the Blacklist first
                var blacklisted = false;
                for (var i = 0; i < BlacklistUrls.Count; i++)
                {
                    // Patterns starting with "/" go to MetaRegexExt as they stand; others use the
                    // two-argument constructor with true. Patterns that fail to compile are
                    // skipped, not treated as matches.
                    var rx = BlacklistUrls[i].StartsWith("/", StringComparison.Ordinal) ? 
                        new MetaRegexExt(BlacklistUrls[i]) :
                        new MetaRegexExt(BlacklistUrls[i], true);
                    if (!rx.ValidRegex || rx.Matches(url).Count == 0) continue;
                    blacklisted = true;
                    break;
                }
                if (blacklisted) continue;
                for (var i = 0; i < Urls.Count; i++)
                {
                    var rx = Urls[i].StartsWith("/", StringComparison.Ordinal) ? 
                        new MetaRegexExt(Urls[i]) :
                        new MetaRegexExt(Urls[i], true);
                    if (!rx.ValidRegex || rx.Matches(url).Count == 0) continue;
                    if (forcePaint) formWindow.TextView.ForcePaintTimerTick();
                    // DownloadImage merges repeat requests for a URL that is still downloading, so
                    // a URL matched by several patterns joins the running download.
                    DownloadImage(url, formWindow, formWindow.TextView.FormattedLines.Count, false);
                }
            }
        }
        /// <summary>
        /// Queues one window and line index for a URL's preview. If the URL is already downloading,
        /// the request joins that item. If the cached file exists, the preview is inserted right
        /// away without a thread. Otherwise a background thread fills the cache file and then calls
        /// InsertPreview on the UI thread. With isFile set, url is a local path that is copied
        /// instead of downloaded.
        /// </summary>
        internal static void DownloadImage(string url, FormWindow formWindow, int index, bool isFile)
        {
            if (string.IsNullOrEmpty(url)) return;
            // The cache name depends on the URL only, so every window and line height shares one
            // file per URL.
            var file = Strings.Md5(url);
            var cacheFile = Files.Combine(RealCacheFolder, file);
            var item = new DownloadImageWindow
            {
                FormWindow = formWindow,
                Index = index
            };
            // See if another window is trying to download this image
            try
            {
                // Exceptions while scanning are swallowed, and the code falls through to start a
                // new download for the URL.
                for (var j = 0; j < DownloadImageItems.Count; j++)
                {
                    if (!DownloadImageItems[j].Url.Compare(url, true)) continue;
                    DownloadImageItems[j].DownloadImageWindows.Add(item);
                    return;
                }
            }
            catch { }
            // Add item to the downloading cache
            var di = new DownloadImageItem
            {
                Url = url,
                File = cacheFile
            };
            // Add the window we're going to download on top of the other list
            di.DownloadImageWindows.Add(item);
            // If this item is already in DownloadImageItem cache just return now
            if (File.Exists(cacheFile))
            {
                // A cache hit is not added to DownloadImageItems, because nothing is left to wait
                // for.
                InsertPreview(di);
                return;
            }
            // Registered before the thread starts, so a second request for this URL made in the
            // meantime joins this item instead of starting another download.
            DownloadImageItems.Add(di);
            // image isn't cached we need to start the thread to download it
            Thread thread = null;
            // The lambda reads the captured thread variable, which is assigned before Start, so
            // di.Thread is set once the thread runs.
            thread = new Thread(() =>
            {
                // UseInlineImages reads di.Thread to abort the download when previews are turned
                // off.
                di.Thread = thread;
                try
                {
                    // check if it was downloaded while we put the DownloadItem in the downloading list
                    if(File.Exists(cacheFile))
                    {
                        Options.Options.MainForm.Invoke(new MethodInvoker(() => { InsertPreview(di); }));
                    }
                    // if it's a local file
                    else if (isFile)
                    {
                        // The folder may have been deleted since the last download, so it is
                        // created on demand before any write.
                        if (!Directory.Exists(RealCacheFolder))
                            Directory.CreateDirectory(RealCacheFolder);
                        var fileCopyFailed = false;
                        try { File.Copy(url, cacheFile); }
                        catch { fileCopyFailed = true; }
                        if (!fileCopyFailed) Options.Options.MainForm.Invoke(new MethodInvoker(() => { InsertPreview(di); }));
                    }
                    // attempt to download the remote image
                    else
                    {
                        // The protocol from IrcCore is used only when UseProxy is set and
                        // IrcCore.UseProxy is 1 or 3; otherwise ProxyType.Http is passed along
                        // with the global host, port and credentials.
                        var proxyType = UseProxy && (IrcCore.UseProxy == 1 || IrcCore.UseProxy == 3) ? IrcCore.ProxyProtocol : ProxyType.Http;
                        var proxyHost = IrcCore.ProxyHostname;
                        var proxyPort = IrcCore.ProxyPort;
                        var proxyUsername = IrcCore.ProxyUsername;
                        var proxyPassword = IrcCore.ProxyPassword;
                        // A server with CustomProxy set and its own UseProxy of 1 or 3 replaces
                        // the global proxy settings with its own for this download.
                        if (UseProxy)
                        {
                            if (formWindow.Server != null && formWindow.Server.CustomProxy)
                            {
                                if (formWindow.Server.UseProxy == 1 || formWindow.Server.UseProxy == 3)
                                {
                                    proxyType = formWindow.Server.ProxyProtocol;
                                    proxyHost = formWindow.Server.ProxyHostname;
                                    proxyPort = formWindow.Server.ProxyPort;
                                    proxyUsername = formWindow.Server.ProxyUsername;
                                    proxyPassword = formWindow.Server.ProxyPassword;
                                }
                            }
                            IPAddress proxyIp;
                            // A hostname is resolved with DnsUtils.SortAddresses, taking the first
                            // address and honouring the server's PrioritizeIpv6 flag. If
                            // resolution fails, proxyIp stays null and the hostname is passed on
                            // unchanged.
                            if (!IPAddress.TryParse(proxyHost, out proxyIp))
                            {
                                try
                                {
                                    proxyIp = DnsUtils.SortAddresses(Dns.GetHostEntry(proxyHost),
                                        formWindow.Server != null && formWindow.Server.PrioritizeIpv6, true, true)[0];
                                }
                                catch { }
                            }
                            if (proxyIp != null) proxyHost = proxyIp.ToString();
                        }
                        using (var client = new SocksWebClient(proxyHost, proxyPort, proxyType, proxyUsername, proxyPassword))
                        {
                            client.Headers.Add("user-agent",
                                "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.63 Safari/535.7");
                            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = "http://" + url;
                            using (var s = client.OpenRead(url))
                            {
                                // A missing or unparsable Content-Length gives -1, which passes
                                // the size check, so such responses are limited only by the byte
                                // count while streaming.
                                var size = Num.ToLong(client.ResponseHeaders["Content-Length"], -1);
                                
                                // This header check rejects large images before anything is
                                // written to disk.
                                if (size <= MaxBytes)
                                {
                                    if (!Directory.Exists(RealCacheFolder))
                                        Directory.CreateDirectory(RealCacheFolder);

                                    var isTooBig = false;
                                    using (var fs = File.OpenWrite(cacheFile))
                                    {
                                        var bufferSize = 4096;
                                        var buffer = new byte[bufferSize];
                                        int count;
                                        long totalSize = 0;
                                        // The streamed count is checked after each write: with
                                        // MaxBytes 2048000 and 4096-byte reads, the 501st full
                                        // read brings the total to 2052096, which marks the file
                                        // too big.
                                        while ((count = s.Read(buffer, 0, buffer.Length)) != 0)
                                        {
                                            fs.Write(buffer, 0, count);
                                            totalSize += count;
                                            if (totalSize <= MaxBytes) continue;
                                            isTooBig = true;
                                            break;
                                        }
                                    }
                                    
                                    // Remove if too big
                                    if (isTooBig)
                                    {
                                        // The partial file is deleted after the using block has
                                        // closed it, so the next request tries the download again
                                        // instead of finding a cut-off cache file.
                                        try
                                        {
                                            File.Delete(cacheFile);
                                        }
                                        catch { }
                                        Options.Options.MainForm.Invoke(
                                            new MethodInvoker(
                                            () => Tools.SDebug("InlineImage: " + url + " too big (" + size + " bytes)")));
                                    } 
                                    // It fits plot the image
                                    else
                                    {
                                        Options.Options.MainForm.Invoke(new MethodInvoker(() => { InsertPreview(di); }));
                                    }
                                }
                                else
                                {
                                    Options.Options.MainForm.Invoke(
                                            new MethodInvoker(
                                            () => Tools.SDebug("InlineImage: " + url + " too big (" + size + " bytes)")));
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Options.Options.MainForm.Invoke(
                            new MethodInvoker(() => Tools.SDebug("InlineImage error: " + url + " (" + e.Message + ")")));
                }
                // remove the file from the active DownloadItems list
                try
                {
                    // This runs whether the download succeeded, was too big or threw, and it runs
                    // on the UI thread, so later requests for the URL start a new download instead
                    // of joining a finished item.
                    Options.Options.MainForm.Invoke(new MethodInvoker(() => { DownloadImageItems.Remove(di); }));
                }
                catch { }
            });
            // As a background thread, it does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Name = "DownloadInlineImage";
            thread.Start();

            return;
        }

        /// <summary>
        /// Returns a cached or newly loaded preview without starting its animation.
        /// </summary>
        internal static InlineImageItem GetPreview(FormWindow formWindow, string url, short lineHeight)
        {
            return GetPreview(formWindow, url, lineHeight, false);
        }

        /// <summary>
        /// Returns the shared image for this URL and line height, adding formWindow to its users.
        /// If the image is not in memory, it loads it from the disk cache and returns null when
        /// there is no file. Multi-frame images become AnimatedGif, sized for lineHeight, and start
        /// only when start is true. An unreadable file is deleted so the next request downloads it
        /// again.
        /// </summary>
        internal static InlineImageItem GetPreview(FormWindow formWindow, string url, short lineHeight, bool start)
        {
            if (string.IsNullOrEmpty(url)) return null;
            // Try from cache first
            for (var i = 0; i < ImageCache.Count; i++)
            {
                // Return existing image
                var item = ImageCache[i];
                // The line height is part of the cache key, so a window with a different
                // InlineImageHeight gets its own entry.
                if (item.LineHeight != lineHeight) continue;
                if (!item.Url.Compare(url, true)) continue;
                if (formWindow != null && !item.FormWindows.Contains(formWindow))
                    item.FormWindows.Add(formWindow);
                if (start) item.Start();
                return item;
            }
            var file = Strings.Md5(url);
            var cacheFile = Files.Combine(RealCacheFolder, file);
            // A missing file means the image has not been downloaded yet or was trimmed by
            // Cleanup.
            if (!File.Exists(cacheFile)) return null;
            
            InlineImageItem gii;
            try
            {
                var img = Image.FromFile(cacheFile);
                if (img == null) return null;
                
                // EXIF orientation values 2 through 8 map to the flip or rotation that makes the
                // image display upright; value 1 and any other value leave the image unchanged.
                if (img.PropertyIdList.Contains(ExifOrientationId))
                {
                    var exifOrientation = BitConverter.ToUInt16(img.GetPropertyItem(ExifOrientationId).Value, 0);
                    var flipType = RotateFlipType.RotateNoneFlipNone;
                    switch (exifOrientation)
                    {
                        case 2:
                            flipType = RotateFlipType.RotateNoneFlipX;
                            break;
                        case 3:
                            flipType = RotateFlipType.Rotate180FlipNone;
                            break;
                        case 4:
                            flipType = RotateFlipType.Rotate180FlipX;
                            break;
                        case 5:
                            flipType = RotateFlipType.Rotate90FlipX;
                            break;
                        case 6:
                            flipType = RotateFlipType.Rotate90FlipNone;
                            break;
                        case 7:
                            flipType = RotateFlipType.Rotate270FlipX;
                            break;
                        case 8:
                            flipType = RotateFlipType.Rotate270FlipNone;
                            break;
                    }
                    if (flipType != RotateFlipType.RotateNoneFlipNone)
                    {
                        img.RotateFlip(flipType);
                    }
                }
                
                // Only the first frame dimension is used to count frames, and more than one frame
                // selects the animated item.
                var dimension = new FrameDimension(img.FrameDimensionsList[0]);
                var frameCount = img.GetFrameCount(dimension);
                if (frameCount > 1)
                {
                    gii = new AnimatedGif(img, dimension, frameCount, lineHeight);
                }
                else
                {
                    gii = new InlineImageItem {Image = img};
                }
            }
            catch (Exception e)
            {
                Tools.SDebug("InlineImage: unable to load " + url + " - " + cacheFile + " (" + e.Message + ")");
                try
                {
                    // Deleting a corrupt cache file lets the next DownloadImage call fetch it
                    // again instead of failing on the same file.
                    File.Delete(cacheFile);
                }
                catch { }
                return null;
            }
            // A window is added here without the null check used for cache hits, so a null
            // formWindow would end up in FormWindows.
            gii.LineHeight = lineHeight;
            gii.Url = url;
            gii.FormWindows.Add(formWindow);
            ImageCache.Add(gii);
            return gii;
        }

        private static void InsertPreview(DownloadImageItem item)
        {
            if (!File.Exists(item.File)) return;
            for (var i = 0; i < item.DownloadImageWindows.Count; i++)
            {
                var w = item.DownloadImageWindows[i].FormWindow;
                var index = item.DownloadImageWindows[i].Index;
                // Window was closed while we downloaded the image
                if (w == null || w.TextView == null || index < 0) continue;
                // Create the inline image
                var img = InlineImages.GetPreview(w, item.Url, w.TextView.InlineImageHeight);
                // Windows whose preview fails to load are skipped, and the other windows still get
                // theirs.
                if (img == null) continue;
                const char c = '\uE210';
                const char f = '\uF004';
                // The line is inserted at the recorded index, passing the view's IsBottom state.
                w.TextView.InsertReplaceLine(c.ToString() + c + f + item.Url + f, -1, index, w.TextView.IsBottom, false, 16,
                    IRC.Client.Messages.CacheColor(string.Empty));
            }
        }
        /// <summary>
        /// Backing field for UseInlineImages; it starts false, so the timer starts only when the
        /// property is first set to true.
        /// </summary>
        private static bool useInlineImages;

        private static bool animateGifs;

        /// <summary>
        /// Timer that calls Cleanup, created by the UseInlineImages setter and disposed when
        /// previews are turned off while the include list is empty.
        /// </summary>
        private static System.Threading.Timer cleanThread;

        // Image rotation
        private const int ExifOrientationId = 0x0112;
        /// <summary>
        /// Backing field for MaxLines.
        /// </summary>
        private static short maxLines = 15;
    }
}
