using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.Aliasing
{
    /// <summary>
    /// Arguments of the RegisteredCommand event.
    /// </summary>
    public class RegisteredCommandArgs
    {
        public RegisteredCommandArgs(IWindow window, string fullcommand)
        {
            this.Window = window;
            this.FullCommand = fullcommand;
        }

        public IWindow Window { get; }

        public string FullCommand { get; }
    }

    /// <summary>
    /// Arguments of the RegisteredIdentifier event.
    /// </summary>
    public class RegisteredIdentifierArgs
    {
        public RegisteredIdentifierArgs(IWindow window, string command, string[] args)
        {
            this.Window = window;
            this.Command = command;
            this.Args = args;
        }

        public IWindow Window { get; }

        public string Command { get; }

        public string[] Args { get; }

        /// <summary>
        /// The value the identifier returns; set by the handler.
        /// </summary>
        public string ReturnString { get; set; } = string.Empty;
    }
}
