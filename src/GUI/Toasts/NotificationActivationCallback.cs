using System;
using System.Runtime.InteropServices;

namespace ZensaLix.GUI.Toasts
{
    /// <summary>
    /// The COM interface Windows calls when a toast of this program is clicked.
    /// </summary>
    [ComImport, Guid("53E31837-6600-4A81-9395-75CFFE746F94"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface INotificationActivationCallback
    {
        void Activate([In, MarshalAs(UnmanagedType.LPWStr)] string appUserModelId, [In, MarshalAs(UnmanagedType.LPWStr)] string invokedArgs,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] NOTIFICATION_USER_INPUT_DATA[] data, [In, MarshalAs(UnmanagedType.U4)] uint count);
    }

    /// <summary>
    /// One input of a clicked toast: its id and the value the user gave.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct NOTIFICATION_USER_INPUT_DATA
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }
}
