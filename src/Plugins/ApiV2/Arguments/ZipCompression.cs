/*
 * Holds the arguments for the start and end of zip compression and decompression. Each end class
 * repeats its start class's fields and adds an error string. Compression names a source and an int
 * compression value, while decompression names a target and has no compression value. None carries
 * EatData, and every property is get-only.
 */
namespace ZensaLix.Plugins.ApiV2.Arguments.ZipCompression
{
    /// <summary>
    /// Arguments of the ZipCompressionEnd event.
    /// </summary>
    public class ZipCompressionEndArgs
    {
        /// <summary>
        /// compression is stored as any int. This class sets no range and does not compare it with
        /// the value the matching start event carried.
        /// </summary>
        public ZipCompressionEndArgs(string name, string zipfile, string source, int compression, string error)
        {
            this.Name = name;
            this.Zipfile = zipfile;
            this.Source = source;
            this.Compression = compression;
            this.Error = error;
        }

        public string Name { get; }

        public string Zipfile { get; }

        public string Source { get; }

        public int Compression { get; }

        public string Error { get; }
    }

    /// <summary>
    /// Arguments of the ZipCompressionStarted event.
    /// </summary>
    public class ZipCompressionStartedArgs
    {
        public ZipCompressionStartedArgs(string name, string zipfile, string source, int compression)
        {
            this.Name = name;
            this.Zipfile = zipfile;
            this.Source = source;
            this.Compression = compression;
        }

        public string Name { get; }

        public string Zipfile { get; }

        public string Source { get; }

        public int Compression { get; }
    }

    /// <summary>
    /// Arguments of the ZipDecompressionEnd event.
    /// </summary>
    public class ZipDecompressionEndArgs
    {
        /// <summary>
        /// Takes target where the compression classes take source. Both are plain strings, so
        /// passing one for the other compiles without error.
        /// </summary>
        public ZipDecompressionEndArgs(string name, string zipfile, string target, string error)
        {
            this.Name = name;
            this.Zipfile = zipfile;
            this.Target = target;
            this.Error = error;
        }

        public string Name { get; }

        public string Zipfile { get; }

        public string Target { get; }

        public string Error { get; }
    }

    /// <summary>
    /// Arguments of the ZipDecompressionStarted event.
    /// </summary>
    public class ZipDecompressionStartedArgs
    {
        public ZipDecompressionStartedArgs(string name, string zipfile, string target)
        {
            this.Name = name;
            this.Zipfile = zipfile;
            this.Target = target;
        }

        public string Name { get; }

        public string Zipfile { get; }

        public string Target { get; }
    }
}
