/*
 * Asks Windows whether a file's embedded Authenticode signature verifies. VerifyEmbeddedSignature
 * builds a WinTrustData, whose constructor copies a WinTrustFileInfo holding the path into
 * unmanaged memory. It passes that to WinVerifyTrust with the generic verify action and treats a
 * zero result as trusted. Disposing the data frees the copied memory.
 */
using System;
using System.Runtime.InteropServices;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Checks the Authenticode signature embedded in a file with WinVerifyTrust.
    /// </summary>
    internal static class DigitalSignature
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class WinTrustFileInfo
        {
            internal uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            internal string FilePath;
            internal IntPtr File = IntPtr.Zero;
            internal IntPtr KnownSubject = IntPtr.Zero;
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order the native structure expects, and being
        /// a class it is marshalled by reference to WinVerifyTrust.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class WinTrustData : IDisposable
        {
            /// <summary>
            /// The size is taken from the marshalled layout, so adding or removing fields changes
            /// what the native side reads.
            /// </summary>
            internal uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            internal IntPtr PolicyCallbackData = IntPtr.Zero;
            internal IntPtr SipClientData = IntPtr.Zero;
            // WTD_UI_NONE
            internal uint UiChoice = 2;
            // WTD_REVOKE_NONE
            internal uint RevocationChecks = 0;
            // WTD_CHOICE_FILE
            internal uint UnionChoice = 1;
            internal IntPtr FileInfo;
            // WTD_STATEACTION_IGNORE
            internal uint StateAction = 0;
            internal IntPtr StateData = IntPtr.Zero;
            internal string UrlReference = null;
            // WTD_SAFER_FLAG
            internal uint ProvFlags = 0x100;
            internal uint UiContext = 0;

            internal WinTrustData(string fileName)
            {
                FileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                // fDeleteOld is false because the block is freshly allocated; the path string is
                // marshalled into native memory that DestroyStructure releases later.
                Marshal.StructureToPtr(new WinTrustFileInfo { FilePath = fileName }, FileInfo, false);
            }

            public void Dispose()
            {
                // A second Dispose returns here, so the block is not freed twice.
                if (FileInfo == IntPtr.Zero) return;
                Marshal.DestroyStructure(FileInfo, typeof(WinTrustFileInfo));
                Marshal.FreeCoTaskMem(FileInfo);
                FileInfo = IntPtr.Zero;
            }
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, [In] WinTrustData data);

        /// <summary>
        /// True when the file carries a valid, trusted signature. False when it has none, it does
        /// not verify, or the system cannot check signatures.
        /// </summary>
        internal static bool VerifyEmbeddedSignature(string fileName)
        {
            try
            {
                using (var data = new WinTrustData(fileName))
                {
                    // Any nonzero status, such as an unsigned or untrusted file, gives false; the
                    // using frees the file info even if the call throws.
                    return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, data) == 0;
                }
            }
            catch (DllNotFoundException)
            {
                // A system without wintrust.dll or the export cannot check signatures, which
                // counts as unsigned.
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
