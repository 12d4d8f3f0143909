/*
 * Shows a completed-out-of-total value, or no progress at all, on a window's taskbar button
 * through the shell's taskbar COM object. SetValue creates that object on its first call and keeps
 * it in a static field for every later call. It then either clears the bar or sets its value.
 */
using System;
using System.Runtime.InteropServices;

namespace ZensaLix.Utils
{
    /// <summary>
    /// The progress shown on the program's taskbar button (Windows 7 and later), e.g. for DCC
    /// transfers.
    /// </summary>
    internal static class TaskbarProgress
    {
        /// <summary>
        /// Calls go by position in the COM method table, so these keep the interface's order with
        /// the inherited methods first; reordering or dropping one would call the wrong entry.
        /// PreserveSig with void discards each returned HRESULT.
        /// </summary>
        [ComImport]
        [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITaskbarList3
        {
            [PreserveSig]
            void HrInit();

            [PreserveSig]
            void AddTab(IntPtr hwnd);

            [PreserveSig]
            void DeleteTab(IntPtr hwnd);

            [PreserveSig]
            void ActivateTab(IntPtr hwnd);

            [PreserveSig]
            void SetActiveAlt(IntPtr hwnd);

            [PreserveSig]
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fullscreen);

            [PreserveSig]
            void SetProgressValue(IntPtr hwnd, ulong completed, ulong total);

            [PreserveSig]
            void SetProgressState(IntPtr hwnd, int state);
        }

        [ComImport]
        [Guid("56fdf344-fd6d-11d0-958a-006097c9a090")]
        [ClassInterface(ClassInterfaceType.None)]
        private class TaskbarInstance
        {
        }

        private static ITaskbarList3 taskbar;

        /// <summary>
        /// Shows value out of max on the window's taskbar button; a value of 0 clears it.
        /// </summary>
        internal static void SetValue(IntPtr windowHandle, double value, double max)
        {
            if (taskbar == null)
            {
                taskbar = (ITaskbarList3)new TaskbarInstance();
                taskbar.HrInit();
            }
            if (value <= 0)
            {
                // TBPF_NOPROGRESS
                taskbar.SetProgressState(windowHandle, 0);
                return;
            }
            // The casts drop fractions, so 12.7 of 100.4 shows as 12 of 100.
            taskbar.SetProgressValue(windowHandle, (ulong)value, (ulong)max);
        }
    }
}
