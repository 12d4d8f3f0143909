/*
 * Holds the DCC settings as static fields and properties, with a few setters that act only when
 * the value changes. Changing EnableDccIgnore, TurnBackIgnore or TurnBackIgnoreMins runs
 * SetResumeIgnore. That method arms a WinForms timer which turns the ignore back on after the
 * chosen minutes and saves it to the config. PreventSleep and ShowTaskbarProgress pass their new
 * value straight to IRC.DCC.Dcc and the taskbar. SetPacketSize and GetPacketSize convert between a
 * byte count and the 0–7 index kept in GetBuffer and SendBuffer.
 */
using ZensaLix.IRC.DCC;
using ZensaLix.Utils;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZensaLix.Options
{
    static class Dcc
    {
        static bool preventSleep;
        static bool showTaskbarProgress = true;

        static bool enableDccIgnore = true;
        static bool turnBackIgnore;
        static int turnBackIgnoreMins = 3;
        /// <summary>
        /// Created on the first SetResumeIgnore call after loading finishes and reused after that;
        /// its Tick handler stops it after one firing.
        /// </summary>
        static Timer ignoreTImer;

        internal static bool UsePassiveDcc;
        internal static bool UseIpFromServer = true;
        internal static int DccResumeBytes = 8192;
        internal static bool IgnoreDccSend;
        internal static bool IgnoreDccChat;
        internal static bool AutoStartDccChat;
        internal static int DccIgnoreMethod;
        internal static bool AutoStartDcc;
        internal static int DccFileExists;
        internal static bool AutoStartDccAll;
        internal static bool PrioritizeIpv6;
        internal static long PassiveId = 100;
        internal static int DccEndPort = 5000;
        internal static string DccPath = Files.FindPath(Properties.Resources.DefaultDownloads);
        internal static string DccAccept = Properties.Resources.DccAccept;
        internal static string DccIgnore = Properties.Resources.DccIgnore;
        internal static int DccStartPort = 1020;
        internal static readonly CsList DccHosts = new CsList();
        internal static bool UseFastGet = true;
        internal static bool UseFastSend = true;
        internal static int GetBuffer = 3;
        internal static int SendBuffer = 3;

        /// <summary>
        /// A write that does not change the value is ignored, so SetResumeIgnore runs only on a
        /// real change; TurnBackIgnore and TurnBackIgnoreMins work the same way.
        /// </summary>
        internal static bool EnableDccIgnore
        {
            get { return enableDccIgnore; }
            set
            {
                if (enableDccIgnore != value)
                {
                    enableDccIgnore = value;
                    SetResumeIgnore();
                }
            }
        }
        internal static bool TurnBackIgnore
        {
            get { return turnBackIgnore; }
            set
            {
                if (turnBackIgnore != value)
                {
                    turnBackIgnore = value;
                    SetResumeIgnore();
                }
            }
        }
        internal static int TurnBackIgnoreMins
        {
            get { return turnBackIgnoreMins; }
            set
            {
                if (turnBackIgnoreMins != value)
                {
                    turnBackIgnoreMins = value;
                    SetResumeIgnore();
                }
            }
        }
        internal static bool PreventSleep
        {
            get { return preventSleep; }
            set
            {
                if (value != preventSleep)
                {
                    preventSleep = value;
                    // Only turning the option off acts here. If DCC is holding the system awake,
                    // the flag is cleared and only ES_CONTINUOUS is passed, which clears the
                    // keep-awake flags set earlier.
                    if (!preventSleep && IRC.DCC.Dcc.IsPreventingSleep)
                    {
                        IRC.DCC.Dcc.IsPreventingSleep = false;
                        NativeMethods.SetThreadExecutionState(NativeMethods.EXECUTION_STATE.ES_CONTINUOUS);
                    }
                }
            }
        }
        internal static bool ShowTaskbarProgress
        {
            get { return showTaskbarProgress; }
            set
            {
                // The field is stored before the comparison, so writing an equal value does
                // nothing further.
                var prev = showTaskbarProgress;
                showTaskbarProgress = value;
                if (prev == value) return;

                if (showTaskbarProgress)
                    IRC.DCC.Dcc.UpdateProgress();
                else
                {
                    // Disabling resets the main window's taskbar indicator to 0 of 100, and any
                    // failure from that call is swallowed.
                    try { TaskbarProgress.SetValue(Options.MainForm.Handle, 0, 100); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Num.ClosestTo matches the parsed number against the eight listed sizes, and that size's
        /// position is stored in both GetBuffer and SendBuffer; for example "4096" gives 3. A
        /// result outside the list leaves both unchanged.
        /// </summary>
        internal static void SetPacketSize(string size)
        {
            var iSize = Num.ToInt(size);

            switch (Num.ClosestTo(new List<int>
                { 512, 1024, 2048, 4096, 8192, 16384, 32768, 65536 }, iSize))
            {
                case 512:
                    GetBuffer = 0;
                    SendBuffer = 0;
                    break;
                case 1024:
                    GetBuffer = 1;
                    SendBuffer = 1;
                    break;
                case 2048:
                    GetBuffer = 2;
                    SendBuffer = 2;
                    break;
                case 4096:
                    GetBuffer = 3;
                    SendBuffer = 3;
                    break;
                case 8192:
                    GetBuffer = 4;
                    SendBuffer = 4;
                    break;
                case 16384:
                    GetBuffer = 5;
                    SendBuffer = 5;
                    break;
                case 32768:
                    GetBuffer = 6;
                    SendBuffer = 6;
                    break;
                case 65536:
                    GetBuffer = 7;
                    SendBuffer = 7;
                    break;
            }
        }
        /// <summary>
        /// Reverse of SetPacketSize: index 0 gives 512 and each step doubles, up to 65536 at 7. Any
        /// other index falls back to 4096, which is the same size as the default index 3.
        /// </summary>
        internal static int GetPacketSize(int size)
        {
            switch (size)
            {
                case 0:
                    return 512;
                case 1:
                    return 1024;
                case 2:
                    return 2048;
                case 3:
                    return 4096;
                case 4:
                    return 8192;
                case 5:
                    return 16384;
                case 6:
                    return 32768;
                case 7:
                    return 65536;
                default:
                    return 4096;
            }
        }

        static void SetResumeIgnore()
        {
            // Skipped while the options are first being loaded, so reading the saved values does
            // not start the timer.
            if (Options.FirstLoad)
                return;

            if (ignoreTImer == null)
            {
                ignoreTImer = new Timer();
                // Writes the field directly instead of going through EnableDccIgnore, so the tick
                // does not run SetResumeIgnore again; saving the value keeps the ignore on across
                // restarts.
                ignoreTImer.Tick += (a, b) =>
                {
                    enableDccIgnore = true;
                    Files.SaveConfig("DCC", "UseDccIgnore", "True");
                    ignoreTImer.Stop();
                };
            }

            // Converts minutes to milliseconds: the default 3 gives 180000.
            var interval = turnBackIgnoreMins * 1000 * 60;
            if (ignoreTImer.Interval != interval)
                ignoreTImer.Interval = interval;

            // The countdown runs only while turn-back is wanted and the ignore is off. Turning the
            // ignore back on by hand, or clearing TurnBackIgnore, stops it.
            ignoreTImer.Enabled = turnBackIgnore && !enableDccIgnore;
        }

    }
}
