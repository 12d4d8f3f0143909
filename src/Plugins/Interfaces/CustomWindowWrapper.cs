using ZensaLix.GUI;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    /// <summary>
    /// A custom window as the legacy plugins see it.
    /// </summary>
    public class CustomWindowWrapper : ICustomWindow
    {
        private readonly FormWindow formWindow;

        internal CustomWindowWrapper(FormWindow formWindow)
        {
            this.formWindow = formWindow;
        }

        public string Name => formWindow.Name;
    }
}
