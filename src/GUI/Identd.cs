/*
 * An options panel for identd settings: an enable checkbox, plus text boxes for the ident nick,
 * the system name and the port. The constructor sets the localized captions, each label ending in
 * a colon, and then fills in default values. Four properties expose the controls to outside code.
 */
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Adds another client option
    /// </summary>
    public partial class Identd : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Identd()
        {
            InitializeComponent();
            groupBox24.Text = ZensaLix.Language.Identd;
            label49.Text = ZensaLix.Language.IdentPort + ":";
            label48.Text = ZensaLix.Language.System + ":";
            label47.Text = ZensaLix.Language.IdentNick + ":";
            confUseident.Text = ZensaLix.Language.UseIdentd;
            // Defaults: identd is enabled, the nick is "AdiIRC", the system is "UNIX" and the port
            // is "113". The port is held as text, and nothing here parses or checks it.
            confUseident.Checked = true;
            confIdentnick.Text = "AdiIRC";
            confIdentsys.Text = "UNIX";
            confIdentport.Text = "113";
        }

        /// <summary>
        /// Field
        /// </summary>
        public CheckBox ConfUseident
        {
            get
            {
                return confUseident;
            }
            set
            {
                // The setter changes only the field reference. The control already placed in
                // groupBox24 stays on screen; the same holds for the other three setters.
                confUseident = value;
            }
        }

        /// <summary>
        /// Field
        /// </summary>
        public TextBox ConfIdentnick
        {
            get
            {
                return confIdentnick;
            }
            set
            {
                confIdentnick = value;
            }
        }

        /// <summary>
        /// Field
        /// </summary>
        public TextBox ConfIdentsys
        {
            get
            {
                return confIdentsys;
            }
            set
            {
                confIdentsys = value;
            }
        }

        /// <summary>
        /// Field
        /// </summary>
        public TextBox ConfIdentport
        {
            get
            {
                return confIdentport;
            }
            set
            {
                confIdentport = value;
            }
        }
    }
}
