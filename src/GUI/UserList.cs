/*
 * Builds a settings panel for the user list. It has a font text box with a browse button, six
 * style drop-downs and a general group with checkboxes and a sort choice. The constructor creates
 * the controls through InitializeComponent, sets localized captions, fills the drop-down items and
 * then picks defaults. The public properties return the controls themselves, so outside code can
 * read or change their state.
 */
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public partial class UserList : UserControl
    {
        public UserList()
        {
            // Creates every control and sets button23.Tag to confUserlistfont, so it has to run
            // before any caption, item or handler below.
            InitializeComponent();

            // UI Texts
            groupbox42.Text = Language.General;
            label156.Text = Language.SortUserlistBy + ":";
            confUserlistyourpre.Text = Language.YourPrefixFollowsStatusColor;
            confUserliststrip.Text = Language.StripStatusPrefix;
            confUserlistmulti.Text = Language.AllowMultipleMouseclickSelectInUserlist;
            groupBox12.Text = Language.Fonts;
            label116.Text = Language.Voice;
            label115.Text = Language.HalfOps;
            label114.Text = Language.FontWeight + ":";
            label113.Text = Language.ChanOps + ":";
            label106.Text = Language.Your + ":";
            label105.Text = Language.Normal + ":";
            label104.Text = Language.Prefix + ":";
            button23.Text = Language.Browse;
            label103.Text = Language.Font + ":";
            // The button's Tag already holds confUserlistfont from InitializeComponent; this line
            // only wires the click to Tools.ChooseFont.
            button23.Click += Tools.ChooseFont;

            confUserlistvis.Text = Language.ShowUserlist;
            // Entries keep this order, so index 0 is the prefix sort and index 1 is alphabetical;
            // reordering changes what a given SelectedIndex picks.
            confUserlistsort.Items.AddRange(new[] { Language.Prefix, Language.Alphabetically });
            // The same four entries go into each style box in the same order, so in all six boxes
            // index 0 is normal, 1 bold, 2 italic and 3 underline.
            confUserlistpreo.Items.AddRange(new[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confUserlistprev.Items.AddRange(new[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confUserlistpreh.Items.AddRange(new[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confUserlistprey.Items.AddRange(new[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confUserlistpreu.Items.AddRange(new[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confUserlistprew.Items.AddRange(new[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });

            // Defaults
            confUserlistmulti.Checked = false;
            confUserlistfont.Text = "Verdana 8";
            // Index 0 selects the normal entry. This works only because the items were added
            // above, since SelectedIndex 0 on an empty ComboBox throws.
            confUserlistpreu.SelectedIndex = 0;
            confUserlistprew.SelectedIndex = 0;
            confUserlistprey.SelectedIndex = 0;
            confUserlistpreo.SelectedIndex = 0;
            confUserlistpreh.SelectedIndex = 0;
            confUserlistprev.SelectedIndex = 0;
            confUserliststrip.Checked = false;
            confUserlistyourpre.Checked = true;
            // Index 0 is the prefix entry, so the user list sorts by prefix by default.
            confUserlistsort.SelectedIndex = 0;
            confUserlistvis.Checked = true;
        }

        /// <summary>
        /// Returns the live control. The setter only reassigns the field; the control already
        /// placed in its group box stays on the panel, and the new one is not added.
        /// </summary>
        public ComboBox ConfUserlistsort
        {
            get { return confUserlistsort; }
            set { confUserlistsort = value; }
        }

        public TextBox ConfUserlistfont
        {
            get { return confUserlistfont; }
            set { confUserlistfont = value; }
        }

        public CheckBox ConfUserlistmulti
        {
            get { return confUserlistmulti; }
            set { confUserlistmulti = value; }
        }

        public CheckBox ConfUserliststrip
        {
            get { return confUserliststrip; }
            set { confUserliststrip = value; }
        }

        public CheckBox ConfUserlistyourpre
        {
            get { return confUserlistyourpre; }
            set { confUserlistyourpre = value; }
        }

        public CheckBox ConfUserlistvis
        {
            get { return confUserlistvis; }
            set { confUserlistvis = value; }
        }

        public ComboBox ConfUserlistprew
        {
            get { return confUserlistprew; }
            set { confUserlistprew = value; }
        }

        public ComboBox ConfUserlistpreu
        {
            get { return confUserlistpreu; }
            set { confUserlistpreu = value; }
        }

        public ComboBox ConfUserlistprey
        {
            get { return confUserlistprey; }
            set { confUserlistprey = value; }
        }

        public ComboBox ConfUserlistpreh
        {
            get { return confUserlistpreh; }
            set { confUserlistpreh = value; }
        }

        public ComboBox ConfUserlistprev
        {
            get { return confUserlistprev; }
            set { confUserlistprev = value; }
        }

        public ComboBox ConfUserlistpreo
        {
            get { return confUserlistpreo; }
            set { confUserlistpreo = value; }
        }
    }
}
