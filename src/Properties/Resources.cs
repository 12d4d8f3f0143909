using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ZensaLix.Properties
{
    /// <summary>
    /// The program's built-in resources: the default texts the settings start from, the
    /// shortcut labels of the menus, and the images and icons of the bars, menus and windows.
    /// The images and icons are blank placeholders of the size the callers draw.
    /// </summary>
    internal static class Resources
    {
        // Shortcut labels shown beside menu items.
        internal static string Alt_Z => "Alt+Z";
        internal static string Ctrl_A => "Ctrl+A";
        internal static string Ctrl_C => "Ctrl+C";
        internal static string Ctrl_F => "Ctrl+F";
        internal static string Ctrl_F6 => "Ctrl+F6";
        internal static string Ctrl_G => "Ctrl+G";
        internal static string Ctrl_H => "Ctrl+H";
        internal static string Ctrl_N => "Ctrl+N";
        internal static string Ctrl_S => "Ctrl+S";
        internal static string Ctrl_V => "Ctrl+V";
        internal static string Ctrl_W => "Ctrl+W";
        internal static string Ctrl_X => "Ctrl+X";
        internal static string Ctrl_Y => "Ctrl+Y";
        internal static string Ctrl_Z => "Ctrl+Z";
        internal static string Ctrl_Alt_S => "Ctrl+Alt+S";
        internal static string Ctrl_Alt_Shift_W => "Ctrl+Alt+Shift+W";
        internal static string Ctrl_Shift_F6 => "Ctrl+Shift+F6";
        internal static string Ctrl_Shift_R => "Ctrl+Shift+R";
        internal static string Ctrl_Shift_S => "Ctrl+Shift+S";
        internal static string Ctrl_Shift_W => "Ctrl+Shift+W";
        internal static string CtrlL => "Ctrl+L";
        internal static string CtrlShiftF => "Ctrl+Shift+F";
        internal static string CtrlShiftG => "Ctrl+Shift+G";
        internal static string CtrlShiftT => "Ctrl+Shift+T";
        internal static string Del => "Del";
        internal static string Enter => "Enter";
        internal static string F3 => "F3";
        internal static string F5 => "F5";
        internal static string Shift_F3 => "Shift+F3";

        // Short texts of labels, menus and status fields.
        internal static string _00_00_00 => "00:00:00";
        /// <summary>
        /// Names that would start with a digit or a symbol take a leading underscore, since a C#
        /// identifier cannot begin with either.
        /// </summary>
        internal static string _0ms => "0ms";
        internal static string _log => "*.log";
        internal static string ArrowForward => "->";
        internal static string Bing_ => "Bing";
        internal static string Cpu0 => "CPU: 0%";
        internal static string DuckDuckGo_ => "DuckDuckGo";
        internal static string EditFormDefaultNum => "1:1/1 (0k)";
        internal static string Google_ => "Google";
        internal static string Mem0 => "Mem: 0 MB";
        internal static string Nick_ => "/nick ";
        internal static string Sep => "-";
        internal static string Star => "*";
        /// <summary>
        /// This is a file dialog filter: pairs of a description and a pattern, with every part
        /// joined by '|'.
        /// </summary>
        internal static string ThemeFiles => "Theme files (*.ini)|*.ini|All files (*.*)|*.*";
        internal static string Underscore => "_";
        internal static string UnicodeUTF8 => "Unicode (UTF-8)";
        internal static string UNIX => "UNIX";
        internal static string Wikipedia_ => "Wikipedia";
        internal static string Winamp => "Winamp";
        internal static string Yahoo_ => "Yahoo";

        // Defaults of the settings.
        internal static string DccAccept => "*.bmp,*.gif,*.jpg,*.jpeg,*.png,*.txt,*.log,*.mp3,*.ogg,*.wav,*.zip,*.7z,*.pdf";
        /// <summary>
        /// Like DccAccept, this is a comma-separated list of wildcard patterns with no spaces.
        /// </summary>
        internal static string DccIgnore => "*.exe,*.com,*.bat,*.cmd,*.dll,*.scr,*.pif,*.vbs,*.js,*.lnk,*.ini,*.mrc";
        internal static string DefaultAwayNick => "$me|away";
        internal static string DefaultBanMask => "*!*@$host";
        internal static string DefaultChannelTitles => "$chan [$usercount] [$chanmodes] $topic";
        internal static string DefaultDownloads => "Downloads";
        internal static string DefaultFileName => "$channel.$network";
        internal static string DefaultFileNameRotated => "$channel.$network.$date";
        /// <summary>
        /// Port numbers are kept as text, like every other default in this group.
        /// </summary>
        internal static string DefaultIndentPort => "113";
        internal static string DefaultLogFolder => "Logs";
        internal static string DefaultMsgTimeStamp => "[%HH:%ii]";
        internal static string DefaultNickChars => "~&@%+";
        internal static string DefaultPartMessage => "Leaving";
        internal static string DefaultPort => "6667";
        internal static string DefaultPrivTitles => "$chan";
        internal static string DefaultQuitMessage => "Leaving";
        internal static string DefaultServer => "localhost";
        internal static string DefaultServerTitles => "$network ($server)";
        internal static string DefaultTimeStamp => "[%HH:%ii]";

        /// <summary>
        /// The built-in network list: a line a server, "name¦host" with optional "¦ports".
        /// </summary>
        internal static string DefaultNetworks => Lines(
            "Libera.Chat¦irc.libera.chat",
            "OFTC¦irc.oftc.net",
            "EFnet¦irc.efnet.org",
            "IRCnet¦open.ircnet.net",
            "QuakeNet¦irc.quakenet.org",
            "Undernet¦irc.undernet.org",
            "DALnet¦irc.dal.net",
            "Rizon¦irc.rizon.net");

        /// <summary>
        /// The default aliases (commands.ini): a line an alias, "/name command".
        /// </summary>
        internal static string DefaultCommands => Lines(
            "/j /join $1-",
            "/p /part #",
            "/q /query $1-",
            "/w /whois $1",
            "/k /kick # $1 $2-",
            "/op /mode # +o $1",
            "/deop /mode # -o $1",
            "/voice /mode # +v $1",
            "/devoice /mode # -v $1");

        /// <summary>
        /// The default nicklist buttons: a line a button, "name:command".
        /// </summary>
        internal static string DefaultNicklistButtons => Lines(
            "Query:/query $1",
            "Whois:/whois $1",
            "Op:/op $1",
            "Deop:/deop $1",
            "Voice:/voice $1",
            "Kick:/kick # $1");

        /// <summary>
        /// The default menus (menus.ini): a section a menu, "nN=text:command" items. The text is
        /// split on CRLF.
        /// </summary>
        internal static string DefaultMenu => string.Join("\r\n",
            "[Status]",
            "n0=Join channel:/join $?=\"Channel\"",
            "n1=Channel list:/list",
            "n2=-",
            "n3=Disconnect:/disconnect",
            "[Channel]",
            "n0=Channel modes:/mode #",
            "n1=Cycle:/hop",
            "n2=Part:/part #",
            "[Query]",
            "n0=Whois:/whois $1",
            "n1=Close:/close -m $1",
            "[Nicklist]",
            "n0=Query:/query $1",
            "n1=Whois:/whois $1",
            "n2=-",
            "n3=Op:/op $1",
            "n4=Deop:/deop $1",
            "n5=Voice:/voice $1",
            "n6=Kick:/kick # $1");

        // Images of the bars, menus and dock panels.
        internal static Bitmap arrow => Blank(16);
        /// <summary>
        /// Every read of these properties builds a new bitmap. A caller that reads one inside a
        /// loop allocates on each pass, and each copy is the caller's to dispose.
        /// </summary>
        internal static Bitmap arrow_white => Blank(16);
        internal static Bitmap bing => Blank(16);
        internal static Bitmap channellist => Blank(16);
        internal static Bitmap connect => Blank(16);
        internal static Bitmap dcc => Blank(16);
        internal static Bitmap disconnect => Blank(16);
        internal static Bitmap dockarrow => Blank(16);
        internal static Bitmap dockclose => Blank(16);
        internal static Bitmap docklocked => Blank(16);
        internal static Bitmap dockpin => Blank(16);
        internal static Bitmap dockunlocked => Blank(16);
        internal static Bitmap dockunpin => Blank(16);
        internal static Bitmap duckduckgo => Blank(16);
        internal static Bitmap google => Blank(16);
        /// <summary>
        /// ok is the only 32-pixel image; all the others are 16 by 16.
        /// </summary>
        internal static Bitmap ok => Blank(32);
        internal static Bitmap options => Blank(16);
        internal static Bitmap right => Blank(16);
        internal static Bitmap right_white => Blank(16);
        internal static Bitmap scripteditor => Blank(16);
        internal static Bitmap scroll => Blank(16);
        internal static Bitmap scroll_white => Blank(16);
        internal static Bitmap search2 => Blank(16);
        internal static Bitmap serverlist => Blank(16);
        internal static Bitmap Stop => Blank(16);
        internal static Bitmap wikipedia => Blank(16);
        internal static Bitmap winamp_icon => Blank(16);
        internal static Bitmap winamp_next => Blank(16);
        internal static Bitmap winamp_np => Blank(16);
        internal static Bitmap winamp_pause => Blank(16);
        internal static Bitmap winamp_play => Blank(16);
        internal static Bitmap winamp_prev => Blank(16);
        internal static Bitmap winamp_stop => Blank(16);
        internal static Bitmap windows_cascade => Blank(16);
        internal static Bitmap windows_tile_hori => Blank(16);
        internal static Bitmap windows_tile_vert => Blank(16);
        internal static Bitmap yahoo => Blank(16);

        // Icons of the windows, the tree and the tray.
        internal static Icon chan => BlankIcon(16);
        /// <summary>
        /// Like the bitmaps, every read builds a new icon from a fresh stream.
        /// </summary>
        internal static Icon folder => BlankIcon(16);
        internal static Icon query => BlankIcon(16);
        internal static Icon server => BlankIcon(16);
        /// <summary>
        /// The two program icons are 32 by 32; all the others are 16 by 16.
        /// </summary>
        internal static Icon ZensaLix4 => BlankIcon(32);
        internal static Icon ZensaLix4_black => BlankIcon(32);

        /// <summary>
        /// Lines joins with Environment.NewLine, so these defaults use the platform's line break.
        /// DefaultMenu joins with "\r\n" instead, because its text is split on CRLF.
        /// </summary>
        private static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// A new transparent bitmap of the given size; each read gives its own copy, as a
        /// resource read does.
        /// </summary>
        private static Bitmap Blank(int size)
        {
            // A 32-bit ARGB bitmap starts with every pixel zero, alpha included, so the image is
            // fully transparent.
            return new Bitmap(size, size, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// A new transparent icon of the given size, read from an icon file made in memory (one
        /// 32-bit image with its AND mask).
        /// </summary>
        private static Icon BlankIcon(int size)
        {
            // Each AND-mask row uses one bit per pixel, padded to a whole 32-bit word. For 16 or
            // 32 pixels that comes to 4 bytes per row.
            var maskRow = ((size + 31) / 32) * 4;
            // The image data is a 40-byte BITMAPINFOHEADER, then the 32-bit pixels, then the mask.
            // For size 16 that is 40 + 1024 + 64 = 1128 bytes; for size 32 it is 40 + 4096 + 128 =
            // 4264.
            var imageBytes = 40 + size * size * 4 + maskRow * size;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // This is the ICONDIR: a reserved 0, type 1 for an icon, and a count of one image.
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)1);
            // The ICONDIRENTRY stores width and height in one byte each, then no palette, a
            // reserved byte, one plane and 32 bits per pixel.
            writer.Write((byte)size);
            writer.Write((byte)size);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)1);
            writer.Write((short)32);
            // Next come the size of the image data and its offset: 6 bytes of ICONDIR plus 16
            // bytes for this single entry make 22.
            writer.Write(imageBytes);
            writer.Write(22);
            // The BITMAPINFOHEADER starts with its own size of 40 and the width. The height is
            // twice the size, because an icon's height counts the colour image and the AND mask
            // together.
            writer.Write(40);
            writer.Write(size);
            writer.Write(size * 2);
            // This writes one plane, 32 bits, no compression (0), and the size of the pixels plus
            // the mask. The resolution and palette fields stay 0.
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(0);
            writer.Write(size * size * 4 + maskRow * size);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            // All pixels are zero, so both colour and alpha are transparent.
            writer.Write(new byte[size * size * 4]);
            // Mask bits of 1 let the screen show through, so the icon stays transparent wherever
            // alpha is not used.
            for (var i = 0; i < maskRow * size; i++)
            {
                writer.Write((byte)0xFF);
            }
            // Flush pushes the bytes into the stream. The writer is not disposed, because
            // disposing it would also close the stream that the Icon reads.
            writer.Flush();
            // The stream is rewound so that the Icon constructor reads the file from its first
            // byte.
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
