namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// The editbox of a window.
    /// </summary>
    public interface IEditbox
    {
        string Text { get; set; }
        int SelectionStart { get; set; }
        int SelectionLength { get; set; }
        string SelectedText { get; set; }
        void Select(int start, int length);
    }
}
