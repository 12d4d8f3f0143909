/*
 * Builds a highlight settings panel from four tabs hosted in one tab control, and moves those
 * settings between the live option stores and the tab controls. Reset puts default values into the
 * controls. LoadCurrent copies the current values from ZensaLix.Utils.Highlights, Options.Options
 * and Options.WindowOptions into them. Save turns the controls back into key=value text under a
 * [Highlight] section and a [HighlightItems] section. The edit tab keeps its own list of highlight
 * items, and LoadCurrent fills it with new item objects, so editing in the panel changes those
 * copies and not the stored items. The constructor must run InitializeComponent before adding
 * tabs, because that call creates the tab control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.OptionPanels.HighlightTabs;
using ZensaLix.IRC.Client;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    internal sealed class Highlights : OptionsControl
    {
        /// <summary>
        /// Created in the constructor rather than here, because its constructor needs this panel as
        /// an argument.
        /// </summary>
        private readonly HighlightTab highlightTab;
        private IContainer components;
        private NewTabControl tabControl1;
        /// <summary>
        /// These three tabs are created with their fields, before the constructor body runs, so
        /// they already exist when the constructor sets their captions and adds them.
        /// </summary>
        private readonly HighlightEditTab highlightEditTab = new HighlightEditTab();
        private readonly HighlightFlashTab highlightFlashTab = new HighlightFlashTab();
        private readonly HighlightIgnoreTab highlightIgnoreTab = new HighlightIgnoreTab();
        
        internal Highlights()
        {
            Dock = DockStyle.Fill;
            Name = "panels3";
            // Creates tabControl1, so this call must come before the Tabs.Add calls below or they
            // would hit a null reference.
            InitializeComponent();

            highlightTab = new HighlightTab(this);
            highlightTab.Text = Language.Highlight;
            highlightEditTab.Text = Language.EditHighlight;
            highlightFlashTab.Text = Language.Flash;
            highlightIgnoreTab.Text = Language.Ignore;

            // Tabs appear in the order they are added: general highlight, edit, flash, ignore.
            tabControl1.Tabs.Add(highlightTab);
            tabControl1.Tabs.Add(highlightEditTab);
            tabControl1.Tabs.Add(highlightFlashTab);
            tabControl1.Tabs.Add(highlightIgnoreTab);
        }

        /// <summary>
        /// Only the three field-initialized tabs are exposed; the general highlight tab stays
        /// private to this panel.
        /// </summary>
        internal HighlightEditTab HighlightEditTab { get { return highlightEditTab; } }
        internal HighlightFlashTab HighlightFlashTab { get { return highlightFlashTab; } }
        internal HighlightIgnoreTab HighlightIgnoreTab { get { return highlightIgnoreTab; } }

        /// <summary>
        /// Passes the mask straight to the edit tab's Open; this panel adds no logic of its own.
        /// </summary>
        internal void Open(string mask)
        {
            highlightEditTab.Open(mask);
        }

        internal override string Url
        {
            get { return "Highlights_Options"; }
        }

        /// <summary>
        /// Restores defaults on every tab, empties the ignore list and leaves exactly one highlight
        /// item, the one from Options.Options.DefaultHighlight.
        /// </summary>
        internal override void Reset()
        {
            highlightTab.Sounds.Checked = true;
            highlightTab.Tips.Checked = true;
            highlightTab.HighWhois.Checked = false;
            highlightTab.PrivWhois.Checked = false;
            highlightTab.AnimateIcon.Checked = false;
            highlightTab.AnimateIconPrivate.Checked = false;
            highlightTab.AnimateIconChannel.Checked = false;
            highlightTab.HighNotice.Checked = false;
            highlightTab.UseHighlight.Checked = true;
            highlightTab.FocusedSound.Checked = false;
            highlightTab.PlayActive.Checked = true;
            highlightTab.FlashWhole.Checked = true;
            highlightIgnoreTab.IgnoreMultiHighlight.Checked = false;
            highlightIgnoreTab.IgnoreMultiHighlightMax.Value = 5;
            highlightIgnoreTab.IgnoreHighlight.Items.Clear();
            highlightFlashTab.FlashIcons.Checked = true;
            highlightFlashTab.FlashText.Checked = false;
            highlightFlashTab.FlashHighlights.Checked = true;
            highlightFlashTab.FlashPrivate.Checked = true;
            highlightFlashTab.FlashChannel.Checked = false;

            // The backing list and the ListBox are both cleared so they stay in step before the
            // single default item is added. UpdateItems then gets -1, the same value LoadCurrent
            // passes for an empty list.
            highlightEditTab.HighlightItems.Clear();
            highlightEditTab.ListBox.Items.Clear();
            highlightEditTab.HighlightItems.Add(Options.Options.DefaultHighlight());
            highlightEditTab.UpdateItems(-1);
        }

        /// <summary>
        /// The type is written as ZensaLix.Utils.Highlights because the bare name Highlights would
        /// resolve to this panel class.
        /// </summary>
        internal override void LoadCurrent()
        {
            highlightTab.Sounds.Checked = ZensaLix.Utils.Highlights.UseHighlightSounds;
            highlightTab.Tips.Checked = ZensaLix.Utils.Highlights.UseHighlightTips;
            highlightTab.UseHighlight.Checked = ZensaLix.Utils.Highlights.UseHighlight;
            highlightTab.HighWhois.Checked = Options.Options.WhoisOnHighlight;
            highlightTab.PrivWhois.Checked = Options.Options.WhoisOnPrivMessage;
            highlightTab.AnimateIcon.Checked = Options.Options.AnimateIcon;
            highlightTab.AnimateIconPrivate.Checked = Options.Options.AnimateIconPrivate;
            highlightTab.AnimateIconChannel.Checked = Options.Options.AnimateIconChannel;
            highlightTab.HighNotice.Checked = ZensaLix.Utils.Highlights.HighShowActive;
            highlightTab.FlashWhole.Checked = ZensaLix.Utils.Highlights.FlashEntireLine;
            highlightTab.FocusedSound.Checked = ZensaLix.Utils.Highlights.FocusedSound;
            highlightTab.PlayActive.Checked = ZensaLix.Utils.Highlights.PlayActiveSound;
            highlightFlashTab.FlashHighlights.Checked = ZensaLix.Utils.Highlights.Flash;
            highlightFlashTab.FlashPrivate.Checked = ZensaLix.Utils.Highlights.FlashPrivate;
            highlightFlashTab.FlashChannel.Checked = ZensaLix.Utils.Highlights.FlashChannel;
            highlightFlashTab.FlashIcons.Checked = Options.WindowOptions.FlashIcons;
            highlightFlashTab.FlashText.Checked = ZensaLix.Utils.Highlights.FlashText;
            highlightIgnoreTab.IgnoreMultiHighlight.Checked = ZensaLix.Utils.Highlights.IgnoreMultiHighlight;
            highlightIgnoreTab.IgnoreMultiHighlightMax.Value = ZensaLix.Utils.Highlights.IgnoreMultiHighlightMax;
            
            // Cleared first so that loading twice does not stack a second copy of the exclude
            // list; entries are added in their stored order.
            highlightIgnoreTab.IgnoreHighlight.Items.Clear();
            for (int i = 0; i < Options.Options.HighlightExcludeList.Count; i++)
                highlightIgnoreTab.IgnoreHighlight.Items.Add(Options.Options.HighlightExcludeList[i]);

            // Both the ListBox and the backing item list are emptied before being refilled from
            // Options.Options.HighlightItems.
            highlightEditTab.ListBox.Items.Clear();
            highlightEditTab.HighlightItems.Clear();
            for (int i = 0; i < Options.Options.HighlightItems.Count; i++)
            {
                HighlightItem item = Options.Options.HighlightItems[i];
                // Each stored item is copied field by field into a new object, so changes made in
                // the edit tab touch only the copy until Save's text is written.
                var highlightItem = new HighlightItem
                {
                    Beep = item.Beep,
                    CaseSensetive = item.CaseSensetive,
                    Color = item.Color,
                    Flash = item.Flash,
                    FlashTimes = item.FlashTimes,
                    HighlightMethod = item.HighlightMethod,
                    Regex = item.Regex,
                    SoundFile = item.SoundFile,
                    Text = item.Text,
                    Tip = item.Tip,
                    TipMessage = item.TipMessage,
                    Command = item.Command,
                    TipTimes = item.TipTimes,
                    RgbColor = item.RgbColor,
                    Network = item.Network,
                    Channel = item.Channel,
                    BackColor = item.BackColor,
                    RgbBackColor = item.RgbBackColor,
                    FontStyle = item.FontStyle
                };
                // The nicks go through ToArray into the new item's own Nicks list, so adding or
                // removing nicks in the panel leaves the stored item's list unchanged.
                highlightItem.Nicks.AddRange(item.Nicks.ToArray());
                highlightEditTab.HighlightItems.Add(highlightItem);
            }
            // Selects the first item when any exist, otherwise -1; for example 3 loaded items give
            // 0 and none give -1.
            highlightEditTab.UpdateItems((highlightEditTab.HighlightItems.Count > 0) ? 0 : -1);
        }

        /// <summary>
        /// Each setting becomes a key=value line, and StringBuilder.Append(bool) writes checkboxes
        /// as True or False. A blank line ends each section.
        /// </summary>
        internal override string Save()
        {
            var str = new System.Text.StringBuilder();
            str.Append("[Highlight]");
            str.Append(Environment.NewLine);

            str.Append("UseHighlight=");
            str.Append(highlightTab.UseHighlight.Checked);
            str.Append(Environment.NewLine);

            str.Append("FlashPrivate=");
            str.Append(highlightFlashTab.FlashPrivate.Checked);
            str.Append(Environment.NewLine);

            str.Append("FlashChannel=");
            str.Append(highlightFlashTab.FlashChannel.Checked);
            str.Append(Environment.NewLine);

            str.Append("FlashHighlights=");
            str.Append(highlightFlashTab.FlashHighlights.Checked);
            str.Append(Environment.NewLine);

            str.Append("FlashWhole=");
            str.Append(highlightTab.FlashWhole.Checked);
            str.Append(Environment.NewLine);

            str.Append("HighFlashTime=");
            str.Append(Environment.NewLine);

            str.Append("HighWhois=");
            str.Append(highlightTab.HighWhois.Checked);
            str.Append(Environment.NewLine);

            str.Append("PrivWhois=");
            str.Append(highlightTab.PrivWhois.Checked);
            str.Append(Environment.NewLine);

            str.Append("AnimateIcon=");
            str.Append(highlightTab.AnimateIcon.Checked);
            str.Append(Environment.NewLine);

            str.Append("AnimateIconPrivate=");
            str.Append(highlightTab.AnimateIconPrivate.Checked);
            str.Append(Environment.NewLine);

            str.Append("AnimateIconChannel=");
            str.Append(highlightTab.AnimateIconChannel.Checked);
            str.Append(Environment.NewLine);

            str.Append("HighNotice=");
            str.Append(highlightTab.HighNotice.Checked);
            str.Append(Environment.NewLine);

            str.Append("FlashIcons=");
            str.Append(highlightFlashTab.FlashIcons.Checked);
            str.Append(Environment.NewLine);

            str.Append("FlashText=");
            str.Append(highlightFlashTab.FlashText.Checked);
            str.Append(Environment.NewLine);

            str.Append("HighlightSounds=");
            str.Append(highlightTab.Sounds.Checked);
            str.Append(Environment.NewLine);

            str.Append("HighlightSoundsFocused=");
            str.Append(highlightTab.FocusedSound.Checked);
            str.Append(Environment.NewLine);

            str.Append("HighlightSoundsActive=");
            str.Append(highlightTab.PlayActive.Checked);
            str.Append(Environment.NewLine);

            str.Append("HighlightTips=");
            str.Append(highlightTab.Tips.Checked);
            str.Append(Environment.NewLine);

            str.Append("IgnoreMultiHighlight=");
            str.Append(highlightIgnoreTab.IgnoreMultiHighlight.Checked);
            str.Append(Environment.NewLine);

            str.Append("IgnoreMultiHighlightMax=");
            str.Append(highlightIgnoreTab.IgnoreMultiHighlightMax.Value);
            str.Append(Environment.NewLine);
            
            // Each exclude entry is trimmed, blank entries are skipped and every kept entry is
            // followed by '¦'. For example "a", "  " and " b " become "a¦b¦", trailing separator
            // included.
            str.Append("HighlightExclude=");
            for (int i = 0; i < highlightIgnoreTab.IgnoreHighlight.Items.Count; i++)
            {
                if (!String.IsNullOrEmpty(highlightIgnoreTab.IgnoreHighlight.Items[i].ToString().Trim()))
                {
                    str.Append(highlightIgnoreTab.IgnoreHighlight.Items[i].ToString().Trim());
                    str.Append('¦');
                }
            }
            str.Append(Environment.NewLine);
            str.Append(Environment.NewLine);

            // HIGHLIGHTS
            str.Append("[HighlightItems]");
            str.Append(Environment.NewLine);

            // Each item becomes one line keyed n0, n1 and so on by its list position, holding 20
            // fields joined by '¦'. The field order is the format itself, so reordering or
            // inserting a field changes what every later position means to any code that splits
            // the line.
            for (int i = 0; i < highlightEditTab.HighlightItems.Count; i++)
            {
                HighlightItem item = highlightEditTab.HighlightItems[i];

                str.Append("n" + i + "=");
                str.Append(item.Text);
                str.Append('¦');
                // Enums are written as their integer values, here and for FontStyle further down.
                str.Append((int)item.HighlightMethod);
                str.Append('¦');
                str.Append(item.Color);
                str.Append('¦');
                str.Append(item.CaseSensetive);
                str.Append('¦');
                str.Append(item.Regex);
                str.Append('¦');
                str.Append(item.Beep);
                str.Append('¦');
                // Unlike the other fields, the sound file path goes through Files.ReplacePath
                // before it is written.
                str.Append(Files.ReplacePath(item.SoundFile));
                str.Append('¦');
                str.Append(item.Flash);
                str.Append('¦');
                str.Append(item.FlashTimes);
                str.Append('¦');
                str.Append(item.Tip);
                str.Append('¦');
                str.Append(item.TipTimes);
                str.Append('¦');
                str.Append(item.TipMessage);
                str.Append('¦');
                str.Append(item.Command);
                str.Append('¦');
                str.Append(item.GetStrRgbColor());
                str.Append('¦');
                str.Append(item.Network);
                str.Append('¦');
                str.Append(item.Channel);
                str.Append('¦');
                // All nicks share one field, joined by commas; for example nicks "a" and "b" give
                // "a,b".
                str.Append(String.Join(",", item.Nicks.ToArray()));
                str.Append('¦');
                str.Append((int)item.FontStyle);
                str.Append('¦');
                str.Append(item.BackColor);
                str.Append('¦');
                // The last field has no trailing '¦'; the line ends right after it.
                str.Append(item.RgbBackColor);
                str.Append(Environment.NewLine);
            }

            str.Append(Environment.NewLine);
            return str.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the tab control over the whole panel. SuspendLayout and ResumeLayout(false) group
        /// the property changes without forcing an immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(413, 206);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Highlights";
            Size = new Size(413, 206);
            ResumeLayout(false);
        }
    }
}
