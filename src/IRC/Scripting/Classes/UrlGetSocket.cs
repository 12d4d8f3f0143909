/*
 * Runs scripted HTTP downloads on background threads and lets scripts query or cancel them. UrlGet
 * parses the option letters and arguments, registers a UrlRequest in the shared UrlRequests table
 * and returns its id at once. GetUrl then fetches the URL on a worker thread, writing the body to
 * a file or a binary variable while updating the request's state and counters. When the transfer
 * ends without cancellation, the named alias runs on the main form's thread with the request id,
 * and only afterwards is the entry removed, so scripts can read its properties during the transfer
 * and inside the alias.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes;

static class UrlGetSocket
{
    /// <summary>
    /// Transfers keyed by id. UrlGet adds entries, and they stay until they are cancelled or until
    /// the completion alias has run. Property queries read this table.
    /// </summary>
    internal static Dictionary<long, UrlRequest> UrlRequests = new Dictionary<long, UrlRequest>();
    /// <summary>
    /// Last id handed out; UrlGet pre-increments it, so the first request gets 1025 and ids never
    /// fall in the 1 to 1024 range that lookups treat as positions.
    /// </summary>
    private static long Id = 1024;

    internal static string UrlGet(List<string> parameters, Script script, int line, string property)
    {
        // A single argument is a query: "0" returns the number of tracked requests, 1 to 1024
        // picks the Nth entry in the table's enumeration order, and larger values are looked up as
        // an id, so "2" gives the second entry and "1025" the request with that id.
        if (parameters.Count == 1) // # Get count or url
        {
            if (string.IsNullOrEmpty(parameters[0]))
                return string.Empty;

            var id = Num.ToLong(parameters[0]);

            if (id == 0)
                return UrlRequests.Count.ToString();

            UrlRequest u = null;
            if (id <= 1024)
            {
                var n = 0;
                foreach (var t in UrlRequests.Values)
                {
                    ++n;
                    if (n != id)
                        continue;
                    u = t;
                    break;
                }
            }
            else
            {
                if (UrlRequests.ContainsKey(id))
                    u = UrlRequests[id];
            }

            if (u == null)
                return string.Empty;

            // Unknown properties return an empty string; .time is the milliseconds from StartTime
            // to EndTime, both written by the worker thread.
            switch (property)
            {
                case ".url": return u.Url;
                case ".redirect": return u.Redirect;
                // Method false means GET and Type false means a file target, matching how UrlGet
                // fills them.
                case ".method": return !u.Method ? "get" : "post";
                case ".type": return !u.Type ? "file" : "binvar";
                case ".target": return u.Target;
                case ".alias": return u.Alias;
                case ".id": return u.Id.ToString();
                case ".state": return u.State;
                case ".size": return u.Size.ToString();
                case ".resume": return u.Resume.ToString();
                case ".rcvd": return u.Rcvd.ToString();
                case ".time": return ((long)(u.EndTime - u.StartTime).TotalMilliseconds).ToString();
                case ".reply": return u.Reply;
            }
            return string.Empty;
        }

        var url = parameters[0];
        var method = parameters[1].IndexOf('f') > -1;
        var binVar = parameters[1].IndexOf('b') > -1;
        var getMethod = parameters[1].IndexOf('g') > -1;
        var postMethod = parameters[1].IndexOf('p') > -1;
        var useResume = parameters[1].IndexOf('r') > -1;
        var cancel = parameters[1].IndexOf('c') > -1;
        var useRedirect = parameters[1].IndexOf('k') < 0;
        var verifySsl = parameters[1].IndexOf('I') < 0; // Default: Verify SSL certificats

        // Cancelling reuses the first argument as an id or position with the same rules as a
        // query. Setting Cancel stops the read loop and suppresses the completion alias, then the
        // thread is aborted and the entry dropped. Returns "1" when a request was found, else "0".
        if (cancel == true)
        {
            var id = Num.ToLong(parameters[0]);
            UrlRequest u = null;
            if (id <= 1024)
            {
                var n = 0;
                foreach (var t in UrlRequests.Values)
                {
                    ++n;
                    if (n != id)
                        continue;
                    u = t;
                    break;
                }
            }
            else
            {
                if (UrlRequests.ContainsKey(id))
                    u = UrlRequests[id];
            }

            if (u == null)
                return "0";

            u.Cancel = true;
            u.Thread?.Abort();

            if (UrlRequests.ContainsKey(u.Id))
                UrlRequests.Remove(u.Id);

            return "1";
        }

        // options, url, filename, alias[, headers[, data[, socketName]]]
        if (parameters.Count < 4 ||
            ((useResume && !method) || (!method && !binVar) || (!getMethod && !postMethod)))
        {
            // Rejected when fewer than four arguments are given, when r is used without f, when
            // neither f nor b is set, or when neither g nor p is set; for example "rbg" fails
            // because resume needs a file target.
            Scripting.ShowScriptError(script, "$urlget: " + Language.InvalidParameters, line);
            return string.Empty;
        }

        String targetFn;
        String headers = string.Empty;
        String postData = string.Empty;
        Script urlSScript;

        targetFn = parameters[2];
        var alias = parameters[3];

        if (parameters.Count > 4)
        {
            headers = parameters[4];
            // A header argument starting with "&" must name an existing binary variable of this
            // script; any other text is taken as literal header lines.
            if (!script.BinaryVariables.ContainsKey(headers))
            {
                if (headers.StartsWith("&", StringComparison.Ordinal))
                {
                    Scripting.ShowScriptError(script, "$urlget: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }
        }

        if (postMethod && parameters.Count > 5)
        {
            // Post data is only read when p is set and follows the same binary-variable rule as
            // headers.
            postData = parameters[5];
            if (!script.BinaryVariables.ContainsKey(postData))
            {
                if (postData.StartsWith("&", StringComparison.Ordinal))
                {
                    Scripting.ShowScriptError(script, "$urlget: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }
        }
        if (script.BinaryVariables.ContainsKey(headers))
        {
            // Binary variable contents are decoded as strict UTF-8 first. Invalid bytes throw, and
            // the system default code page is tried instead; if that also fails, the result is an
            // empty string.
            var bin = Encoding.GetEncoding(Encoding.UTF8.CodePage, EncoderFallback.ExceptionFallback,
                DecoderFallback.ExceptionFallback);
            var str = string.Empty;
            try
            {
                str = bin.GetString(script.BinaryVariables[headers].Bvalue.ToArray(), 0,
                    script.BinaryVariables[headers].Bvalue.Count);
            }
            catch (DecoderFallbackException)
            {
                try
                {
                    str = Encoding.Default.GetString(script.BinaryVariables[headers].Bvalue.ToArray(), 0,
                        script.BinaryVariables[headers].Bvalue.Count);
                }
                catch (DecoderFallbackException) { }
            }
            // Each non-empty CRLF-separated line must contain ": ", so "Accept: text/html" passes
            // and "Accept text/html" reports an error; literal header text is not checked here,
            // and the worker skips such lines.
            var headers2 = str.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var header in headers2)
            {
                if (header.IndexOf(": ", StringComparison.Ordinal) < 0)
                {
                    Scripting.ShowScriptError(script, "$urlget: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }
            headers = str;
        }

        if (script.BinaryVariables.ContainsKey(postData))
        {
            var bin = Encoding.GetEncoding(Encoding.UTF8.CodePage, EncoderFallback.ExceptionFallback,
                DecoderFallback.ExceptionFallback);
            var str = string.Empty;
            try
            {
                str = bin.GetString(script.BinaryVariables[postData].Bvalue.ToArray(), 0,
                    script.BinaryVariables[postData].Bvalue.Count);
            }
            catch (DecoderFallbackException)
            {
                try
                {
                    str = Encoding.Default.GetString(script.BinaryVariables[postData].Bvalue.ToArray(), 0,
                        script.BinaryVariables[postData].Bvalue.Count);
                }
                catch (DecoderFallbackException) { }
            }
            postData = str;
        }


        // A binary-variable target must be a name starting with "&" and not "&" alone.
        if (binVar && (!targetFn.StartsWith("&", StringComparison.Ordinal) || Strings.Compare(targetFn, "&", false)))
        {
            Scripting.ShowScriptError(script, "$urlget: " + Language.InvalidParameters, line);
            return string.Empty;
        }

        // Create a CoreScript from the current script path
        urlSScript = new Script(new CoreScript(script.FullPath))
        {
            Server = script.Server,
            Window = script.Server != null
                ? script.Server.Name
                : script.Window
        };

        // A file target without a directory separator goes into the folder DccFolders picks for
        // that name, and that folder is created if needed with failures ignored. A target with a
        // separator is resolved with Files.FindPath. An empty target stays empty, so the worker
        // derives a name from the response.
        if (!binVar && !string.IsNullOrEmpty(targetFn))
        {
            if (targetFn.IndexOf(Path.DirectorySeparatorChar) < 0)
            {
                targetFn = Files.FindPath(DccFolders.GetFolder(targetFn), targetFn);

                // Create the directory if it doesn't exist
                try
                {
                    var path = Path.GetDirectoryName(targetFn);
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                }
                catch { /* ignored */ }
            }
            else
            {
                targetFn = Files.FindPath(targetFn);
            }
        }

        // Method is true only for POST without GET, so "fp" posts while "fgp" sends GET. The
        // request keeps the new script and the caller's window so the completion alias runs in the
        // caller's server context.
        var request = new UrlRequest
        {
            Url = url,
            Id = ++Id,
            Method = (postMethod && !getMethod),
            Body = postData,
            Header = headers,
            Type = binVar,
            Target = targetFn,
            Script = urlSScript,
            Line = line,
            Alias = alias,
            Window = (script.Server != null ? script.Server.Name : script.Window),
            UseResume = useResume,
            UseRedirect = useRedirect,
            IgnoreSsl = !verifySsl
        };
        // The entry is registered before the thread starts, so the returned id can be queried
        // straight away.
        UrlRequests.Add(request.Id, request);

        GetUrl(request);

        // Returns immediately; the transfer completes later on the worker thread.
        return request.Id.ToString();
    }

    /// <summary>
    /// Starts one background thread for the request. The thread performs the HTTP exchange and
    /// fills the request's fields as it goes. Unless the request is cancelled, it then hands the
    /// result to the alias on the UI thread.
    /// </summary>
    internal static void GetUrl(UrlRequest urlRequest)
    {
        urlRequest.Thread = new Thread(() =>
        {
            urlRequest.StartTime = DateTime.UtcNow;
            Stream reqStream = null;
            WebResponse response = null;
            Stream stream = null;
            MemoryStream mStream = null;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(urlRequest.Url);
                // With k no automatic redirect is made and the redirect response itself is
                // returned; otherwise up to 50 hops are followed.
                request.MaximumAutomaticRedirections = urlRequest.UseRedirect ? 50 : 1;
                request.AllowAutoRedirect = urlRequest.UseRedirect;

                try
                {
                    urlRequest.Uri = new Uri(urlRequest.Url);
                    if (!string.IsNullOrEmpty(urlRequest.Uri.UserInfo))
                    {
                        // Credentials written as user:password in the URL are sent as a
                        // NetworkCredential, and user info without a colon is not used. If the URL
                        // cannot be parsed, Uri stays null and the error is swallowed.
                        var p = urlRequest.Uri.UserInfo.Split(':');
                        if (p.Length > 1)
                        {
                            request.Credentials = new NetworkCredential(p[0], p[1]);
                        }
                    }
                }
                catch { /* ignored */ }

                // Content type, agent and Accept set here are defaults that script headers below
                // can replace. Turning off Expect: 100-continue makes a POST body go out without
                // waiting for an interim reply.
                request.ContentType = string.Empty;
                request.UserAgent = "AdiIRC";
                request.Accept = "*/*";
                request.ServicePoint.Expect100Continue = false;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.CachePolicy =
                    new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                // With I, the callback returns true for every certificate, so validation errors do
                // not fail this request; it is attached to this request only.
                if (urlRequest.IgnoreSsl)
                {
                    // Ignore invalid certificates
                    request.ServerCertificateValidationCallback +=
                        (sender, certificate, chain, sslPolicyErrors) => { return true; };
                }

                // For file targets, resuming requests a byte range from the existing file's
                // length, so a 5000-byte partial file asks for data from offset 5000. Without r,
                // an existing file is deleted first.
                if (!urlRequest.Type && !string.IsNullOrEmpty(urlRequest.Target))
                {
                    if (urlRequest.UseResume)
                    {
                        if (File.Exists(urlRequest.Target))
                        {
                            urlRequest.Resume = new FileInfo(urlRequest.Target).Length;
                            if (urlRequest.Resume > 0)
                            {
                                request.AddRange(urlRequest.Resume);
                            }
                        }
                    }
                    else
                    {
                        if (File.Exists(urlRequest.Target))
                            File.Delete(urlRequest.Target);
                    }
                }

                // Load headers into request
                var headers = urlRequest.Header.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Each line is split at the first ": ". User-Agent, Content-Type, Accept and
                // Referer go through their properties because HttpWebRequest's header collection
                // refuses those restricted names; every other header is added raw. Lines lacking
                // ": ", or starting with it, are skipped.
                for (var i = 0; i < headers.Length; i++)
                {
                    var t = headers[i].IndexOf(": ", StringComparison.Ordinal);
                    if (t > 0.1)
                    {
                        var header = headers[i].Substring(0, t);
                        var value = headers[i].Substring(t + 2, headers[i].Length - t - 2);
                        if (Strings.Compare(header, "User-Agent", true))
                        {
                            request.UserAgent = value;
                        }
                        else if (Strings.Compare(header, "Content-Type", true))
                        {
                            request.ContentType = value;
                        }
                        else if (Strings.Compare(header, "Accept", true))
                        {
                            request.Accept = value;
                        }
                        else if (Strings.Compare(header, "Referer", true))
                        {
                            request.Referer = value;
                        }
                        else
                        {
                            request.Headers.Add(header, value);
                        }
                    }
                }

                // A body is only sent for POST with non-empty data, so POST with empty data keeps
                // the default GET method. The body is encoded as UTF-8 and Content-Length is set
                // to its byte count.
                if (urlRequest.Method && !string.IsNullOrEmpty(urlRequest.Body))
                {
                    var byteArray = Encoding.UTF8.GetBytes(urlRequest.Body);
                    request.Method = "POST";
                    request.ContentLength = byteArray.Length;
                    reqStream = request.GetRequestStream();
                    reqStream.Write(byteArray, 0, byteArray.Length);
                    reqStream.Close();
                }

                // An HTTP error status arrives as a WebException. Its response is kept so the
                // status line and headers still reach Reply, but the body is not downloaded and
                // State stays "fail".
                var erorr = false;
                try
                {
                    response = request.GetResponse();
                    urlRequest.State = "download";
                }
                catch (WebException wx)
                {
                    erorr = true;
                    urlRequest.State = "fail";
                    response = wx.Response;
                }

                var responseUri = response.ResponseUri;

                var path = string.Empty;
                var targetPath = urlRequest.Target;
                // An empty target, or one that is only the config directory, takes its file name
                // from the response: Content-Disposition first, then the last segment of the URL
                // path, then "temp". In the config-directory case the file goes there; otherwise
                // it goes into the DCC folder for the name.
                if (string.IsNullOrEmpty(targetPath.Replace(Program.ConfDir, string.Empty).Trim('\\')))
                {
                    targetPath = string.Empty;
                    path = Program.ConfDir;
                }

                if (string.IsNullOrEmpty(targetPath))
                {
                    var filename = string.Empty;
                    if (!string.IsNullOrEmpty(response.Headers["Content-Disposition"]))
                    {
                        var cd = new System.Net.Mime.ContentDisposition(response.Headers["Content-Disposition"]);
                        if (!string.IsNullOrEmpty(cd.FileName))
                        {
                            try
                            {
                                // Path.GetFileName strips any directory part the server sent, and
                                // "." or ".." are refused, so the name stays inside the chosen
                                // folder.
                                var name = Path.GetFileName(cd.FileName);
                                if (name != "." && name != "..")
                                    filename = name;
                            }
                            catch { /* ignored */ }
                        }
                    }

                    if (string.IsNullOrEmpty(filename))
                    {
                        try
                        {
                            filename = Path.GetFileName(urlRequest.Uri.LocalPath);
                        }
                        catch { /* ignored */ }
                    }

                    if (string.IsNullOrEmpty(filename))
                        filename = "temp";

                    if (!string.IsNullOrEmpty(path))
                    {
                        targetPath = Files.FindPath(path, filename);
                    }
                    else
                    {
                        targetPath = Files.FindPath(DccFolders.GetFolder(filename), filename);
                        var p = Path.GetDirectoryName(targetPath);
                        if (!Directory.Exists(p))
                            Directory.CreateDirectory(p);
                    }

                    // An existing file is not overwritten here: "report.pdf" becomes
                    // "report(1).pdf", or "report(2).pdf" if that name is taken too.
                    if (File.Exists(targetPath))
                    {
                        var dir = Path.GetDirectoryName(targetPath);
                        var file = Path.GetFileNameWithoutExtension(targetPath);
                        var ext = Path.GetExtension(targetPath);

                        var count = 0;
                        while (File.Exists(targetPath))
                        {
                            ++count;
                            targetPath = Path.Combine(dir, file + "(" + count + ")" + ext);
                        }
                    }

                    // The chosen path is stored so .target reports it to the script.
                    urlRequest.Target = targetPath;
                }

                // Reply holds the status line plus the full response header block, e.g. "HTTP/1.1
                // 200 OK" then CRLF and the headers.
                urlRequest.Reply = "HTTP/" + ((HttpWebResponse)response).ProtocolVersion + " " +
                                   ((int)((HttpWebResponse)response).StatusCode) + " " +
                                   ((HttpWebResponse)response).StatusDescription + "\r\n" + response.Headers;
                // Size comes from ContentLength, falling back to the raw Content-Length header; it
                // stays 0 when neither is positive.
                if (response.ContentLength > 0)
                {
                    urlRequest.Size = response.ContentLength;
                }
                else
                {
                    if (!string.IsNullOrEmpty(response.Headers["Content-Length"]))
                    {
                        var l = Num.ToInt(response.Headers["Content-Length"]);
                        if (l > 0)
                            urlRequest.Size = l;
                    }
                }

                mStream = new MemoryStream();

                if (erorr == false)
                {
                    stream = response.GetResponseStream();
                    var buffer = new byte[4096];
                    // For a binary-variable target, any variable with that name in the request's
                    // script is replaced by a fresh one, and chunks are appended as they arrive.
                    // That script's variable table is later handed to the completion alias, so the
                    // alias sees the data.
                    if (urlRequest.Type)
                    {
                        var uv = new UserVariable(urlRequest.Target);
                        if (urlRequest.Script.BinaryVariables.ContainsKey(urlRequest.Target))
                            urlRequest.Script.BinaryVariables.Remove(urlRequest.Target);
                        urlRequest.Script.BinaryVariables.Add(urlRequest.Target, uv);

                        int k;
                        // Reads until the stream ends or Cancel is set; Rcvd grows with every
                        // chunk so .rcvd shows progress.
                        while ((k = stream.Read(buffer, 0, buffer.Length)) > 0 && !urlRequest.Cancel)
                        {
                            urlRequest.Rcvd += k;
                            // Each chunk is copied to its own array because the read buffer is
                            // reused on the next pass.
                            var bufferk = new byte[k];
                            Buffer.BlockCopy(buffer, 0, bufferk, 0, k);
                            uv.Bvalue.AddRange(bufferk);
                        }
                    }
                    else
                    {
                        // OpenOrCreate keeps existing bytes, so a resumed download answered with
                        // partial content writes from the old length onward.
                        using (var fstream = new FileStream(targetPath, FileMode.OpenOrCreate, FileAccess.Write,
                                   FileShare.Read))
                        {
                            // Writing continues after the existing bytes only when a resume was
                            // requested and the server answered 206. Any other status means the
                            // full body follows, so the file is truncated first.
                            if (urlRequest.Resume > 0 &&
                                ((HttpWebResponse)response).StatusCode == HttpStatusCode.PartialContent)
                            {
                                fstream.Position = urlRequest.Resume;
                            }
                            else
                            {
                                fstream.SetLength(0);
                            }
                            int k;
                            while ((k = stream.Read(buffer, 0, buffer.Length)) > 0 && !urlRequest.Cancel)
                            {
                                urlRequest.Rcvd += k;
                                fstream.Write(buffer, 0, k);
                            }
                        }
                    }
                }

                // When redirects are followed, Redirect is set to the final address only if it
                // differs from the original URL. The comparison uses the parsed Uri, or the
                // request's own URI if parsing failed.
                if (urlRequest.UseRedirect)
                {
                    if (urlRequest.Uri != null)
                    {
                        if (Strings.Compare(urlRequest.Uri.ToString(), responseUri.ToString(), true) == false)
                        {
                            urlRequest.Redirect = responseUri.ToString();
                        }
                    }
                    else
                    {
                        if (Strings.Compare(responseUri.ToString(), request.RequestUri.ToString(), true) == false)
                        {
                            urlRequest.Redirect = responseUri.ToString();
                        }
                    }
                }

                // State ends as "ok" only when the exchange had no error; while data is read it is
                // "download".
                if (!erorr)
                    urlRequest.State = "ok";
            }
            catch (Exception ex)
            {
                // Any other exception marks the request failed and writes a debug line with its
                // id, URL and message; the completion alias still runs afterwards.
                urlRequest.State = "fail";
                Tools.SDebug("UrlGet: " + urlRequest.Id + " - " + urlRequest.Url + " (" + ex.Message + ")");
            }
            try
            {
                // Streams are closed whatever the outcome, and errors while closing are ignored.
                reqStream?.Close();
                mStream?.Close();
                stream?.Close();
                response?.Close();
            }
            catch { /* ignored */ }

            // EndTime is set before the alias runs, so .time is complete when the alias reads it.
            urlRequest.EndTime = DateTime.UtcNow;
            // A cancelled request gets no callback; cancelling has already removed its entry.
            if (urlRequest.Cancel == false)
            {
                // The alias runs on the UI thread through Invoke as the command "alias id". It
                // runs in a new script built from the request's script file, given the same
                // server, window, variables and other context as the request's script.
                Options.Options.MainForm.Invoke((MethodInvoker)delegate
                {
                    // Execute onended alias
                    var cs = new CoreScript(urlRequest.Script.FullPath);
                    Parser.Parse(cs, urlRequest.Alias + " " + urlRequest.Id, urlRequest.Line, false);
                    var s = new Script(cs);
                    s.User = urlRequest.Script.User;
                    s.Channel = urlRequest.Script.Channel;
                    s.Server = urlRequest.Script.Server;
                    s.Window = urlRequest.Script.Window;
                    s.Variables = urlRequest.Script.Variables;
                    s.BinaryVariables = urlRequest.Script.BinaryVariables;
                    s.EventCode = urlRequest.Script.EventCode;
                    s.Alias = urlRequest.Script.Alias;
                    s.BlockDebug = urlRequest.Script.BlockDebug;
                    s.UserVariables = urlRequest.Script.UserVariables;
                    s.ParmMessagex = urlRequest.Script.ParmMessagex;
                    Scripting.ExecuteScript(s);
                    // An error in the alias is passed back to the request's script and shown in
                    // its window.
                    if (s.Error)
                    {
                        urlRequest.Script.Error = true;
                        urlRequest.Script.ErrorMsg = s.ErrorMsg;
                        Scripting.ShowScriptError(urlRequest.Script.ErrorMsg, urlRequest.Script.Window);
                    }
                    // The entry is removed only after the alias has run, so the alias can still
                    // query the request by its id.
                    if (UrlRequests.ContainsKey(urlRequest.Id))
                        UrlRequests.Remove(urlRequest.Id);
                });
            }
        });
        // A background thread does not keep the process alive; the name carries the request id for
        // debugging.
        urlRequest.Thread.IsBackground = true;
        urlRequest.Thread.Name = "UrlGet " + urlRequest.Id;
        urlRequest.Thread.Start();
    }
}
