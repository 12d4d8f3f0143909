namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Values of Messages.NickColumnDivider (0 On, 1 Off, 2 Autohide, 3 Locked) with which the
    /// nick column divider is always drawn.
    /// </summary>
    internal static class NickColumnDividerTypes
    {
        internal const int Normal = 0;
        internal const int Always = 3;
    }
}
