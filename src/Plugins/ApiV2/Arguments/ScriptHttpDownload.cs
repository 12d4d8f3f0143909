/*
 * Holds the arguments for the start and end of a script HTTP download, each with a name, url and
 * filename. The end object adds an error string.
 */
namespace ZensaLix.Plugins.ApiV2.Arguments.ScriptHttpDownload
{
    /// <summary>
    /// Arguments of the ScriptHttpDownloadEnd event.
    /// </summary>
    public class ScriptHttpDownloadEndArgs
    {
        /// <summary>
        /// Error is a string rather than a flag. The constructor stores whatever is passed, null or
        /// empty included, and makes no check on the other three strings either.
        /// </summary>
        public ScriptHttpDownloadEndArgs(string name, string url, string filename, string error)
        {
            this.Name = name;
            this.Url = url;
            this.Filename = filename;
            this.Error = error;
        }

        public string Name { get; }

        public string Url { get; }

        public string Filename { get; }

        public string Error { get; }
    }

    /// <summary>
    /// Arguments of the ScriptHttpDownloadStarted event.
    /// </summary>
    public class ScriptHttpDownloadStartedArgs
    {
        public ScriptHttpDownloadStartedArgs(string name, string url, string filename)
        {
            this.Name = name;
            this.Url = url;
            this.Filename = filename;
        }

        public string Name { get; }

        public string Url { get; }

        public string Filename { get; }
    }
}
