namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Win32 window message numbers the controls handle in WndProc, and the WM_NCCALCSIZE results
    /// they return.
    /// </summary>
    internal static class WindowsMessages
    {
        internal const int WM_ERASEBKGND = 0x0014;
        internal const int WM_MOUSEACTIVATE = 0x0021;
        internal const int WM_NCCALCSIZE = 0x0083;
        internal const int WM_NCHITTEST = 0x0084;
        internal const int WM_NCPAINT = 0x0085;
        internal const int WM_NCLBUTTONDOWN = 0x00A1;
        internal const int WM_HSCROLL = 0x0114;
        internal const int WM_VSCROLL = 0x0115;
        internal const int WM_MOUSEMOVE = 0x0200;
        internal const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// WVR_HREDRAW | WVR_VREDRAW.
        /// </summary>
        internal const int WVR_REDRAW = 0x0300;

        /// <summary>
        /// The new client rectangles in NCCALCSIZE_PARAMS are valid as set.
        /// </summary>
        internal const int WVR_VALIDRECTS = 0x0400;
    }
}
