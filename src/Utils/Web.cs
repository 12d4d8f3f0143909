using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Small HTTP helpers: read a page, post a form, fetch a site's icon.
    /// </summary>
    internal static class Web
    {
        /// <summary>
        /// The page at url as text (the encoding the server names, UTF-8 otherwise). Empty when
        /// it cannot be read.
        /// </summary>
        internal static string Read(string url)
        {
            try
            {
                using (var client = CreateClient())
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception e)
            {
                Tools.SDebug("Web.Read: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Like Read, but the encoding is taken from the page itself (a BOM, or a charset in its
        /// meta tags) when the server names none; UTF-8, else Windows-1252, otherwise.
        /// </summary>
        internal static string ReadDetectEncoding(string url)
        {
            try
            {
                using (var client = CreateClient())
                {
                    var bytes = client.DownloadData(url);
                    var contentType = client.ResponseHeaders?[HttpResponseHeader.ContentType] ?? string.Empty;
                    var charset = GetCharset(contentType);
                    if (charset == null)
                    {
                        var head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 2048));
                        var pos = head.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                        if (pos > -1) charset = GetCharset(head.Substring(pos));
                    }
                    if (charset != null)
                    {
                        try
                        {
                            return Encoding.GetEncoding(charset).GetString(bytes);
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                    return Strings.DecodeString(bytes);
                }
            }
            catch (Exception e)
            {
                Tools.SDebug("Web.ReadDetectEncoding: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Posts form data (name=value pairs joined by '&amp;') to url and gives the reply. A
        /// failure throws, so the caller can tell the user.
        /// </summary>
        internal static string Post(string url, string postData)
        {
            using (var client = CreateClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, postData);
            }
        }

        /// <summary>
        /// The icon of a site (its /favicon.ico), also stored as Cache\FavIcons\&lt;host&gt;.ico
        /// so it is read from disk the next time. Null when there is none.
        /// </summary>
        internal static Icon Favicon(string url)
        {
            try
            {
                var uri = new Uri(url);
                byte[] bytes;
                using (var client = CreateClient())
                {
                    bytes = client.DownloadData(new Uri(uri, "/favicon.ico"));
                }
                if (bytes.Length == 0) return null;
                var folder = Files.Combine(Program.ConfDir, "Cache", "FavIcons");
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                var file = Files.Combine(folder, uri.Host + ".ico");
                File.WriteAllBytes(file, bytes);
                return Files.ToIcon(file);
            }
            catch (Exception e)
            {
                Tools.SDebug("Web.Favicon: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Forgets the TLS sessions .NET keeps for resuming, so the next secure connection does a
        /// full handshake (with the certificate now chosen). Where the runtime keeps no such cache
        /// this does nothing.
        /// </summary>
        internal static void ClearSslCache()
        {
            try
            {
                var cacheType = typeof(HttpWebRequest).Assembly.GetType("System.Net.SslSessionsCache");
                var field = cacheType?.GetField("s_CachedCreds", BindingFlags.NonPublic | BindingFlags.Static);
                var cache = field?.GetValue(null) as IDictionary;
                if (cache == null) return;
                lock (cache)
                {
                    cache.Clear();
                }
            }
            catch (Exception e)
            {
                Tools.SDebug("Web.ClearSslCache: " + e.Message);
            }
        }

        private static WebClient CreateClient()
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.UserAgent] = Constants.Agent;
            return client;
        }

        private static string GetCharset(string text)
        {
            var pos = text.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (pos < 0) return null;
            var value = text.Substring(pos + 8).TrimStart('"', '\'', ' ');
            var end = value.IndexOfAny(new[] { '"', '\'', ';', ' ', '>', '/' });
            if (end > -1) value = value.Substring(0, end);
            return value.Length > 0 ? value : null;
        }
    }
}
