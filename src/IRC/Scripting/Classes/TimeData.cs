/*
 * Implements script time functions: each takes the raw parameter list of a script call and returns
 * a string, converting between Unix timestamps, DateTime values and formatted text. Formatting
 * goes through Date.FixTimeNopercent and number parsing through Num, so most methods only choose a
 * source time, a default format and an optional override from the second parameter. Duration
 * converts between seconds and colon-separated or unit-lettered text, and Uptime reuses it to
 * render elapsed spans. Timer reads properties from the shared ScriptTimers.Timers collection,
 * addressing a timer either by its 1-based position in key enumeration order or by its name. The
 * class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class TimeData
    {
        #region Accessible Methods

        /// <summary>
        /// Returns the local zone's daylight offset in seconds while daylight saving is in effect,
        /// otherwise 0. The test time is UtcNow shifted by the base offset, that is, local standard
        /// time. The delta comes from the first adjustment rule in the array only; a one-hour delta
        /// gives 3600.
        /// </summary>
        internal static long GetDayLight()
        {
            var zoneInfo = TimeZoneInfo.Local;
            var utcOffset = zoneInfo.BaseUtcOffset;

            // Zones like Arizona are in a timezone that doesn't support Day light saving
            if (zoneInfo.SupportsDaylightSavingTime)
            {
                // Test if we are currently in day light saving or not.
                if (zoneInfo.IsDaylightSavingTime(DateTime.Now.ToUniversalTime().Add(utcOffset)))
                {
                    // use the first adjustment rule to get the day light delta
                    TimeZoneInfo.AdjustmentRule[] adjustments = TimeZoneInfo.Local.GetAdjustmentRules();
                    // A zone that reports daylight support but has no rules falls through and
                    // returns 0.
                    if (adjustments.Length > 0)
                    {
                        TimeZoneInfo.AdjustmentRule adjustment = adjustments[0];
                        return (long)adjustment.DaylightDelta.TotalSeconds;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The first parameter is either a Unix timestamp or a format string. A first parameter
        /// that is empty or only spaces returns empty. An empty list throws on the index.
        /// </summary>
        internal static string AscTime(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0].Trim(' ')))
                return string.Empty;

            var datetime = DateTime.Now;
            // Default layout, written in the token set that FixTimeNopercent accepts.
            var format = "ddd mmm dd HH:nn:ss yyyy";
            if (Num.IsNumeric(parameters[0]))
            {
                // A numeric first parameter is read as Unix seconds. The result of UnixTimeToDate
                // is treated as UTC and converted to local time.
                datetime = TimeZoneInfo.ConvertTime(Options.Options.MainForm.Tools.UnixTimeToDate(Num.ToDouble(parameters[0], -1d)), TimeZoneInfo.Utc, TimeZoneInfo.Local);
            }
            else
                format = parameters[0];

            // A second parameter replaces the format even when the first was itself a format; the
            // current local time is then used.
            if (parameters.Count > 1)
                format = parameters[1];

            // Unlike Gmt, the result is trimmed.
            return Date.FixTimeNopercent(format, datetime).Trim();
        }

        /// <summary>
        /// Turns free-form date text into Unix seconds, using three parse attempts of increasing
        /// strictness. Returns empty if all of them fail.
        /// </summary>
        internal static string Ctime(List<string> parameters)
        {
            //ctime (<date time string>)
            DateTime dateOutput;
            // Removes ordinal suffixes after digits, so "Feb 16th 2019" becomes "Feb 16 2019".
            var dateString = Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(parameters[0], @"([0-9]+)nd", "$1"), @"([0-9]+)th", "$1"), @"([0-9]+)rd", "$1"), @"([0-9]+)st", "$1");
            // en-GB reads slashed dates day-first, so "1/2/2005" is 1 February 2005.
            var provider = new CultureInfo("en-GB");

            //1/2/2005
            if (Regex.IsMatch(dateString, @"^\d+\/\d+\/\d+$"))
            {
                // For a date without a time, the current hour, minute and second are appended,
                // each passed through Strings.ColorPad. The result is the present clock time on
                // that date, not midnight.
                dateString = dateString + " " + Strings.ColorPad(DateTime.Now.Hour) + ":" + Strings.ColorPad(DateTime.Now.Minute) + ":" + Strings.ColorPad(DateTime.Now.Second);
            }

            // Feb 16 2019
            if (Regex.IsMatch(dateString, @"^[a-zA-Z]{3} \d{1,2} \d{4}$"))
            {
                // Same treatment for the "Feb 16 2019" form.
                dateString = dateString + " " + Strings.ColorPad(DateTime.Now.Hour) + ":" + Strings.ColorPad(DateTime.Now.Minute) + ":" + Strings.ColorPad(DateTime.Now.Second);
            }

            //try to parse the date.
            if (DateTime.TryParse(dateString, provider, DateTimeStyles.None, out dateOutput))
            {
                // An unspecified-kind result is treated as local by ToUniversalTime. The cast
                // drops fractional seconds.
                return ((long)Date.DateToUnixTime(dateOutput.ToUniversalTime())).ToString();
            }

            //strip of dayname if exist.
            dateString = Strings.TrimStart(dateString, new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" });

            // Second attempt, after a leading day name has been removed.
            if (DateTime.TryParse(dateString, provider, DateTimeStyles.None, out dateOutput))
            {
                return ((long)Date.DateToUnixTime(dateOutput.ToUniversalTime())).ToString();
            }

            // Last resort: exact formats. ParseExact throws when none of them match; the catch
            // swallows it and the method returns empty.
            var formats = new[] { "dd/MM/yyyy HH", "ddd yyyy-M-dd HH:mm", "ddd MMM dd HH:mm:ss yyyy", "MMM dd HH:mm:ss yyyy" };
            try
            {
                return ((long)Date.DateToUnixTime(DateTime.ParseExact(dateString, formats, provider, DateTimeStyles.None).ToUniversalTime())).ToString();
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Mirrors AscTime but on UTC. A timestamp is not converted to local time, and the result
        /// is not trimmed. Only a null or empty first parameter returns empty, so whitespace goes
        /// on as a format.
        /// </summary>
        internal static string Gmt(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]))
                return string.Empty;

            var date = DateTime.UtcNow;
            var format = "ddd mmm dd HH:nn:ss yyyy";
            if (Num.IsNumeric(parameters[0]))
            {
                date = Options.Options.MainForm.Tools.UnixTimeToDate(Num.ToDouble(parameters[0], -1d));
            }
            else
                format = parameters[0];

            if (parameters.Count > 1)
                format = parameters[1];

            return Date.FixTimeNopercent(format, date);
        }

        /// <summary>
        /// With one parameter, a number is rendered as a local "dd/mm/yy" date and anything else is
        /// used as a format for now. With two parameters, the first is the timestamp and the second
        /// the format.
        /// </summary>
        internal static string DateStr(List<string> parameters)
        {
            if (parameters.Count == 1)
            {
                if (Num.IsNumeric(parameters[0]))
                    return Date.FixTimeNopercent("dd/mm/yy", Date.UnixTimeToDate(Num.ToLong(parameters[0])).ToLocalTime());
                return Date.FixTimeNopercent(parameters[0], DateTime.Now);
            } 
            var unixTime = Num.ToLong(parameters[0]);
            return Date.FixTimeNopercent(parameters[1], Date.UnixTimeToDate(unixTime).ToLocalTime());
        }

        /// <summary>
        /// Same dispatch as DateStr, with the default format "HH:nn:ss".
        /// </summary>
        internal static string Time(List<string> parameters)
        {
            if (parameters.Count == 1)
            {
                if (Num.IsNumeric(parameters[0]))
                    return Date.FixTimeNopercent("HH:nn:ss", Date.UnixTimeToDate(Num.ToLong(parameters[0])).ToLocalTime());
                return Date.FixTimeNopercent(parameters[0], DateTime.Now);
            }
            var unixTime = Num.ToLong(parameters[0]);
            return Date.FixTimeNopercent(parameters[1], Date.UnixTimeToDate(unixTime).ToLocalTime());
        }

        /// <summary>
        /// Works in three modes. Colon text such as "1:02:03" becomes seconds. Unit text such as
        /// "1w 2d" becomes seconds. A plain number of seconds becomes readable text.
        /// </summary>
        internal static string Duration(List<string> parameters)
        {
            var duration = parameters[0];

            if (string.IsNullOrEmpty(duration.Trim()))
                return string.Empty;

            // A leading minus is stripped and put back in front of each converted result.
            var offsetSign = duration.StartsWith("-", StringComparison.Ordinal) ? "-" : string.Empty;

            if (!string.IsNullOrEmpty(offsetSign))
                duration = duration.Substring(1);

            if (duration.IndexOf(':') > -1)
            {
                var parts = duration.Split(':');
                // After the reverse, index 0 is seconds, then minutes, hours, days and weeks; any
                // fields past five are ignored. For "1:02:03" the reversed parts are [03,02,1],
                // giving 3 + 120 + 3600 = 3723.
                Array.Reverse(parts);
                double dur = 0;
                for (int i = 0; i < parts.Length; i++)
                {
                    var val = Num.ToDouble(parts[i], 0d);
                    if (i == 0)
                        dur += val;
                    if (i == 1 && val > 0)
                        dur += (val * 60);
                    if (i == 2 && val > 0)
                        dur += (val * 60 * 60);
                    if (i == 3 && val > 0)
                        dur += (val * 24 * 60 * 60);
                    if (i == 4 && val > 0)
                        dur += (val * 7 * 24 * 60 * 60);
                }
                return offsetSign + dur.ToString(Options.Options.ScriptCulture);
            }
            // Any of these letters anywhere in the text selects unit parsing.
            if (duration.IndexOf('w') > -1 || duration.IndexOf('d') > -1 || duration.IndexOf('h') > -1 || duration.IndexOf('m') > -1 || duration.IndexOf('s') > -1)
            {

                // Each space-separated token is read as leading digits followed by a unit key. For
                // example, "1w 2d 3h" gives 604800 + 172800 + 10800 = 788400.
                var parts = duration.Split(' ');
                decimal dur = 0;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].Length == 0)
                        continue;

                    int dgts = 0;
                    // get first digits in string
                    for (; dgts < parts[i].Length && Char.IsDigit(parts[i][dgts]); dgts++) ;
                    var val = Num.ToDecimal(parts[i].Substring(0, dgts));
                    var key = parts[i].Substring(dgts, parts[i].Length - dgts);

                    // A number split from its unit, as in "5 mins", takes its key from the next
                    // token. Any digits are trimmed from that token, and i++ consumes it.
                    if (string.IsNullOrEmpty(key))
                    {
                        if (i + 1 < parts.Length && parts[i + 1].Length > 0)
                        {
                            i++;
                            key = parts[i].TrimStart('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
                        }
                    }

                    if (!string.IsNullOrEmpty(key))
                    {
                        try
                        {
                            // Only the key's first character counts, so "m", "min" and "mins" all
                            // mean minutes. Unknown letters add nothing.
                            switch (key[0])
                            {
                                case 'w':
                                    dur += val * 604800;
                                    break;
                                case 'd':
                                    dur += val * 86400;
                                    break;
                                case 'h':
                                    dur += val * 3600;
                                    break;
                                case 'm':
                                    dur += val * 60;
                                    break;
                                case 's':
                                    dur += val;
                                    break;
                            }
                        }
                        catch { }
                    }
                }
                return offsetSign + dur.ToString(Options.Options.ScriptCulture);
            }

            // Plain-number mode. The second parameter picks the style: 1 gives words (the
            // default), 2 gives words without seconds when minutes are present, and 3 gives an
            // hours:minutes:seconds clock.
            var toFormat = 1;
            if (parameters.Count == 2)
                toFormat = parameters[1].ToInt(1);

            // some sanity checks
            var strip = Num.ExtractNumber(duration);
            // If no number can be extracted, the result is zero in the chosen style.
            if (string.IsNullOrEmpty(strip))
            {
                if (toFormat == 3)
                    return "00:00:00";
                return "0";
            }
            //make sure the duration is a number
            if (!Num.IsNumeric(duration))
                return "0";

            // The seconds are taken from the extracted number, not from the raw text.
            var totalSecondsDuration = Num.ToLong(strip);

            var span = TimeSpan.FromSeconds(1);

            try
            {
                span = TimeSpan.FromSeconds(totalSecondsDuration);
            }
            catch (Exception) { }

            var durStr = new StringBuilder();

            if (toFormat == 3)
            {
                // Hours come from TotalHours, so they can exceed 24: 90000 seconds gives
                // "25:00:00".
                durStr.Append(((int)span.TotalHours).ToString("00"));
                durStr.Append(':');
                durStr.Append(span.Minutes.ToString("00"));
                durStr.Append(':');
                durStr.Append(span.Seconds.ToString("00"));
            }
            else
            {
                // Zero seconds gives "0secs" in both word styles.
                if (totalSecondsDuration.Equals(0))
                    return "0secs";

                // Days are split into whole weeks and remaining days. 788400 seconds is 9 days and
                // 3 hours, which gives "1wk 2days 3hrs".
                var weeksDuration = span.Days / 7;
                var daysDuration = span.Days - (weeksDuration * 7);

                if (weeksDuration > 0)
                {
                    durStr.Append(weeksDuration);
                    durStr.Append(weeksDuration == 1 ? "wk " : "wks ");
                }

                if (daysDuration > 0)
                {
                    durStr.Append(daysDuration);
                    durStr.Append(daysDuration == 1 ? "day " : "days ");
                }

                if (span.Hours > 0)
                {
                    durStr.Append(span.Hours);
                    durStr.Append(span.Hours == 1 ? "hr " : "hrs ");
                }

                if (span.Minutes > 0)
                {
                    durStr.Append(span.Minutes);
                    durStr.Append(span.Minutes == 1 ? "min " : "mins ");
                }

                if (span.Seconds > 0)
                {
                    // Style 2 shows seconds only when minutes are zero. 3723 gives "1hr 2mins",
                    // while 3603 gives "1hr 3secs".
                    if (toFormat != 2 || span.Minutes == 0)
                    {
                        durStr.Append(span.Seconds);
                        durStr.Append(span.Seconds == 1 ? "sec " : "secs ");
                    }
                }
            }
            // Removes the space left after the last unit.
            return offsetSign + durStr.ToString().TrimEnd();
        }

        /// <summary>
        /// A numeric first parameter, with any property except ".name", addresses a timer by
        /// position. Any other first parameter is looked up as a timer name.
        /// </summary>
        internal static string Timer(List<string> parameters, string property)
        {
            if (Num.IsNumeric(parameters[0]) && !Strings.Compare(property, ".name"))
            {
                var tid = parameters[0].ToInt(0);

                // Position 0 returns the number of timers.
                if (tid == 0)
                    return ScriptTimers.Timers.Count.ToString();

                int count = 0;

                // Counts keys in enumeration order until the requested 1-based position. A
                // position beyond the count reaches the final empty return.
                foreach (string k in ScriptTimers.Timers.Keys)
                {
                    count++;
                    if (count == tid)
                    {
                        switch (property)
                        {
                            case ".cid":
                                // Returns the server's Name without its first character.
                                return ScriptTimers.Timers[k].Server != null ? ScriptTimers.Timers[k].Server.Name.Substring(1) : string.Empty;
                            case ".wid":
                                var wid = WindowControl.GetFormWindow(ScriptTimers.Timers[k].Window)?.WindowId;
                                return wid?.ToString() ?? string.Empty;
                            case ".hwnd":
                                var form = WindowControl.GetFormWindow(ScriptTimers.Timers[k].Window);
                                return form != null ? form.Handle.ToString() : string.Empty;
                            case ".delay":
                                // OrgInterval is returned unchanged for Mmt or High timers, or
                                // when it is below 1. Otherwise it is divided by 1000, so 5000
                                // gives 5.
                                return (ScriptTimers.Timers[k].Mmt || ScriptTimers.Timers[k].High || ScriptTimers.Timers[k].OrgInterval < 1 ? ScriptTimers.Timers[k].OrgInterval : ScriptTimers.Timers[k].OrgInterval / 1000).ToString();
                            case ".pause":
                                return ScriptTimers.Timers[k].Paused ? "$true" : "$false";
                            case ".reps":
                                return ScriptTimers.Timers[k].Reps.ToString();
                            case ".com":
                                return ScriptTimers.Timers[k].Command;
                            case ".type":
                                return ScriptTimers.Timers[k].Offline ? "offline" : "online";
                            case ".secs":
                                return Math.Round(ScriptTimers.Timers[k].DueTime).ToString();
                            case ".ms":
                                return Math.Round(ScriptTimers.Timers[k].DueTimeMs).ToString();
                            case ".mmt":
                                return ScriptTimers.Timers[k].Mmt ? "$true" : "$false";
                            case ".anysc":
                                return ScriptTimers.Timers[k].Ansync ? "$true" : "$false";
                            case ".time":
                                return ScriptTimers.Timers[k].Timestamp;
                            // An empty or unknown property returns the timer's name.
                            default:
                                return k;
                        }
                    }
                }
            }
            else if (ScriptTimers.Timers.ContainsKey(parameters[0]))
            {
                // Lookup by name. The properties match the positional branch, except that ".time"
                // is not handled here.
                switch (property)
                {
                    case ".cid":
                        // For lookup by name, ".cid" also needs CoreScript to be set.
                        if (ScriptTimers.Timers[parameters[0]].CoreScript == null || ScriptTimers.Timers[parameters[0]].Server == null)
                            return string.Empty;
                        return ScriptTimers.Timers[parameters[0]].Server.Name.Substring(1);
                    case ".wid":
                        var wid = WindowControl.GetFormWindow(ScriptTimers.Timers[parameters[0]].Window);
                        return wid == null ? string.Empty : wid.WindowId.ToString();
                    case ".hwnd":
                        var form = WindowControl.GetFormWindow(ScriptTimers.Timers[parameters[0]].Window);
                        return form == null ? string.Empty : form.Handle.ToString();
                    case ".delay":
                        return (ScriptTimers.Timers[parameters[0]].Mmt || ScriptTimers.Timers[parameters[0]].High || ScriptTimers.Timers[parameters[0]].OrgInterval < 1 ? ScriptTimers.Timers[parameters[0]].OrgInterval : ScriptTimers.Timers[parameters[0]].OrgInterval / 1000).ToString();
                    case ".pause":
                        return !ScriptTimers.Timers[parameters[0]].Paused ? "$false" : "$true";
                    case ".reps":
                        return ScriptTimers.Timers[parameters[0]].Reps.ToString();
                    case ".com":
                        return ScriptTimers.Timers[parameters[0]].Command;
                    case ".type":
                        return !ScriptTimers.Timers[parameters[0]].Offline ? "online" : "offline";
                    case ".secs":
                        return Math.Round(ScriptTimers.Timers[parameters[0]].DueTime).ToString();
                    case ".ms":
                        return Math.Round(ScriptTimers.Timers[parameters[0]].DueTimeMs).ToString();
                    case ".mmt":
                        return !ScriptTimers.Timers[parameters[0]].Mmt ? "$false" : "$true";
                    case ".anysc":
                        return !ScriptTimers.Timers[parameters[0]].Ansync ? "$false" : "$true";
                    // Any other property, including ".time", returns the 1-based position of the
                    // first key that parameters[0].Compare matches.
                    default:
                        int count = 0;
                        foreach (var k in ScriptTimers.Timers.Keys)
                        {
                            count++;
                            if (parameters[0].Compare(k))
                                return count.ToString();
                        }
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The first parameter picks the clock. The second picks the output style from 0 to 3, and
        /// values above 3 fall back to 0.
        /// </summary>
        internal static string Uptime(Server server, List<string> parameters)
        {
            var time = parameters.Count > 1 ? parameters[1].ToInt(0) : 0;
            time = time > 3 ? 0 : time;

            //uptime(<mirc|client|server|system> <time>)

            var timeSpan = DateTime.Now.Subtract(DateTime.Now);

            // An unknown clock name, or a missing or disconnected server, leaves the span at zero.
            switch (parameters[0].ToLower())
            {
                case "mirc":
                case "adiirc":
                    // OnlineTime is subtracted from UtcNow, not from local time.
                    timeSpan = DateTime.UtcNow.Subtract(Options.Options.OnlineTime);
                    break;
                case "server":
                    if (server == null || server.IsConnected == false)
                        break;
                    timeSpan = DateTime.UtcNow.Subtract(server.ConnectedAt);
                    break;
                case "system":
                    // The system clock span uses local Now.
                    timeSpan = DateTime.Now - Utils.Sysinfo.UptimeDate;
                    break;
            }

            switch (time)
            {
                case 0:
                    // Style 0 gives milliseconds, 1 gives Duration words, 2 gives Duration style
                    // 2, and 3 gives rounded seconds.
                    return ((long)timeSpan.TotalMilliseconds).ToString();
                case 1:
                    return Duration(new List<string> { ((long)timeSpan.TotalSeconds).ToString() });
                case 2:
                    return Duration(new List<string> { ((long)timeSpan.TotalSeconds).ToString(), "2" });
                case 3:
                    return Math.Round(timeSpan.TotalSeconds).ToString();
            }
            // Reached only for negative style values.
            return "0";
        }
        
        #endregion
    }
}
