namespace ZensaLix.GUI.Controls.NewTabControl
{
    /// <summary>
    /// Edge of a NewTabControl that holds the tab headers, and the end of that edge they start
    /// from.
    /// </summary>
    internal enum TabLocation
    {
        TopLeft,
        BottomLeft,
        LeftTop,
        RightTop
    }

    /// <summary>
    /// Direction the header text runs in: Right is the normal horizontal text, Down is turned a
    /// quarter clockwise, as on the side strips.
    /// </summary>
    internal enum TextDirection
    {
        Right,
        Down
    }
}
