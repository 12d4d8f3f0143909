/*
 * Builds an options panel of five tabs for inline image settings, moves values between those tabs'
 * controls and Utils.InlineImages, and turns the controls into INI-style text. The constructor
 * fills the controls with defaults through Reset, LoadCurrent overwrites them from the live
 * settings, and Save reads them back out without writing to Utils.InlineImages. The size field is
 * shown in kilobytes but held and written in bytes, so LoadCurrent and Save convert in opposite
 * directions.
 */
using System;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.InlineImagesTabs;
using Files = ZensaLix.Utils.Files;

// ReSharper disable LocalizableElement

namespace ZensaLix.GUI.OptionPanels {
	internal sealed partial class InlineImages : OptionsControl {
		/// <summary>
		/// Not initialized inline like the other tabs because its constructor takes this panel,
		/// which is only available inside the constructor body.
		/// </summary>
		private readonly InlineImagesTab _inlineImagesTab;
        private readonly InlineImagesWhitelistTab _inlineImagesWhitelistTab = new InlineImagesWhitelistTab();
		private readonly InlineImagesBlacklistTab _inlineImagesBlacklistTab = new InlineImagesBlacklistTab();
		private readonly InlineImagesIncludeTab _inlineImagesIncludeTab = new InlineImagesIncludeTab();
		private readonly InlineImagesExcludeTab _inlineImagesExcludeTab = new InlineImagesExcludeTab();

		internal InlineImages() {
            Dock = DockStyle.Fill;

			InitializeComponent();

			// Created after InitializeComponent, so tabControl1 already exists when the tabs are
			// added below.
			_inlineImagesTab = new InlineImagesTab(this);

			_inlineImagesTab.Text = Language.InlineImages;
			_inlineImagesWhitelistTab.Text = "Whitelist";
			_inlineImagesBlacklistTab.Text = "Blacklist";
			_inlineImagesIncludeTab.Text = "Include";
			_inlineImagesExcludeTab.Text = "Exclude";

			// Tabs appear in the order they are added here.
			tabControl1.Tabs.Add(_inlineImagesTab);
			tabControl1.Tabs.Add(_inlineImagesWhitelistTab);
			tabControl1.Tabs.Add(_inlineImagesBlacklistTab);
			tabControl1.Tabs.Add(_inlineImagesIncludeTab);
			tabControl1.Tabs.Add(_inlineImagesExcludeTab);


			// Replaces the "InlineImages" name set by InitializeComponent.
			Name = "panel35";

			// Runs last, once every tab exists, because Reset writes into all five tabs.
			Reset();
		}

		internal override string Url { get { return "Inline_Images_Options"; } }

		internal InlineImagesWhitelistTab InlineImagesWhitelistTab { get { return _inlineImagesWhitelistTab; } }
		internal InlineImagesBlacklistTab InlineImagesBlacklistTab { get { return _inlineImagesBlacklistTab; } }
		internal InlineImagesIncludeTab InlineImagesIncludeTab { get { return _inlineImagesIncludeTab; } }
		internal InlineImagesExcludeTab InlineImagesExcludeTab { get { return _inlineImagesExcludeTab; } }

		internal override void Reset() {
			_inlineImagesTab.UseTempFolder.Checked = false;
			_inlineImagesTab.UseInlineImages.Checked = false;
			_inlineImagesTab.UseAnimatedGifs.Checked = false;
			// MaxSize is in kilobytes: 2048 here is saved as 2048 * 1024 = 2097152 bytes.
			_inlineImagesTab.MaxCache.Value = 300;
			_inlineImagesTab.MaxSize.Value = 2048;
			_inlineImagesTab.MaxLines.Value = 15;
           _inlineImagesTab.CacheFolder.Text = Utils.Files.FindPath(@".\Cache\Preview");
			_inlineImagesTab.UseProxy.Checked = false;
			// The default whitelist is a single pattern line; Save writes each non-empty line of
			// this box as its own numbered key.
			_inlineImagesWhitelistTab.Whitelist.Text = "/.*\\.(?:jpe?g|gif|png|tiff|ico)$/i";
			_inlineImagesBlacklistTab.Blacklist.Text = string.Empty;
			_inlineImagesIncludeTab.Include.Items.Clear();
			_inlineImagesExcludeTab.Exclude.Items.Clear();
		}

