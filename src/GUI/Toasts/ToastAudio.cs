namespace ZensaLix.GUI.Toasts
{
    /// <summary>
    /// The sound a toast plays.
    /// </summary>
    internal enum ToastAudio
    {
        /// <summary>
        /// The system's default notification sound.
        /// </summary>
        Default
    }
}
