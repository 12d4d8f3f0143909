/*
 * Builds the emoticons options panel from four tabs, and moves settings between them, the
 * Options.Emoticons store and an INI-style "[Emoticons]" section. Unlike the other panels, the
 * constructor does not call Reset. The first tab is built in the constructor with a reference to
 * this panel, and the other three are exposed through read-only properties. LoadCurrent rebuilds
 * the include and exclude lists and the emoticon list view from the store, copying each image into
 * a new Bitmap. Save joins the lists with '¦' and writes one Emoticon_ line per list view item
 * whose escaped text is not empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.EmoticonsTabs;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls.NewTabControl;

namespace ZensaLix.GUI.OptionPanels
{
    sealed class Emoticons : OptionsControl
    {
        /// <summary>
        /// Assigned in the constructor rather than by an initializer, because it is constructed
        /// with this panel and a field initializer cannot reference this.
        /// </summary>
        private readonly EmoticonsTab emoticonsTab;
        private IContainer components;
        private Controls.NewTabControl.NewTabControl tabControl1;
        readonly AddEditEmoticonsTab addEditEmoticonsTab = new AddEditEmoticonsTab();
        readonly EmoticonsExclude emoticonsExclude = new EmoticonsExclude();
        readonly EmoticonsInclude emoticonsInclude = new EmoticonsInclude();

        /// <summary>
        /// Reset is not called here, so a new panel keeps the tabs' own initial state until Reset
        /// or LoadCurrent runs.
        /// </summary>
        internal Emoticons() {
            Dock = DockStyle.Fill;        
            InitializeComponent();
            // Created after InitializeComponent, so tabControl1 already exists when this tab is
            // added below.
            emoticonsTab = new EmoticonsTab(this);
            emoticonsTab.Text = Language.Emoticons;
            addEditEmoticonsTab.Text = @"Edit " + Language.Emoticons;
            emoticonsExclude.Text = Language.Exclude;
            emoticonsInclude.Text = @"Include";
            tabControl1.Tabs.Add(emoticonsTab);
            tabControl1.Tabs.Add(addEditEmoticonsTab);
            tabControl1.Tabs.Add(emoticonsExclude);
            tabControl1.Tabs.Add(emoticonsInclude);
        }

        /// <summary>
        /// These properties hand out the tab instances themselves, so changes made through them
        /// show in this panel.
        /// </summary>
        internal AddEditEmoticonsTab AddEditEmoticonsTab {
            get { return addEditEmoticonsTab; }
        }

        internal EmoticonsExclude EmoticonsExclude {
            get { return emoticonsExclude; }
        }

        internal EmoticonsInclude EmoticonsInclude {
            get { return emoticonsInclude; }
        }

        internal override string Url {
            get { return "Emoticons_Options"; }
        }

        internal override void Reset() {
            emoticonsTab.UseRegex.Checked = false;
            emoticonsTab.UseAnimatedGifs.Checked = false;
            emoticonsTab.Regex.Text = String.Empty;
            emoticonsTab.UseEmoticons.Checked = false;
            emoticonsTab.EmoticonsCase.Checked = true;
            emoticonsTab.EmoticonsWord.Checked = true;
            emoticonsTab.StretchEmoticons.Checked = false;
            // Also clears the emoticon list; after Reset, Save writes empty include and exclude
            // lines and no Emoticon_ lines.
            addEditEmoticonsTab.ListView.Clear();
            emoticonsInclude.Include.Items.Clear();
            emoticonsExclude.Exclude.Items.Clear();
        }

        internal override void LoadCurrent()
        {
            emoticonsTab.UseRegex.Checked = Options.Emoticons.UseRegex;
            emoticonsTab.UseAnimatedGifs.Checked = Options.Emoticons.AnimateGifs;
            emoticonsTab.Regex.Text = Options.Emoticons.EmoteRegex;
            emoticonsTab.UseEmoticons.Checked = Options.Emoticons.UseEmoticons;
            emoticonsTab.EmoticonsCase.Checked = Options.Emoticons.IgnoreCase;
            emoticonsTab.EmoticonsWord.Checked = Options.Emoticons.WordBoundry;
            emoticonsTab.StretchEmoticons.Checked = Options.Emoticons.Stretch;
 
            // Cleared first so that repeated loads replace the items instead of adding them twice.
            emoticonsInclude.Include.Items.Clear();
            emoticonsExclude.Exclude.Items.Clear();
            for (var i = 0; i < Options.Emoticons.ExcludeList.Count; i++)
                emoticonsExclude.Exclude.Items.Add(Options.Emoticons.ExcludeList[i]);
            for (var i = 0; i < Options.Emoticons.IncludeList.Count; i++)
                emoticonsInclude.Include.Items.Add(Options.Emoticons.IncludeList[i]);

            // The list view is rebuilt from scratch for the same reason.
            addEditEmoticonsTab.ListView.Clear();
            for (var i = 0; i < Options.Emoticons.Files.Count; i++)
            {
                var emotItem = Options.Emoticons.Files[i];
                Image img = null;
                try
                {
                    // new Bitmap(Image) makes a separate copy, so the list view does not share the
                    // store's image object. If the copy throws, the empty catch leaves img null
                    // and the item is still added, just without a picture.
                    if (emotItem.Image != null)
                        img = new Bitmap(emotItem.Image);
                }
                catch
                {
                }
                addEditEmoticonsTab.ListView.AddItem(emotItem.ImageKey, img, emotItem.Filename);
            }
            // Sorted and relaid out once, after every item has been added, not once per item.
            addEditEmoticonsTab.ListView.Sort();
            addEditEmoticonsTab.ListView.RefreshLayout();
        }

        internal override string Save()
        {
            var sb = new StringBuilder();
            sb.Append("[Emoticons]");
            sb.Append(Environment.NewLine);
            sb.Append("UseEmoticons="); sb.Append(emoticonsTab.UseEmoticons.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseAnimatedEmoticons="); sb.Append(emoticonsTab.UseAnimatedGifs.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("EmoticonsCase="); sb.Append(emoticonsTab.EmoticonsCase.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("EmoticonsWord="); sb.Append(emoticonsTab.EmoticonsWord.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("EmoticonsStretch="); sb.Append(emoticonsTab.StretchEmoticons.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("EmoticonsUseRegex="); sb.Append(emoticonsTab.UseRegex.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("EmoticonsRegex="); sb.Append(emoticonsTab.Regex.Text);
            sb.Append(Environment.NewLine);
            // Each item is followed by '¦', including the last: items "a" and "b" give
            // "EmoticonsExclude=a¦b¦", and an empty list gives just "EmoticonsExclude=".
            sb.Append("EmoticonsExclude=");
            for (var i = 0; i < emoticonsExclude.Exclude.Items.Count; i++)
            {
                sb.Append(emoticonsExclude.Exclude.Items[i]);
                sb.Append('¦');
            }
            sb.Append(Environment.NewLine);
            sb.Append("EmoticonsInclude=");
            for (var i = 0; i < emoticonsInclude.Include.Items.Count; i++)
            {
                sb.Append(emoticonsInclude.Include.Items[i]);
                sb.Append('¦');
            }
            sb.Append(Environment.NewLine);
            for (var i = 0; i < addEditEmoticonsTab.ListView.Items.Count; i++)
            {
                var item = addEditEmoticonsTab.ListView.Items[i];
                // Backslashes are escaped before '=', so "a=b" becomes "a\=b" and "c\d" becomes
                // "c\\d". Doing '=' first would double the backslash it had just added. Trailing
                // spaces are trimmed, and text that ends up empty is skipped below.
                var emote = item.Text.Replace("\\", "\\\\").Replace("=", "\\=").TrimEnd(' ');
                if (!String.IsNullOrEmpty(emote))
                {
                    sb.Append("Emoticon_");
                    sb.Append(emote);
                    sb.Append('=');
                    // The filename goes through Files.ReplacePath before it is written as the
                    // value.
                    sb.Append(Files.ReplacePath(item.Filename));
                    sb.Append(Environment.NewLine);
                }
            }
            // Ends the section with a blank line.
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new Controls.NewTabControl.NewTabControl();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new System.Drawing.Size(413, 135);
            tabControl1.TabIndex = 0;
            // 
            // Emoticons
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Name = "Emoticons";
            Size = new System.Drawing.Size(413, 135);
            ResumeLayout(false);

        }
        #endregion
    }
}
