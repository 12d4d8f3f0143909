/*
 * Tests the program's shared parsing and matching rules through its own entry points. These cover
 * ignore masks, channel patterns and match text, the $wildtok identifiers, quoted paths in rename,
 * comma-and-quote splitting of favorites, Unix time identifiers under a fixed time zone, number
 * arguments of $numtok and $chr, and trimming of the inline image cache. Tests that change static
 * state, namely the ignore list, favorites, the TZ variable and the cache folder and cap, save it
 * first and restore it in finally. Identifier calls go through a helper that splits a |-separated
 * string into the argument list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.Tests
{
    /// <summary>
    /// The shared rules the jobs rest on (wildcards, quoted arguments, Unix time, numbers with
    /// defaults), each through the program's own callers.
    /// </summary>
    [Collection("Program")]
    public class UtilsTests
    {
        /// <summary>
        /// Matching ignores case, so "B?B" matches "bob", while "?" needs exactly one character, so
        /// "bb" fails. "*.example.com" needs a dot before "example". "#zen*" accepts the default
        /// "#zensalix" but not "#other". Each "*" in match text spans any run of characters, so
        /// "*bad*word*" matches "*so* bad a word".
        /// </summary>
        [Theory]
        [InlineData("*!*@*.example.com", "", "", ":bob!u@irc.example.com", "hi", true)]
        [InlineData("*!*@*.example.com", "", "", "bob!u@example.com", "hi", false)]
        [InlineData("B?B!*@*", "", "", "bob!u@h", "hi", true)]
        [InlineData("b?b!*@*", "", "", "bb!u@h", "hi", false)]
        [InlineData("*!*@*", "#zen*", "", "x!y@z", "hi", true)]
        [InlineData("*!*@*", "#zen*", "", "x!y@z", "hi", false, "#other")]
        [InlineData("*!*@*", "", "*bad*word*", "x!y@z", "*so* bad a word", true)]
        [InlineData("*!*@*", "", "*bad*", "x!y@z", "good", false)]
        public void IgnoreListMatchesMasksChannelsAndTextByWildcard(string mask, string channels, string matchText, string sender, string message, bool ignored, string channel = "#zensalix")
        {
            // The list is copied because Clear below empties the same object the finally block
            // refills.
            var saved = Options.Options.IgnoreList.ToList();
            try
            {
                Options.Options.IgnoreList.Clear();
                var item = new IgnoreItem { Mask = mask, MatchText = matchText, IgnoreFlags = IgnoreFlags.Channel };
                // A channel pattern is added only when one is given; the rows with none expect a
                // match in the default channel.
                if (channels.Length > 0) item.Channels.Add(channels);
                Options.Options.IgnoreList.Add(item);

                Assert.Equal(ignored, IrcClient.CheckIgnore2(sender, IgnoreFlags.Channel, null, channel, message));
            }
            finally
            {
                Options.Options.IgnoreList.Clear();
                Options.Options.IgnoreList.AddRange(saved);
            }
        }

        /// <summary>
        /// Arguments are text, pattern, N and separator code, with 32 being a space. $wildtok finds
        /// "c.D" by "*.d" ignoring case, while $wildtokcs does not. With N 0 it counts matches:
        /// "a.b" and "e.f" fit "?.?" but "ab." does not, giving 2. The characters "(" and "+" are
        /// matched literally.
        /// </summary>
        [Theory]
        [InlineData("$wildtok", "a.b c.D e.f|*.d|1|32", "c.D")]
        [InlineData("$wildtokcs", "a.b c.D e.f|*.d|1|32", "")]
        [InlineData("$wildtok", "a.b ab. e.f|?.?|0|32", "2")]
        [InlineData("$wildtok", "two three|t*e|1|32", "three")]
        [InlineData("$wildtok", "a+b a(b|a(b|1|32", "a(b")]
        public void WildTokFindsTokensByWildcard(string identifier, string parameters, string expected)
        {
            Assert.Equal(expected, Identifier(identifier, parameters));
        }

        /// <summary>
        /// The command is split on single spaces, so the double space inside "a  b.txt" tests how
        /// quoted pieces are joined again. Row 1 renames that file to "c d.txt", row 2 replaces
        /// old.txt using -o, and row 3's unclosed quote sets the error and leaves the file where it
        /// was.
        /// </summary>
        [Theory]
        [InlineData("\"{0}/a  b.txt\" \"{0}/c d.txt\"", "c d.txt", false)]
        [InlineData("-o \"{0}/a  b.txt\" {0}/old.txt", "old.txt", false)]
        [InlineData("\"{0}/a  b.txt {0}/new.txt", "a  b.txt", true)]
        public void RenameTakesQuotedPathsWithSpaces(string arguments, string expectedFile, bool error)
        {
            var dir = Path.Combine(Path.GetTempPath(), "zensalix-utils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "a  b.txt"), "moved");
                File.WriteAllText(Path.Combine(dir, "old.txt"), "old");
                var script = new Script(new CoreScript(null));

                FileHandling.Rename(("rename " + string.Format(arguments, dir)).Split(' '), true, string.Empty, script, -1);

                Assert.Equal(error, script.Error);
                Assert.Equal("moved", File.ReadAllText(Path.Combine(dir, expectedFile)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The fields are channel, description, password, networks, autojoin, minimize and folder.
        /// Quotes keep commas inside a field, and the quoted networks "NetA, NetB" become NetA and
        /// NetB. An empty flag reads as False and "1" as True. The unclosed quote in row 3 loads no
        /// favorite, which is why expected is null.
        /// </summary>
        [Theory]
        [InlineData("#chat,\"Talk, more\",pw,\"NetA, NetB\",1,,\"My Folder\"", "#chat|Talk, more|pw|NetA;NetB|True|False|My Folder")]
        [InlineData("#y,,,,,1", "#y||||False|True|")]
        [InlineData("#x,\"unclosed,pw,,1,1", null)]
        public void FavoritesSplitOnCommasOutsideQuotes(string line, string expected)
        {
            var saved = FavoriteList.GlobalFavoriteList;
            try
            {
                Options.Options.FirstRunOptions.Clear();
                // LoadFavorites reads the [Favorites] section from FirstRunOptions, so the test
                // puts one entry there as n0.
                Options.Options.FirstRunOptions.AddRange(new[] { "[Favorites]", "n0=" + line });

                FavoriteList.LoadFavorites();

                var f = FavoriteList.GlobalFavoriteList.FirstOrDefault();
                Assert.Equal(expected, f == null ? null : string.Join("|", f.Channel, f.Description, f.Password, string.Join(";", f.Networks), f.Autojoin, f.Minimize, f.Folder));
            }
            finally
            {
                Options.Options.FirstRunOptions.Clear();
                FavoriteList.GlobalFavoriteList = saved;
            }
        }

        /// <summary>
        /// Run in a zone east of UTC (+05:30, no daylight saving), so local and UTC times differ.
        /// </summary>
        [Theory]
        [InlineData("$date", "0|yyyy-mm-dd HH:nn:ss", "1970-01-01 05:30:00")]
        [InlineData("$date", "-86400|dd/mm/yyyy HH:nn", "31/12/1969 05:30")]
        [InlineData("$date", "1700000000|ddd mmm doo yy", "Wed Nov 15th 23")]
        [InlineData("$time", "1700000000|hh:nn:ss tt", "03:43:20 am")]
        [InlineData("$ctime", "1/1/1970 05:30:00", "0")]
        [InlineData("$ctime", "15/11/2023 03:43:20", "1700000000")]
        [InlineData("$ctime", "Thu Jan 01 05:29:59 1970", "-1")]
        [InlineData("$ctime", "Wed 15/11/2023 03", "1699997400")]
        public void TimeIdentifiersConvertUnixTimeToLocalTimeAndBack(string identifier, string parameters, string expected)
        {
            var tz = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // Asia/Kolkata is +05:30 with no daylight saving. ClearCachedData makes
                // TimeZoneInfo.Local pick up the new TZ, and the offset assertion confirms this
                // before the identifier check. For example, 1700000000 is 2023-11-14 22:13:20 UTC,
                // which is 03:43:20 on 15 November locally. "Wed 15/11/2023 03" is 03:00:00, 2600
                // seconds earlier, giving 1699997400.
                Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
                TimeZoneInfo.ClearCachedData();
                Assert.Equal(TimeSpan.FromMinutes(330), TimeZoneInfo.Local.BaseUtcOffset);

                Assert.Equal(expected, Identifier(identifier, parameters));
            }
            finally
            {
                // Passing a null value removes TZ again when it was not set before the test.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// The second argument is a character code: 46 is ".", giving 3 tokens, and "+46" is
        /// accepted too. Text and a value too large for the number give an empty result, while an
        /// empty code falls back to 1. $chr takes the leading digits of "65abc", giving "A", and
        /// rejects a negative code.
        /// </summary>
        [Theory]
        [InlineData("$numtok", "a.b.c|46", "3")]
        [InlineData("$numtok", "a.b.c|+46", "3")]
        [InlineData("$numtok", "a.b.c|x", "")]
        [InlineData("$numtok", "a.b.c|99999999999", "")]
        [InlineData("$numtok", "a.b.c|", "1")]
        [InlineData("$chr", "65abc", "A")]
        [InlineData("$chr", "-65", "")]
        public void NumberArgumentsFallBackToTheirDefaults(string identifier, string parameters, string expected)
        {
            Assert.Equal(expected, Identifier(identifier, parameters));
        }

        private static string Identifier(string name, string parameters)
        {
            return IdentifierFunctions.Parse(name, string.Empty, new List<string>(parameters.Split('|')), null, -1, false, false);
        }

        /// <summary>
        /// An image cache over its cap is trimmed from the oldest files, and the newest stays.
        /// </summary>
        [Fact]
        public void ImageCacheTrimDeletesTheOldestFiles()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zensalix-cache-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var folder = Utils.InlineImages.RealCacheFolder;
            var maxCache = Utils.InlineImages.MaxCache;
            try
            {
                for (var i = 0; i < 3; i++)
                {
                    var file = Path.Combine(dir, "image" + i);
                    // Three files of 600 KiB each, dated 3, 2 and 1 days ago, so image0 is the
                    // oldest and image2 the newest.
                    File.WriteAllBytes(file, new byte[600 * 1024]);
                    File.SetCreationTime(file, DateTime.Now.AddDays(i - 3));
                    File.SetLastWriteTime(file, DateTime.Now.AddDays(i - 3));
                }
                Utils.InlineImages.RealCacheFolder = dir;
                // The test expects a cap of 1 to leave room for only the newest file, so trimming
                // has to remove the two older ones.
                Utils.InlineImages.MaxCache = 1;
                Utils.InlineImages.IncludeList.Add("#cache");

                Utils.InlineImages.Cleanup(null);

                Assert.Equal(new[] { "image2" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            }
            finally
            {
                Utils.InlineImages.IncludeList.Remove("#cache");
                Utils.InlineImages.RealCacheFolder = folder;
                Utils.InlineImages.MaxCache = maxCache;
                Directory.Delete(dir, true);
            }
        }
    }
}