		internal override void LoadCurrent() {
			_inlineImagesTab.UseTempFolder.Checked = Utils.InlineImages.UseTempFolder;
			_inlineImagesTab.UseInlineImages.Checked = Utils.InlineImages.UseInlineImages;
			_inlineImagesTab.UseAnimatedGifs.Checked = Utils.InlineImages.AnimateGifs;
			_inlineImagesTab.MaxCache.Value = Utils.InlineImages.MaxCache;
			// Converts stored bytes to kilobytes with integer division, so a byte count that is
			// not a multiple of 1024 is rounded down, e.g. 1500 bytes shows as 1.
			_inlineImagesTab.MaxSize.Value = (int)(Utils.InlineImages.MaxBytes / 1024);
			_inlineImagesTab.MaxLines.Value = Utils.InlineImages.MaxLines;
            _inlineImagesTab.CacheFolder.Text = Files.FindPath(Utils.InlineImages.CacheFolder);
			_inlineImagesTab.UseProxy.Checked = Utils.InlineImages.UseProxy;

			// Each list entry goes on its own line in the text box, which is the shape Save splits
			// apart again.
			_inlineImagesWhitelistTab.Whitelist.Text = string.Join(Environment.NewLine, Utils.InlineImages.Urls.ToArray());
			_inlineImagesBlacklistTab.Blacklist.Text = string.Join(Environment.NewLine, Utils.InlineImages.BlacklistUrls.ToArray());

			// Cleared first so a repeated load does not append to the items already shown.
			_inlineImagesIncludeTab.Include.Items.Clear();
			_inlineImagesExcludeTab.Exclude.Items.Clear();

			for (int i = 0; i < Utils.InlineImages.ExcludeList.Count; i++)
				_inlineImagesExcludeTab.Exclude.Items.Add(Utils.InlineImages.ExcludeList[i]);

			for (int i = 0; i < Utils.InlineImages.IncludeList.Count; i++)
				_inlineImagesIncludeTab.Include.Items.Add(Utils.InlineImages.IncludeList[i]);
		}

		internal override string Save() {
			var sb = new StringBuilder();

			// Two sections are written: [InlineImages] with the single-value settings, then
			// [InlineImagesUrls] with whitelist and blacklist entries sharing one key sequence.
			sb.Append("[InlineImages]"); sb.Append(Environment.NewLine);

			sb.Append("UseInlineImages="); sb.Append(_inlineImagesTab.UseInlineImages.Checked); sb.Append(Environment.NewLine);
			sb.Append("AnimateInlineImages="); sb.Append(_inlineImagesTab.UseAnimatedGifs.Checked); sb.Append(Environment.NewLine);
			sb.Append("InlineImagesMaxCache="); sb.Append(_inlineImagesTab.MaxCache.Value); sb.Append(Environment.NewLine);
			// Converts the kilobyte field back to bytes, e.g. 15 becomes 15360.
			sb.Append("InlineImagesMaxBytes="); sb.Append(_inlineImagesTab.MaxSize.Value * 1024); sb.Append(Environment.NewLine);
			sb.Append("InlineImagesMaxLines="); sb.Append(_inlineImagesTab.MaxLines.Value); sb.Append(Environment.NewLine);
            sb.Append("InlineImagesUseProxy="); sb.Append(_inlineImagesTab.UseProxy.Checked); sb.Append(Environment.NewLine);
            sb.Append("InlineImagesCacheFolder="); sb.Append(Files.ReplacePath(_inlineImagesTab.CacheFolder.Text)); sb.Append(Environment.NewLine);
			sb.Append("InlineImagesUseTempFolder="); sb.Append(_inlineImagesTab.UseTempFolder.Checked); sb.Append(Environment.NewLine);


			// Every item is followed by '¦', including the last, so items a and b give "a¦b¦"; an
			// empty list leaves the value blank.
			sb.Append("InlineImagesExclude=");
			for (int i = 0; i < _inlineImagesExcludeTab.Exclude.Items.Count; i++) {
				sb.Append(_inlineImagesExcludeTab.Exclude.Items[i]); sb.Append('¦');
			}
			sb.Append(Environment.NewLine);

			sb.Append("InlineImagesInclude=");
			for (int i = 0; i < _inlineImagesIncludeTab.Include.Items.Count; i++) {
				sb.Append(_inlineImagesIncludeTab.Include.Items[i]); sb.Append('¦');
			}
			sb.Append(Environment.NewLine);

			sb.Append(Environment.NewLine);

			sb.Append("[InlineImagesUrls]"); sb.Append(Environment.NewLine);

            // Splitting on the platform newline and on bare "\r" and "\n" accepts any line-ending
            // style; RemoveEmptyEntries drops blank lines before they are numbered.
            var items = _inlineImagesWhitelistTab.Whitelist.Text.Split(new[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			// counter is not reset between the two lists, so keys stay unique across the section:
			// whitelist "a" and "b" plus blacklist "c" give n0=a, n1=b, n2=c,1.
			int counter = 0;

            for (int i = 0; i < items.Length; i++)
            {
                sb.Append("n" + counter + "=" + items[i].Trim());
                sb.Append(Environment.NewLine);
                counter++;
            }


			items = _inlineImagesBlacklistTab.Blacklist.Text.Split(new[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < items.Length; i++)
            {
                // The ",1" suffix is the only thing that sets a blacklist key apart from a
                // whitelist key in the shared sequence.
                sb.Append("n" + counter + "=" + items[i].Trim() + ",1");
                sb.Append(Environment.NewLine);
                counter++;
            }

			sb.Append(Environment.NewLine);

			return sb.ToString();
		}
	}
}
