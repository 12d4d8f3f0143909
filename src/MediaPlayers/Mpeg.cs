using System;
using System.Collections.Generic;
using System.IO;
using TagLib;
using TagLib.Mpeg;

namespace ZensaLix.MediaPlayers
{
    /// <summary>
    /// Reads the MPEG audio header and the ID3 tags of an mp3 file, through TagLib#. Values not
    /// found stay empty, zero or false.
    /// </summary>
    internal sealed class Mpeg
    {
        internal string Album = string.Empty;
        internal string Title = string.Empty;
        internal string Artist = string.Empty;
        internal string Year = string.Empty;
        internal string Comment = string.Empty;
        internal string Genre = string.Empty;
        internal string Track = string.Empty;

        /// <summary>
        /// The play length in milliseconds.
        /// </summary>
        internal string Duration = string.Empty;

        /// <summary>
        /// The MPEG version: "1", "2" or "2.5".
        /// </summary>
        internal string Version = string.Empty;

        /// <summary>
        /// The MPEG layer: "1", "2" or "3".
        /// </summary>
        internal string Layer = string.Empty;

        internal string Mode = string.Empty;

        /// <summary>
        /// In kbps; the average for a variable bitrate.
        /// </summary>
        internal int Bitrate;

        /// <summary>
        /// The sample rate in Hz.
        /// </summary>
        internal int Frequency;

        internal long FileSize;
        internal bool VariableBitrate;
        internal bool Copyright;
        internal bool Private;
        internal bool Protected;

        /// <summary>
        /// "2.3" style for an ID3v2 tag, "1.0" or "1.1" for an ID3v1 tag only.
        /// </summary>
        internal string Id3Version = string.Empty;

        /// <summary>
        /// The number of ID3v2 frames.
        /// </summary>
        internal string TagCount = "0";

        /// <summary>
        /// The ID3v2 frame names, separated by spaces.
        /// </summary>
        internal string Tags = string.Empty;

        /// <summary>
        /// Reads the header values, and the tags as well when readTags is set. Throws when the
        /// file cannot be read as mp3.
        /// </summary>
        internal void ReadMp3(string file, bool readTags = false)
        {
            FileSize = new FileInfo(file).Length;
            using (var mp3 = TagLib.File.Create(file, ReadStyle.Average))
            {
                foreach (var codec in mp3.Properties.Codecs)
                {
                    var header = codec as AudioHeader?;
                    if (header == null) continue;
                    Version = header.Value.Version == TagLib.Mpeg.Version.Version1 ? "1" : header.Value.Version == TagLib.Mpeg.Version.Version2 ? "2" : "2.5";
                    Layer = header.Value.AudioLayer.ToString();
                    Mode = header.Value.ChannelMode == ChannelMode.JointStereo ? "Joint stereo"
                        : header.Value.ChannelMode == ChannelMode.DualChannel ? "Dual channel"
                        : header.Value.ChannelMode == ChannelMode.SingleChannel ? "Mono" : "Stereo";
                    Copyright = header.Value.IsCopyrighted;
                    Protected = header.Value.IsProtected;
                    VariableBitrate = header.Value.XingHeader.Present || header.Value.VBRIHeader.Present;
                    Private = ReadPrivateBit(file, mp3.InvariantStartPosition);
                    break;
                }

                Bitrate = mp3.Properties.AudioBitrate;
                Frequency = mp3.Properties.AudioSampleRate;
                Duration = ((long)mp3.Properties.Duration.TotalMilliseconds).ToString();

                if (!readTags) return;

                var tag = mp3.Tag;
                Album = tag.Album ?? string.Empty;
                Title = tag.Title ?? string.Empty;
                Artist = tag.FirstPerformer ?? string.Empty;
                Year = tag.Year > 0 ? tag.Year.ToString() : string.Empty;
                Comment = tag.Comment ?? string.Empty;
                Genre = tag.FirstGenre ?? string.Empty;
                Track = tag.Track > 0 ? tag.Track.ToString() : string.Empty;

                var id3V2 = mp3.GetTag(TagTypes.Id3v2) as TagLib.Id3v2.Tag;
                if (id3V2 != null)
                {
                    Id3Version = "2." + id3V2.Version;
                    var names = new List<string>();
                    foreach (var frame in id3V2.GetFrames())
                        names.Add(frame.FrameId.ToString());
                    TagCount = names.Count.ToString();
                    Tags = string.Join(" ", names.ToArray());
                }
                else if (mp3.GetTag(TagTypes.Id3v1) != null)
                {
                    Id3Version = tag.Track > 0 ? "1.1" : "1.0";
                }
            }
        }

        /// <summary>
        /// TagLib# does not give the private bit, so it is read from the first frame header after
        /// the leading tags: the lowest bit of the header's third byte.
        /// </summary>
        private static bool ReadPrivateBit(string file, long start)
        {
            using (var stream = System.IO.File.OpenRead(file))
            {
                stream.Position = start;
                int previous = stream.ReadByte(), current;
                while ((current = stream.ReadByte()) > -1)
                {
                    if (previous == 0xFF && (current & 0xE0) == 0xE0)
                        return (stream.ReadByte() & 0x01) == 0x01;
                    previous = current;
                }
            }
            return false;
        }
    }
}
