namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Named values of FormWindow.HideMdi (0 to 3; 3 shows the window everywhere). Switchbar keeps
    /// the window off the switchbar; it is still shown in the treebar.
    /// </summary>
    internal static class HideMDIMode
    {
        internal const int Switchbar = 2;
    }
}
