/*
 * Holds the details of one file transfer as a mutable value: size, host address and port, file
 * name and path, server, nick, a direction flag and a running byte count. Each property reads or
 * writes its private field directly, with no checks or conversion.
 */
namespace ZensaLix {
    /// <summary>
    /// As a struct it is copied on assignment and when read from a collection, so changing
    /// BytesTransfered on such a copy leaves the stored original unchanged; a default instance has
    /// null strings, zero numbers and false.
    /// </summary>
    public struct DccFiles {
        public long FileSize {
            get {
                return fileSize;
            }
            set {
                fileSize = value;
            }
        }
        public string HostIp {
            get {
                return hostIp;
            }
            set {
                hostIp = value;
            }
        }
        public int HostPort {
            get {
                return hostPort;
            }
            set {
                hostPort = value;
            }
        }
        public string FileName {
            get {
                return fileName;
            }
            set {
                fileName = value;
            }
        }
        public string FilePath {
            get {
                return filePath;
            }
            set {
                filePath = value;
            }
        }
        public string Server {
            get {
                return server;
            }
            set {
                server = value;
            }
        }
        public string Usernick {
            get {
                return usernick;
            }
            set {
                usernick = value;
            }
        }
        public bool IsSend {
            get {
                return isSend;
            }
            set {
                isSend = value;
            }
        }
        /// <summary>
        /// Nothing ties this count to FileSize, so any value, including one above the size or below
        /// zero, is kept as given.
        /// </summary>
        public long BytesTransfered {
            get {
                return bytesTransfered;
            }
            set {
                bytesTransfered = value;
            }
        }
        private long fileSize;
        private string hostIp;
        private int hostPort;
        private string fileName;
        private string filePath;
        private string server;
        private string usernick;
        private bool isSend;
        private long bytesTransfered;
    }
}
