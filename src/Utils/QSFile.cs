using System;
using System.IO;

namespace ZensaLix.Utils
{
    /// <summary>
    /// In-place edits of an open file (/write -l, -i, -d, -a...): growing or shrinking a part of
    /// it and deleting lines, moving the rest of the file as needed.
    /// </summary>
    internal static class QSFile
    {
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// Makes room for length bytes at position; the bytes from there on move up. The gap
        /// keeps its old bytes for the caller to overwrite.
        /// </summary>
        internal static void InsertFilePart(FileStream fs, long position, long length)
        {
            if (length <= 0) return;
            var oldLength = fs.Length;
            fs.SetLength(oldLength + length);
            var buffer = new byte[BufferSize];
            var end = oldLength;
            while (end > position)
            {
                var count = (int)Math.Min(BufferSize, end - position);
                fs.Position = end - count;
                ReadExactly(fs, buffer, count);
                fs.Position = end - count + length;
                fs.Write(buffer, 0, count);
                end -= count;
            }
            fs.Position = position;
        }

        /// <summary>
        /// Removes length bytes at position; the bytes after them move down.
        /// </summary>
        internal static void DeleteFilePart(FileStream fs, long position, long length)
        {
            if (length <= 0) return;
            var buffer = new byte[BufferSize];
            var read = position + length;
            var write = position;
            while (read < fs.Length)
            {
                fs.Position = read;
                var count = fs.Read(buffer, 0, BufferSize);
                if (count <= 0) break;
                fs.Position = write;
                fs.Write(buffer, 0, count);
                read += count;
                write += count;
            }
            fs.SetLength(Math.Max(position, fs.Length - length));
            fs.Position = position;
        }

        /// <summary>
        /// Deletes the line starting at lineStart, with its line break.
        /// </summary>
        internal static void DeleteLine(FileStream fs, long lineStart)
        {
            fs.Position = lineStart;
            var end = lineStart;
            int b;
            while ((b = fs.ReadByte()) != -1)
            {
                end++;
                if (b == '\n') break;
            }
            DeleteFilePart(fs, lineStart, end - lineStart);
        }

        /// <summary>
        /// Deletes the last line of the file and the line break before it.
        /// </summary>
        internal static void DeleteEndLine(FileStream fs)
        {
            var end = fs.Length;
            // A line break at the very end belongs to the last line.
            if (end > 0 && ByteAt(fs, end - 1) == '\n') end--;
            if (end > 0 && ByteAt(fs, end - 1) == '\r') end--;
            var start = end;
            while (start > 0 && ByteAt(fs, start - 1) != '\n') start--;
            // Also take the line break that ends the line before.
            if (start > 0) start--;
            if (start > 0 && ByteAt(fs, start - 1) == '\r') start--;
            fs.SetLength(start);
            fs.Position = start;
        }

        /// <summary>
        /// Adds a line break at the end of the file unless it is empty or already ends with one,
        /// and leaves the position at the end.
        /// </summary>
        internal static void EnsureNewLine(FileStream fs)
        {
            if (fs.Length > 0 && ByteAt(fs, fs.Length - 1) != '\n')
            {
                fs.Position = fs.Length;
                fs.WriteByte((byte)'\r');
                fs.WriteByte((byte)'\n');
            }
            fs.Position = fs.Length;
        }

        private static int ByteAt(FileStream fs, long position)
        {
            fs.Position = position;
            return fs.ReadByte();
        }

        private static void ReadExactly(Stream stream, byte[] buffer, int count)
        {
            var offset = 0;
            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read <= 0) throw new EndOfStreamException();
                offset += read;
            }
        }
    }
}
