/*
 * Builds the main inline-image options tab from check boxes, number boxes and a folder box, and
 * hands each control out through a read-only property, so values are loaded and saved outside this
 * class. Its only logic is a CheckedChanged handler that disables the cache folder box while the
 * temp-folder box is checked. The handler runs only when the value changes, so the folder box
 * stays enabled until useTempFolder is first turned on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.InlineImagesTabs
{
    /// <summary>
    /// Main page of the inline image options: limits, cache folder and proxy.
    /// </summary>
    internal class InlineImagesTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useInlineImages;
        private CustomCheckBox useAnimatedGifs;
        private CustomNumeric maxSize;
        private Label maxSizeLabel;
        private CustomNumeric maxCache;
        private Label maxCacheLabel;
        private CustomNumeric maxLines;
        private Label maxLinesLabel;
        private CustomCheckBox useTempFolder;
        private TextBoxFix cacheFolder;
        private Label cacheFolderLabel;
        private CustomCheckBox useProxy;

        /// <summary>
        /// The owning page passes itself in, as it does for the tabs that need it; this tab keeps
        /// nothing of it.
        /// </summary>
        internal InlineImagesTab(InlineImages inlineImages)
        {
            AutoScroll = true;
            // Creates every control, so it must come before the text and suffix settings below.
            InitializeComponent();

            useInlineImages.Text = Language.UseInlineImages;
            useAnimatedGifs.Text = Language.UseAnimatedGifs;
            maxSizeLabel.Text = string.Format("{0}:", Language.MaxFileSize);
            // The suffixes name the units: kilobytes for the file size limit, megabytes for the
            // cache.
            maxSize.Suffix = " KB";
            maxCacheLabel.Text = string.Format("{0}:", Language.MaxFileCacheSize);
            maxCache.Suffix = " MB";
            maxLinesLabel.Text = string.Format("{0}:", Language.MaxNumberOfLines);
            useTempFolder.Text = Language.UseWindowsTempFolder;
            cacheFolderLabel.Text = string.Format("{0}:", Language.CacheFolder);
            useProxy.Text = Language.UseProxy;

            // The cache folder is only used when the temp folder is not.
            useTempFolder.CheckedChanged += (a, b) => cacheFolder.Enabled = !useTempFolder.Checked;
        }

        internal CustomCheckBox UseInlineImages => useInlineImages;
        internal CustomCheckBox UseAnimatedGifs => useAnimatedGifs;
        internal CustomNumeric MaxSize => maxSize;
        internal CustomNumeric MaxCache => maxCache;
        internal CustomNumeric MaxLines => maxLines;
        internal CustomCheckBox UseTempFolder => useTempFolder;
        internal TextBoxFix CacheFolder => cacheFolder;
        internal CustomCheckBox UseProxy => useProxy;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three number boxes accept 0 to 2147483647, the largest int, so any non-negative int
        /// can be entered. Labels sit in column 0 beside their box, and the check boxes span both
        /// columns.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useInlineImages = new CustomCheckBox();
            useAnimatedGifs = new CustomCheckBox();
            maxSize = new CustomNumeric();
            maxSizeLabel = new Label();
            maxCache = new CustomNumeric();
            maxCacheLabel = new Label();
            maxLines = new CustomNumeric();
            maxLinesLabel = new Label();
            useTempFolder = new CustomCheckBox();
            cacheFolder = new TextBoxFix();
            cacheFolderLabel = new Label();
            useProxy = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useInlineImages, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useInlineImages, 2);
            tableLayoutPanel1.Controls.Add(useAnimatedGifs, 0, 1);
            tableLayoutPanel1.SetColumnSpan(useAnimatedGifs, 2);
            tableLayoutPanel1.Controls.Add(maxSizeLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(maxSize, 1, 2);
            tableLayoutPanel1.Controls.Add(maxCacheLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(maxCache, 1, 3);
            tableLayoutPanel1.Controls.Add(maxLinesLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(maxLines, 1, 4);
            tableLayoutPanel1.Controls.Add(useTempFolder, 0, 5);
            tableLayoutPanel1.SetColumnSpan(useTempFolder, 2);
            tableLayoutPanel1.Controls.Add(cacheFolderLabel, 0, 6);
            tableLayoutPanel1.Controls.Add(cacheFolder, 1, 6);
            tableLayoutPanel1.Controls.Add(useProxy, 0, 7);
            tableLayoutPanel1.SetColumnSpan(useProxy, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 8;
            tableLayoutPanel1.TabIndex = 0;

            useInlineImages.AutoSize = true;
            useInlineImages.Name = "useInlineImages";
            useInlineImages.TabIndex = 0;
            useInlineImages.UseVisualStyleBackColor = true;

            useAnimatedGifs.AutoSize = true;
            useAnimatedGifs.Name = "useAnimatedGifs";
            useAnimatedGifs.TabIndex = 1;
            useAnimatedGifs.UseVisualStyleBackColor = true;

            maxSizeLabel.Anchor = AnchorStyles.Left;
            maxSizeLabel.AutoSize = true;
            maxSizeLabel.Name = "maxSizeLabel";
            maxSizeLabel.TabIndex = 2;

            maxSize.Maximum = 2147483647;
            maxSize.Minimum = 0;
            maxSize.Size = new Size(90, 20);
            maxSize.Name = "maxSize";
            maxSize.TabIndex = 3;

            maxCacheLabel.Anchor = AnchorStyles.Left;
            maxCacheLabel.AutoSize = true;
            maxCacheLabel.Name = "maxCacheLabel";
            maxCacheLabel.TabIndex = 4;

            maxCache.Maximum = 2147483647;
            maxCache.Minimum = 0;
            maxCache.Size = new Size(90, 20);
            maxCache.Name = "maxCache";
            maxCache.TabIndex = 5;

            maxLinesLabel.Anchor = AnchorStyles.Left;
            maxLinesLabel.AutoSize = true;
            maxLinesLabel.Name = "maxLinesLabel";
            maxLinesLabel.TabIndex = 6;

            maxLines.Maximum = 2147483647;
            maxLines.Minimum = 0;
            maxLines.Size = new Size(90, 20);
            maxLines.Name = "maxLines";
            maxLines.TabIndex = 7;

            useTempFolder.AutoSize = true;
            useTempFolder.Name = "useTempFolder";
            useTempFolder.TabIndex = 8;
            useTempFolder.UseVisualStyleBackColor = true;

            cacheFolderLabel.Anchor = AnchorStyles.Left;
            cacheFolderLabel.AutoSize = true;
            cacheFolderLabel.Name = "cacheFolderLabel";
            cacheFolderLabel.TabIndex = 9;

            cacheFolder.Size = new Size(260, 20);
            cacheFolder.Name = "cacheFolder";
            cacheFolder.TabIndex = 10;

            useProxy.AutoSize = true;
            useProxy.Name = "useProxy";
            useProxy.TabIndex = 11;
            useProxy.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "InlineImagesTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
