/*
 * Runs the theme manager window: it lists installed theme files in a tree, loads the selected
 * entry into many private fields and renders a live preview from them. Selecting a node calls
 * ChangeTheme and then LoadTheme, which resets the fields and fills them from defaults, the
 * running settings, a native theme file, or an [mts] theme through LoadMts, then echoes sample
 * lines through a temporary script. ApplyTheme writes those fields into config.ini, unpacking
 * embedded files with ApplyFile, while SaveTheme writes them to a theme file, so a node must be
 * loaded first. The static colour table behind Colors changes with every preview.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Options.Shortcuts;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using Toolbar = ZensaLix.GUI.Controls.Toolbar;
#endregion

namespace ZensaLix.GUI
{
    internal sealed class ThemeManager : FormWindow
    {
        /// <summary>
        /// Command identifiers of the two items CreateMenu adds to the system menu. WndProc
        /// compares the WM_SYSCOMMAND wParam against them, and RemoveMenu searches for Mymenu1 to
        /// find items added by an earlier call.
        /// </summary>
        private const int Mymenu1 = 1000;
        private const int Mymenu2 = 1001;
        /// <summary>
        /// Theme metadata and [mts] keys for the current preview, looked up case-insensitively.
        /// LoadTheme clears it on every load. Native files add name, version, author, website,
        /// email and description, and LoadMts adds the [mts] keys, with scheme keys replacing them.
        /// LoadTheme then adds sample lines for join, part, quit and the other events that are
        /// still missing, and SaveTheme reads the metadata back to fill its dialog.
        /// </summary>
        private readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Themes folder under the configuration directory. It is scanned for installed themes,
        /// opened by Open Folder and, through remotePath, used as the install target.
        /// </summary>
        private readonly string path = Files.Combine(Program.ConfDir, "Themes");
        /// <summary>
        /// Folder that ApplyFile unpacks embedded theme files into. DeleteFile moves nothing
        /// outside it, and ApplyTheme unloads only scripts whose path starts with it, so files a
        /// user placed elsewhere are left alone.
        /// </summary>
        private readonly string cacheFolder = Files.Combine(Files.Combine(Program.ConfDir, "Cache"), "Theme");
        /// <summary>
        /// One-shot timer that clears the status label. Start is called after an apply or reload
        /// message, and the tick handler stops the timer before clearing.
        /// </summary>
        private readonly Timer timer = new Timer();
        /// <summary>
        /// Root folder for scanning, installing and deleting. ThemeManagerShown copies path into
        /// it, and DeleteTheme compares a theme's directory with it to tell a single file from a
        /// theme that owns a subfolder.
        /// </summary>
        private string remotePath = string.Empty;
        /// <summary>
        /// Preview controls. ThemeManagerShown creates them on its first run, so they are null
        /// before the window is first shown, and LoadTheme relies on them existing.
        /// </summary>
        private Editbox editbox;
        /// <summary>
        /// Message prefixes. LoadTheme resets them to defaults and each source overrides them; the
        /// sample lines and ApplyTheme use them exactly as stored.
        /// </summary>
        private String prefixCtcp;
        private String prefixEmote;
        private String prefixSys;
        private String prefixSys2;
        private String prefixUser;
        /// <summary>
        /// Whether the treebar draws icons. It defaults to true and is written under Icons as
        /// TreebarShowIcons.
        /// </summary>
        private bool treebarDrawIcons;
        /// <summary>
        /// Embedded scripts of the selected native theme, read from its [Scripts] section as
        /// name£base64 values. ApplyTheme unpacks and loads each one, and an empty array tells the
        /// apply dialog that the theme has no scripts.
        /// </summary>
        private string[] scripts = new string[0];
        /// <summary>
        /// Which parts the loaded theme provides. The six section flags are reset on every load and
        /// set by the matching section headers of a native file. The colour, font and prefix flags
        /// are reset only for native themes and are set by their keys. ApplyTheme passes all nine
        /// to the apply dialog, and SaveTheme passes the section flags to the save dialog.
        /// </summary>
        private bool hasColors;
        private bool hasFonts;
        private bool hasPrefix;
        private bool hasBackgrounds;
        private bool hasIcons;
        private bool hasNicklistIcons;
        private bool hasNicklistColors;
        private bool hasEmoticons;
        private bool hasSounds;
        /// <summary>
        /// Set by Decompress: true only when the last file it read had to be inflated. LoadTheme
        /// resets it, and SaveTheme passes it to the save dialog.
        /// </summary>
        private bool compressed;
        /// <summary>
        /// Nick colour rules of the preview, exposed through NickColorItems and written as n0, n1
        /// and so on under Nicks.
        /// </summary>
        private List<NickItem> nickColorItems = new List<NickItem>();
        private bool useNickColors;
        private bool useRandomNickcolors;
        private bool useRgbRandomNickcolors;
        private NickItemMethod randomNickItemsMethod;
        private bool entireLine;
        /// <summary>
        /// Fonts for each part of the interface. The Current branch builds them from the running
        /// settings, and ApplyTheme writes their FontItem strings under Fonts.
        /// </summary>
        private FontItem menubarFont;
        private FontItem switchbarFont;
        private FontItem toolbarFont;
        private FontItem statusbarFont;
        private FontItem treebarFont;
        private FontItem tipFont;
        private FontItem serverFont;
        private FontItem channelFont;
        private FontItem otherFont;
        private FontItem channelListFont;
        /// <summary>
        /// Background fields hold an empty string or a name£base64 value from SplitFile. The image
        /// getters, GetImage and ApplyFile split on £ and decode the second part. The channel and
        /// nick list images start empty so their getters work before any load.
        /// </summary>
        private String channelBackgroundImage = String.Empty;
        private String mainBacgroundImage;
        private String menubarBackgroundImage;
        private String toolbarBackgroundImage;
        private String buttonBackgroundImage;
        private String switchbarBackgroundImage;
        private String switchbarButtonsBackgroundImage;
        private String treebarBackgroundImage;
        private String nicklistBackgroundImage = String.Empty;
        private String statusbarBackgroundImage;
        /// <summary>
        /// Layouts, one per background image, written with ImageLayout.ToString and parsed back
        /// through Drawing.GetImageLayout; every load resets them to Stretch.
        /// </summary>
        private ImageLayout channelBackgroundLayout;
        private ImageLayout mainBackgroundLayout;
        private ImageLayout menubarBackgroundLayout;
        private ImageLayout toolbarBackgroundLayout;
        private ImageLayout buttonBackgroundLayout;
        private ImageLayout switchbarBackgroundLayout;
        private ImageLayout switchbarButtonsBackgroundLayout;
        private ImageLayout treebarBackgroundLayout;
        private ImageLayout nicklistBackgroundLayout;
        private ImageLayout statusbarBackgroundLayout;
        /// <summary>
        /// Transparency switches, written under Backgrounds as UseTrans, UseMainTrans and
        /// UseNicklistTrans.
        /// </summary>
        private bool useTransparency;
        private bool useMainTransparency;
        private bool useNicklistTransparency;
        /// <summary>
        /// Icon fields use the same name£base64 form as the backgrounds, so ApplyFile can turn each
        /// into a cached file when the theme is applied.
        /// </summary>
        private String mainIco;
        private String serverIco;
        private String channelIco;
        private String queryIco;
        private String toolIco;
        private String customIco;
        private String folderIco;
        private String notifyIco;
        private String monitorIco;
        private String highlightIco;
        private String treebarDownIco;
        private String treebarRightIco;
        private String scrollToBottomIco;
        private String treebarCloseIco;
        private String lineMarkerIco;
        /// <summary>
        /// Written under [Icons] by SaveTheme; LoadTheme takes it only from the running settings.
        /// </summary>
        private bool favIcons;
        private bool showNicklistIcons;
        /// <summary>
        /// Nick list icon rules whose Icon holds embedded data until ApplyTheme swaps it for a
        /// cache path. NicklistIconsList hides them while showNicklistIcons is false.
        /// </summary>
        private List<NickItem> nicklistIconsList = new List<NickItem>();
        /// <summary>
        /// Emoticons whose ImageKey is the text to match and whose Filename holds name£base64 data;
        /// null until the first load.
        /// </summary>
        private List<ImageItem> emoticons;
        private bool useEmoticons;
        private bool emoticonsCase;
        private bool emoticonsWord;
        /// <summary>
        /// Sound per event. Play 0 means no sound and no file, 1 stores the literal value 1, and 2
        /// means a theme file held in File, as SetSound decodes them.
        /// </summary>
        private Dictionary<SoundEvent, SoundItem> soundEvents;
        /// <summary>
        /// Treebar font weights, one per node kind. They travel together as a ¦-separated
        /// TreebarFontWeight value in the order ws, wc, wp, wt, wpr, wy, wco, who, wv, wn, wf, wow,
        /// wpo, wcu, wno.
        /// </summary>
        private int treebarwcu;
        private int treebarwc; // channels
        private int treebarwco; // channel op
        private int treebarwho; // channel half op
        private int treebarwn; // channel normal
        private int treebarwp; // channel protected
        private int treebarwpr; // channel prefixed
        private int treebarws; // server
        private int treebarwt; // channel with text
        private int treebarwv; // channel voice
        private int treebarwy; // channel you follow
        private int treebarwf; // favourite
        private int treebarwow; // owner
        private int treebarwpo; // protect


        private int treebarwno; // no mode

        /// <summary>
        /// Prefix stripping flags. ApplyTheme writes them with the colours, and native files read
        /// them from the older userliststrip and sidebarstrip keys or from treebarstrip.
        /// </summary>
        private bool treebarStripPrefix;
        private bool stripUserPrefix;
        /// <summary>
        /// Timestamp format using %HH, %ii and %ss tokens; Date.FormatTime applies it for the
        /// preview.
        /// </summary>
        private string timeFormat;
        private TopicBox topicBox;
        private NicklistBox nicklistBox;
        /// <summary>
        /// Written with the colours as WindowsThemeColors and read back with Strings.IsBool.
        /// </summary>
        private bool windowsThemeColors;
        /// <summary>
        /// Static colour table from integer index to Color, shared through the Colors property.
        /// Each load either reinitialises it with ColorOptions.InitColors or replaces it with a
        /// clone of the running colours, so its contents always belong to the last previewed theme.
        /// </summary>
        private static Hashtable colors = new Hashtable();
        /// <summary>
        /// Message colours derived from the colour table and entry 22. They are recomputed after
        /// every change to colors so that the two stay in step.
        /// </summary>
        private static List<Color> messageColors = new List<Color>();
        private FontItem nicklistFont;
        /// <summary>
        /// Nick list font weights. The combined NicklistFontWeight value lists them as W, Y, H, O,
        /// V, U, Ow, Po, which is not the field order here.
        /// </summary>
        private int nicklistH; // h - horizontal
        private int nicklistO; // o - overlap
        private int nicklistU; // u - underHang
        private int nicklistV; // v - vertical line?
        private int nicklistW; // w - width
        private int nicklistY; // y - yHang
        private int nicklistOw;
        private int nicklistPo;
        private bool nicklistYouFollow;
        /// <summary>
        /// Preview switch for timestamps. Default turns it on, and [mts] themes set it from their
        /// TimeStamp key.
        /// </summary>
        private bool useTimestamp;
        /// <summary>
        /// Nick column switch, used only by the preview text view.
        /// </summary>
        private bool useNickColumn;
        /// <summary>
        /// Message, topic box and edit box fonts. The older single font key sets all three to the
        /// same FontItem.
        /// </summary>
        private FontItem msgFont;
        private FontItem topicboxFont;
        private FontItem editboxFont;
        private IContainer components;
        private CustomSplitContainer splitContainer1;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Label label2;
        private Label label1;
        private TopPanel topPanel1;
        private CustomButton button3;
        private CustomButton button2;
        private CustomButton button1;
        private CustomButton button4;
        private Label label3;
        private LinkLabel linkLabel1;
        private CustomButton button5;
        private CustomTreeview2 treeView1;
        private PictureBox pictureBox1;
        private HelpButton helpButton1;

        /// <summary>
        /// Builds the window, wires the handlers, sets the translated texts and restores the saved
        /// placement and splitter position. The tree itself is filled later by ThemeManagerShown,
        /// when the window is shown.
        /// </summary>
        internal ThemeManager()
        {
            // Unless themes are set to show on the desktop, the main form owns this window and it
            // stays out of the taskbar; ToggleDesktop switches the same pair later.
            if (!Options.Options.ThemesDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }

            InitializeComponent();
            // The status label is cleared 3000 ms after each timer.Start.
            timer.Interval = 3000;
            timer.Tick += (a, b) =>
                          {
                              timer.Stop();
                              label3.Text = string.Empty;
                          };
            // The name is the key WindowControl.LoadWindow uses below, and it matches the
            // @thememanager target of the preview script's echo lines.
            Name = "@thememanager";
            // Enter triggers Use Theme and Escape triggers Close.
            AcceptButton = button1;
            CancelButton = button4;

            Icon = Icons.MainIcon;

            // ThemeManagerShown fills the tree and builds the preview each time the window is
            // shown; Reload also calls it directly.
            Shown += ThemeManagerShown;
            linkLabel1.Click += LinkLabel1LinkClicked;

            AllowDrop = true;

            Text = string.Format("{0} - {1}", Constants.AppName, Language.Themes);
            label2.Text = Language.Hereyoucanimport;
            label1.Text = string.Format("{0} {1}", Constants.AppName, Language.Themes);

            button5.Text = Language.Delete;
            linkLabel1.Text = Language.GetMoreThemes;
            button3.Text = Language.InstallNew;
            button4.Text = Language.Close;
            button2.Text = Language.SaveAsFile;
            button1.Text = Language.UseTheme;
            WindowType = WindowType.Custom;
            // The context menu starts empty. ContextMenuStripOnOpening fills it on every opening
            // to match the selected node.
            treeView1.ContextMenuStrip = new CustomContextMenu();
            treeView1.ContextMenuStrip.Opening += ContextMenuStripOnOpening;
            treeView1.OnNodeDoubleClick += TreeView1OnDoubleClick;
            // A second Shown handler copies the main form's top-most state. Because the handle
            // exists by then, the TopMost setter also rebuilds the system menu.
            Shown += (sender, args) => { TopMost = Strings.CheckTopMost(Options.Options.MainForm); };
            topPanel1.Tag = Language.Themes;
            // A failure to convert the main icon is ignored and leaves the picture box empty.
            try
            {
                pictureBox1.Image = Files.IconToImage(Icons.MainIcon);
            }
            catch
            {
            }

            // Restores the saved placement, using the window name followed by | as the key.
            WindowControl.LoadWindow(Name + "|", this);

            // A saved splitter distance that the control rejects is ignored, and the designer
            // value stays.
            try
            {
                splitContainer1.SplitterDistance = Options.Options.LastThemeSplit;
            }
            catch
            {
            }

            SetDarkModeColors();
        }

        /// <summary>
        /// Double-clicking applies the node as the Use Theme button would, but only while that
        /// button is enabled; ChangeTheme disables it for the group nodes and for Current.
        /// </summary>
        private void TreeView1OnDoubleClick(object sender, TreebarEventArgs e)
        {
            if (treeView1.SelectedNode == null || !button1.Enabled)
            {
                return;
            }

            ApplyTheme(sender, e);
        }

        internal TopPanel TopPanel
        {
            get { return topPanel1; }
        }

        /// <summary>
        /// Hides the base TopMost so that a change made after the handle exists rebuilds the system
        /// menu and keeps the on-top check mark right. Before the handle exists only the base value
        /// is set, and OnHandleCreated builds the menu later.
        /// </summary>
        internal bool TopMost
        {
            set
            {
                var created = IsHandleCreated;
                base.TopMost = value;
                if (!created)
                {
                    return;
                }
                CreateMenu();
            }
        }

        internal static Hashtable Colors
        {
            get { return colors; }
        }

        internal static List<Color> MessageColors
        {
            get { return messageColors; }
        }

        internal PictureBox PictureBox
        {
            get { return pictureBox1; }
        }

        /// <summary>
        /// Decodes the channel background from its name£base64 form into a new image on each call.
        /// An empty value, a value without £, or data that fails to decode gives null instead of an
        /// exception.
        /// </summary>
        internal Image ChannelImage
        {
            get
            {
                try
                {
                    var bits = channelBackgroundImage.Split('£');
                    if (bits.Length > 1)
                    {
                        return Image.FromStream(new MemoryStream(Convert.FromBase64String(bits[1])));
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        internal ImageLayout ChannelImageLayout
        {
            get { return channelBackgroundLayout; }
        }

        /// <summary>
        /// Same decoding as ChannelImage, for the nick list background.
        /// </summary>
        internal Image NicklistImage
        {
            get
            {
                try
                {
                    var bits = nicklistBackgroundImage.Split('£');
                    if (bits.Length > 1)
                    {
                        return Image.FromStream(new MemoryStream(Convert.FromBase64String(bits[1])));
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        internal ImageLayout NicklistImageLayout
        {
            get { return nicklistBackgroundLayout; }
        }

        internal List<NickItem> NickColorItems
        {
            get { return nickColorItems; }
        }

        /// <summary>
        /// While icons are switched off, callers get a fresh empty list instead of the stored
        /// rules.
        /// </summary>
        internal List<NickItem> NicklistIconsList
        {
            get { return !showNicklistIcons ? new List<NickItem>() : nicklistIconsList; }
        }

        internal bool ShowNicklistIcons
        {
            get { return showNicklistIcons; }
        }

        internal bool UseNickColors
        {
            get { return useNickColors; }
        }

        /// <summary>
        /// Builds an image item from a name£base64 key, with a fixed aspect and the given line
        /// height. A key without £ gives null. Decode errors are not caught here and reach the
        /// caller.
        /// </summary>
        internal ImageItem GetImage(string imageKey, short lineHeight)
        {
            var bits = imageKey.Split('£');
            if (bits.Length > 1)
            {
                var bitmap = Image.FromStream(new MemoryStream(Convert.FromBase64String(bits[1])));
                return new ImageItem { Image = bitmap, FixedAspect = true, LineHeight = lineHeight };
            }
            return null;
        }

        /// <summary>
        /// When Current is selected, reselecting it through null reruns the AfterSelect handler,
        /// which reloads the running settings into the preview. Otherwise only the preview controls
        /// are redrawn with their present fields.
        /// </summary>
        internal void Repaint()
        {
            if (treeView1.SelectedNode != null &&
                Strings.Compare(treeView1.SelectedNode.Name, Language.Current, true))
            {
                var cNode = treeView1.SelectedNode;
                treeView1.SelectedNode = null;
                treeView1.SelectedNode = cNode;
                return;
            }
            if (topicBox != null)
            {
                topicBox.Invalidate();
            }
            if (editbox != null)
            {
                editbox.Invalidate();
            }
            if (TextView != null)
            {
                TextView.Invalidate();
            }
            if (nicklistBox != null)
            {
                nicklistBox.Invalidate();
            }
        }

        /// <summary>
        /// Flips the top-most state; the TopMost setter then redraws the system menu check marks.
        /// </summary>
        internal void ToggleOnTop()
        {
            TopMost = !Strings.CheckTopMost(this);
        }

        /// <summary>
        /// Flips desktop mode, saves it under Misc, and sets the owner and taskbar presence to
        /// match. CreateMenu runs last so that the desktop item's check mark follows the new Owner.
        /// </summary>
        internal void ToggleDesktop()
        {
            Options.Options.ThemesDesktop = !Options.Options.ThemesDesktop;
            Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
            Owner = Options.Options.ThemesDesktop ? null : Options.Options.MainForm;
            ShowInTaskbar = Options.Options.ThemesDesktop;
            CreateMenu();
        }

        /// <summary>
        /// Writes the loaded preview into config.ini, one group per flag, then reloads the options
        /// and loads the theme scripts. config is read once as a list of lines, and each
        /// Ini.WriteIni or RemIni call returns the updated list, so every call must reassign it.
        /// The list is saved in a single SaveConfig call together with the read error flag. A node
        /// must be selected, because its Tag and Name become the active theme and scheme.
        /// </summary>
        internal void ApplyTheme(bool applyColors, bool applyFonts, bool applyPrefix, bool applyBackgrounds,
                                 bool applyIcons, bool applyNicklistIcons, bool applyNicklistColors,
                                 bool applyEmoticons, bool applySounds, bool applyScripts)
        {
            var readError = false;
            var config = Files.ReadFileInternal(
                Files.Combine(Program.ConfDir, "config.ini"), out readError);

            if (applyColors)
            {
                config = Ini.WriteIni(config, "Nicklist", "NicklistStrip", stripUserPrefix.ToString());
                config = Ini.WriteIni(config, "Nicklist", "NicklistYourPre", nicklistYouFollow.ToString());
                config = Ini.WriteIni(config, "Treebar", "TreebarStrip", treebarStripPrefix.ToString());
                // Colour indices 1 through Count are written as R,G,B when present. For example,
                // an entry at index 5 holding 255,0,0 becomes CONF_color_5=255,0,0.
                for (var i = 1; i < colors.Count + 1; i++)
                {
                    if (colors.ContainsKey(i))
                    {
                        var colorValue = (Color) colors[i];
                        config = Ini.WriteIni(config, "Colors", "CONF_color_" + i,
                                              string.Format("{0},{1},{2}", colorValue.R, colorValue.G, colorValue.B));
                    }
                }
                config = Ini.WriteIni(config, "Colors", "WindowsThemeColors", windowsThemeColors.ToString());
            }

            if (applyFonts)
            {
                config = Ini.WriteIni(config, "Fonts", "Font", msgFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "TopicboxFont", topicboxFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "EditboxFont", editboxFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "MenubarFont", menubarFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "ToolbarFont", toolbarFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "SwitchbarFont", switchbarFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "StatusbarFont", statusbarFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "NicklistFont", nicklistFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "TreebarFont", treebarFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "TipFont", tipFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "MonitorServerFont", serverFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "MonitorChannelFont", channelFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "MonitorOtherFont", otherFont.ToString());
                config = Ini.WriteIni(config, "Fonts", "ChannelListFOnt", channelListFont.ToString());
                // The eight nick list weights in their combined order. LoadTheme accepts this
                // value only when all eight parts are present.
                config = Ini.WriteIni(config, "Fonts", "NicklistFontWeight",
                                      nicklistW + "¦" + nicklistY + "¦" + nicklistH + "¦" + nicklistO + "¦" + nicklistV + "¦" +
                                      nicklistU + "¦" + nicklistOw + "¦" + nicklistPo);
                // Fifteen treebar weights. LoadTheme needs at least thirteen parts and reads the
                // last two only when present.
                config = Ini.WriteIni(config, "Fonts", "TreebarFontWeight",
                                      treebarws +
                                      "¦" +
                                      treebarwc +
                                      "¦" +
                                      treebarwp +
                                      "¦" +
                                      treebarwt +
                                      "¦" + treebarwpr + "¦" + treebarwy + "¦" + treebarwco + "¦" + treebarwho + "¦" +
                                      treebarwv + "¦" + treebarwn + "¦" + treebarwf + "¦" + treebarwow + "¦" + treebarwpo + "¦" + treebarwcu + "¦" + treebarwno);
            }

            if (applyPrefix)
            {
                // Prefixes and the timestamp format are written exactly as stored, including any
                // control characters they contain.
                config = Ini.WriteIni(config, "Messages", "UseTimestamp", useTimestamp.ToString());
                config = Ini.WriteIni(config, "Messages", "Timestamp", timeFormat);
                config = Ini.WriteIni(config, "Messages", "PrefixSys", prefixSys);
                config = Ini.WriteIni(config, "Messages", "PrefixUser", prefixUser);
                config = Ini.WriteIni(config, "Messages", "PrefixCtcp", prefixCtcp);
                config = Ini.WriteIni(config, "Messages", "PrefixEmote", prefixEmote);
            }

            // Cached background files from the previous theme go to the recycle bin first.
            // DeleteFile ignores any path outside the theme cache, so images the user chose
            // elsewhere survive. Each new value is then unpacked by ApplyFile, and an empty field
            // writes an empty path.
            if (applyBackgrounds)
            {
                DeleteFile(Backgrounds.MainBgFile);
                DeleteFile(Backgrounds.ChannelBgFile);
                DeleteFile(Backgrounds.MenubarFile);
                DeleteFile(Backgrounds.ToolbarFile);
                DeleteFile(Backgrounds.ToolbarButtonFile);
                DeleteFile(Backgrounds.SwitchbarFile);
                DeleteFile(Backgrounds.TreebarFile);
                DeleteFile(Backgrounds.NicklistFile);
                DeleteFile(Backgrounds.StatusbarFile);

                config = Ini.WriteIni(config, "Backgrounds", "Backgroundimg", ApplyFile(mainBacgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "Cbackgroundimg", ApplyFile(channelBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "MbBackground", ApplyFile(menubarBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "TbBackground", ApplyFile(toolbarBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "TbbBackground", ApplyFile(buttonBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "CbBackground", ApplyFile(switchbarBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "SwitcbarButtonsBackground", ApplyFile(switchbarButtonsBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "SbBackground", ApplyFile(treebarBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "UlBackground", ApplyFile(nicklistBackgroundImage));
                config = Ini.WriteIni(config, "Backgrounds", "StBackground", ApplyFile(statusbarBackgroundImage));

                // Layouts are written as ImageLayout names such as Stretch or Tile.
                config = Ini.WriteIni(config, "Backgrounds", "Bglayout", channelBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "MainBgLayout", mainBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "MbBgLayout", menubarBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "TbBgLayout", toolbarBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "TbbBgLayout", buttonBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "CbBgLayout", switchbarBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "SwitcbarButtonsLayout", switchbarButtonsBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "SbBgLayout", treebarBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "UlbgLayout", nicklistBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "StBgLayout", statusbarBackgroundLayout.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "UseTrans", useTransparency.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "UseMainTrans", useMainTransparency.ToString());
                config = Ini.WriteIni(config, "Backgrounds", "UseNicklistTrans", useNicklistTransparency.ToString());
            }
            // Icons use the same delete-then-unpack steps as the backgrounds, together with the
            // two icon visibility switches.
            if (applyIcons)
            {
                DeleteFile(Icons.MainIconFile);
                DeleteFile(Icons.ServerConnectedFile);
                DeleteFile(Icons.ChannelIconFile);
                DeleteFile(Icons.PrivIconFile);
                DeleteFile(Icons.ToolIconFile);
                DeleteFile(Icons.CustomIconFile);
                DeleteFile(Icons.FolderIconFile);
                DeleteFile(Icons.NotifyIconFile);
                DeleteFile(Icons.MonitorIconFile);
                DeleteFile(Icons.HighlightIconFile);
                DeleteFile(Icons.TreebarArrowDownFile);
                DeleteFile(Icons.TreebarArrowRightFile);
                DeleteFile(Icons.ScrollToBottomFile);
                DeleteFile(Icons.TreebarCloseIconFile);
                DeleteFile(Icons.LineMarkerIconFile);

                config = Ini.WriteIni(config, "Treebar", "TreebarShowIcons", treebarDrawIcons.ToString());
                config = Ini.WriteIni(config, "Icons", "ShowNicklistIcons", showNicklistIcons.ToString());

                config = Ini.WriteIni(config, "Icons", "MainIcon", ApplyFile(mainIco));
                config = Ini.WriteIni(config, "Icons", "ServerIcon", ApplyFile(serverIco));
                config = Ini.WriteIni(config, "Icons", "ChannelIcon", ApplyFile(channelIco));
                config = Ini.WriteIni(config, "Icons", "PrivIcon", ApplyFile(queryIco));
                config = Ini.WriteIni(config, "Icons", "ToolIcon", ApplyFile(toolIco));
                config = Ini.WriteIni(config, "Icons", "CustomIcon", ApplyFile(customIco));
                config = Ini.WriteIni(config, "Icons", "FolderIcon", ApplyFile(folderIco));
                config = Ini.WriteIni(config, "Icons", "NotifyIcon", ApplyFile(notifyIco));
                config = Ini.WriteIni(config, "Icons", "MonitorIcon", ApplyFile(monitorIco));
                config = Ini.WriteIni(config, "Icons", "HighlightIcon", ApplyFile(highlightIco));
                config = Ini.WriteIni(config, "Icons", "TreebarArrowDownIcon", ApplyFile(treebarDownIco));
                config = Ini.WriteIni(config, "Icons", "TreebarArrowRightIcon", ApplyFile(treebarRightIco));
                config = Ini.WriteIni(config, "Icons", "ScrollToBottomIcon", ApplyFile(scrollToBottomIco));
                config = Ini.WriteIni(config, "Icons", "TreebarCloseIcon", ApplyFile(treebarCloseIco));
                config = Ini.WriteIni(config, "Icons", "LineMarkerIcon", ApplyFile(lineMarkerIco));
            }

            // The cached icons of the running nick icon rules are discarded, the whole
            // NickListIcons section is removed, and every preview rule is rewritten as n0, n1 and
            // so on. ApplyFile replaces each rule's Icon in place, so afterwards the preview list
            // holds cache paths rather than embedded data.
            if (applyNicklistIcons)
            {
                for (var i = 0; i < NicklistIcons.NickIconItems.Count; i++)
                {
                    DeleteFile(NicklistIcons.NickIconItems[i].Icon);
                }
                config = Ini.RemIni(config, "NickListIcons");
                for (var i = 0; i < nicklistIconsList.Count; i++)
                {
                    nicklistIconsList[i].Icon = ApplyFile(nicklistIconsList[i].Icon);
                    config = Ini.WriteIni(config, "NickListIcons", "n" + i,
                        NicklistIcons.BuildNickIconString(nicklistIconsList[i]));
                }
            }

            // Nick colour settings are written, and the Nicks section is dropped before rewriting,
            // so a shorter list leaves no stale n entries behind.
            if (applyNicklistColors)
            {
                config = Ini.WriteIni(config, "NickColors", "UseNickColors", useNickColors.ToString());
                config = Ini.WriteIni(config, "NickColors", "NickColors", useRandomNickcolors.ToString());
                config = Ini.WriteIni(config, "NickColors", "RgbNickColors",
                                      useRgbRandomNickcolors.ToString());
                config = Ini.WriteIni(config, "NickColors", "NickColorsMethod",
                                      randomNickItemsMethod.ToString());
                config = Ini.WriteIni(config, "NickColors", "NickColorsEntireLine",
                                      entireLine.ToString());
                config = Ini.RemIni(config, "Nicks");
                for (var i = 0; i < nickColorItems.Count; i++)
                {
                    config = Ini.WriteIni(config, "Nicks", "n" + i,
                                          NicklistColors.BuildNickColorString(
                                              nickColorItems[i]));
                }
            }

            // Cached emoticon files are discarded and the Emoticons section is rebuilt. Backslash
            // and = in each key are escaped so the key survives the key=value format. For example,
            // the key a=b is written as Emoticon_a\=b, and LoadTheme reverses this.
            if (applyEmoticons)
            {
                for (var i = 0; i < Emoticons.Files.Count; i++)
                {
                    DeleteFile(Emoticons.Files[i].Filename);
                }
                config = Ini.RemIni(config, "Emoticons");
                config = Ini.WriteIni(config, "Emoticons", "UseEmoticons", useEmoticons.ToString());
                config = Ini.WriteIni(config, "Emoticons", "EmoticonsCase", emoticonsCase.ToString());
                config = Ini.WriteIni(config, "Emoticons", "EmoticonsWord", emoticonsWord.ToString());
                for (var i = 0; i < emoticons.Count; i++)
                {
                    config = Ini.WriteIni(config, "Emoticons",
                                          "Emoticon_" + emoticons[i].ImageKey.Replace(@"\", @"\\").Replace("=", "\\="),
                                          ApplyFile(emoticons[i].Filename));
                }
            }

            // Cached sound files of the running settings are discarded. An event with Play 1 is
            // stored as the literal 1. Any other event is unpacked by ApplyFile, which gives an
            // empty value when the event has no embedded file.
            if (applySounds)
            {
                foreach (var sound in SoundOptions.SoundEvents.Keys)
                {
                    DeleteFile(SoundOptions.SoundEvents[sound].File);
                }
                foreach (var sound in soundEvents.Keys)
                {
                    config = Ini.WriteIni(config, "Sounds", "Sounds_" + sound,
                                          soundEvents[sound].Play == 1
                                              ? "1"
                                              : ApplyFile(soundEvents[sound].File));
                }
            }

            if (applyScripts)
            {
                // The loaded script list is copied first, so the loop walks a snapshot while
                // unloading changes the live list, and Contains skips entries already gone. Only
                // scripts inside the theme cache are unloaded and sent to the recycle bin.
                var scriptsLoaded = new string[Scripting.LoadedScripts.Count];
                Scripting.LoadedScripts.CopyTo(scriptsLoaded);
                for (int i = 0; i < scriptsLoaded.Length; i++)
                {
                    var script = scriptsLoaded[i];
                    if (!Scripting.LoadedScripts.Contains(script) || !script.StartsWith(cacheFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    Scripting.ExecuteAlias("/!.unload -rs " + script, WindowControl.SelectedWindow, null, 0, false, false, false);
                    DeleteFile(script);
                }
            }

            // Records the selection as the active theme. Tag holds the theme file path; it is
            // unset for Default and Current, which gives an empty theme. Name is the scheme, which
            // for an [mts] scheme node is its Scheme key.
            Options.Options.Theme = treeView1.SelectedNode.Tag != null ? treeView1.SelectedNode.Tag.ToString() : string.Empty;
            Options.Options.ThemeScheme = treeView1.SelectedNode.Name;

            config = Ini.WriteIni(config, "Misc", "Theme", Files.ReplacePath(Options.Options.Theme));
            config = Ini.WriteIni(config, "Misc", "Scheme", Options.Options.ThemeScheme);

            // Everything is saved before any theme file is parsed, so LoadConfig below reads the
            // new values.
            Files.SaveConfig(string.Join(Environment.NewLine, config.ToArray()), readError);

            // The [mts] cache is cleared. For [mts] selections the theme file is then parsed, and
            // a ThemeCache.ini in the same folder is loaded as a script when it exists.
            MtsThemes.RemoveCache();

            // True for a theme node directly under the [mts] group, or for a scheme node one level
            // below one.
            if (treeView1.SelectedNode.Parent == treeView1.Nodes[Language.MTSThemes] ||
                treeView1.Nodes[Language.MTSThemes].Nodes.Contains(treeView1.SelectedNode.Parent))
            {
                if (treeView1.SelectedNode.Tag != null)
                {
                    var themeFile = treeView1.SelectedNode.Tag.ToString();
                    if (!string.IsNullOrEmpty(themeFile) && File.Exists(themeFile))
                    {
                        MtsThemes.Parse(themeFile, treeView1.SelectedNode.Name);
                        var dir = Path.GetDirectoryName(treeView1.SelectedNode.Tag.ToString());
                        if (string.IsNullOrEmpty(dir))
                        {
                            return;
                        }
                        var cacheFile = Files.Combine(dir, "ThemeCache.ini");
                        if (File.Exists(cacheFile))
                        {
                            Scripting.ExecuteAlias("/!.load -rs " + cacheFile, WindowControl.SelectedWindow, null, 0, false, false, false);
                        }
                    }
                }
            }

            // Reloads every option from the saved config so the running program adopts the new
            // values.
            Options.Options.LoadConfig();

            // Theme scripts are unpacked into the cache and loaded after the reload, with one load
            // command each.
            if (applyScripts)
            {
                for (int i = 0; i < scripts.Length; i++)
                {
                    Scripting.ExecuteAlias("/!.load -rs " + ApplyFile(scripts[i]), WindowControl.SelectedWindow, null, 0, false, false, false);
                }
            }

            // The confirmation stays for three seconds until the timer clears it.
            label3.Text = Language.ThemeWasApplied;
            timer.Start();
        }

        /// <summary>
        /// Writes the preview fields to a theme file: the native header, a [Theme] section with
        /// metadata, then the parts chosen by the flags. Colours, fonts and prefixes go under
        /// [Theme] as keys. Backgrounds, icons, nick icons, nick colours, emoticons, sounds and
        /// scripts get their own sections. Stored name£base64 values are written unchanged, so the
        /// file carries its own images and sounds. Any exception shows an error box, and only a
        /// successful write reloads the list.
        /// </summary>
        internal void SaveTheme(string filename, bool compress, bool saveColors, bool saveFonts, bool savePrefix,
                                bool saveBackgrounds, bool saveIcons, bool saveNicklistIcons, bool saveNickColors,
                                bool saveEmoticons, bool saveSounds, string[] scripts, string name, string version,
                                string author, string website, string email, string description)
        {
            var result = false;
            try
            {
                var sb = new StringBuilder();

                // ScanThemeFiles, Decompress and InstallTheme recognise a native theme by this
                // first line.
                sb.Append("#ZensaLix Theme");
                sb.Append(Environment.NewLine);
                sb.Append("#v2.0");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append("[Theme]");
                sb.Append(Environment.NewLine);
                sb.Append("ThemeName=");
                sb.Append(name);
                sb.Append(Environment.NewLine);
                sb.Append("ThemeVersion=");
                sb.Append(version);
                sb.Append(Environment.NewLine);
                sb.Append("ThemeAuthor=");
                sb.Append(author);
                sb.Append(Environment.NewLine);
                sb.Append("ThemeWebsite=");
                sb.Append(website);
                sb.Append(Environment.NewLine);
                sb.Append("ThemeEmail=");
                sb.Append(email);
                sb.Append(Environment.NewLine);
                sb.Append("ThemeDescription=");
                sb.Append(description);
                sb.Append(Environment.NewLine);

                if (saveColors)
                {
                    // Colours use the same walk over indices 1 through Count as ApplyTheme, with
                    // the CONF_ prefix that LoadTheme strips again.
                    for (var i = 1; i < colors.Count + 1; i++)
                    {
                        if (colors.ContainsKey(i))
                        {
                            var color = (Color) colors[i];
                            sb.Append(string.Format("CONF_color_{0}={1},{2},{3}{4}", i, color.R, color.G,
                                                    color.B, Environment.NewLine));
                        }
                    }
                    sb.Append("CONF_userliststrip=");
                    sb.Append(stripUserPrefix);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_userlistyourpre=");
                    sb.Append(nicklistYouFollow);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarstrip=");
                    sb.Append(treebarStripPrefix);
                    sb.Append(Environment.NewLine);
                    sb.Append("WindowsThemeColors=");
                    sb.Append(windowsThemeColors);
                    sb.Append(Environment.NewLine);
                }

                if (saveFonts)
                {
                    // CONF_font holds the name and size only. LoadTheme reads lines in order, so
                    // the full MessageFont, TopicboxFont and EditboxFont values written further
                    // down override what CONF_font set.
                    sb.Append("CONF_font=");
                    sb.Append(msgFont.Name);
                    sb.Append(' ');
                    sb.Append(msgFont.Size);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_userlistfont=");
                    sb.Append(nicklistFont.Name);
                    sb.Append(' ');
                    sb.Append(nicklistFont.Size);
                    sb.Append(Environment.NewLine);
                    // The separate weight keys cover only six nick list weights; Ow and Po travel
                    // only in NicklistFontWeight.
                    sb.Append("CONF_userlistprew=");
                    sb.Append(nicklistW);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_userlistprey=");
                    sb.Append(nicklistY);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_userlistpreu=");
                    sb.Append(nicklistU);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_userlistpreo=");
                    sb.Append(nicklistO);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_userlistpreh=");
                    sb.Append(nicklistH);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_userlistprev=");
                    sb.Append(nicklistV);
                    sb.Append(Environment.NewLine);
                    // Likewise, only ten treebar weights have separate keys; wf, wow, wpo, wcu and
                    // wno need TreebarFontWeight.
                    sb.Append("CONF_sidebarfontws=");
                    sb.Append(treebarws);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwc=");
                    sb.Append(treebarwc);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwp=");
                    sb.Append(treebarwp);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwt=");
                    sb.Append(treebarwt);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwpr=");
                    sb.Append(treebarwpr);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwy=");
                    sb.Append(treebarwy);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwco=");
                    sb.Append(treebarwco);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwho=");
                    sb.Append(treebarwho);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwv=");
                    sb.Append(treebarwv);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfontwn=");
                    sb.Append(treebarwn);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_sidebarfont=");
                    sb.Append(treebarFont.Name);
                    sb.Append(' ');
                    sb.Append(treebarFont.Size);
                    sb.Append(Environment.NewLine);
                    sb.Append("NicklistFontWeight=");
                    sb.Append(nicklistW + "¦" + nicklistY + "¦" + nicklistH + "¦" + nicklistO + "¦" + nicklistV +
                              "¦" + nicklistU + "¦" + nicklistOw + "¦" + nicklistPo);
                    sb.Append(Environment.NewLine);
                    sb.Append("TreebarFontWeight=");
                    sb.Append(treebarws +
                                      "¦" +
                                      treebarwc +
                                      "¦" +
                                      treebarwp +
                                      "¦" +
                                      treebarwt +
                                      "¦" + treebarwpr + "¦" + treebarwy + "¦" + treebarwco + "¦" + treebarwho + "¦" +
                                      treebarwv + "¦" + treebarwn + "¦" + treebarwf + "¦" + treebarwow + "¦" + treebarwpo + "¦" + treebarwcu + "¦" + treebarwno);
                    sb.Append(Environment.NewLine);
                    sb.Append("MessageFont=");
                    sb.Append(msgFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("TopicboxFont=");
                    sb.Append(topicboxFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("EditboxFont=");
                    sb.Append(editboxFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("MenubarFont=");
                    sb.Append(menubarFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("ChannelListFont=");
                    sb.Append(channelListFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("ToolbarFont=");
                    sb.Append(toolbarFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("SwitchbarFont=");
                    sb.Append(switchbarFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("StatusbarFont=");
                    sb.Append(statusbarFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("NicklistFont=");
                    sb.Append(nicklistFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("TreebarFont=");
                    sb.Append(treebarFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("TipFont=");
                    sb.Append(tipFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("MonitorServerFont=");
                    sb.Append(serverFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("MonitorChannelFont=");
                    sb.Append(channelFont.ToString());
                    sb.Append(Environment.NewLine);
                    sb.Append("MonitorOtherFont=");
                    sb.Append(otherFont.ToString());
                    sb.Append(Environment.NewLine);
                }

                if (savePrefix)
                {
                    // Prefix keys set hasPrefix when loaded back, so a file saved with prefixes
                    // offers them on apply.
                    sb.Append("CONF_usetimestamp=");
                    sb.Append(useTimestamp);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_timestamp=");
                    sb.Append(timeFormat);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_prefixsys=");
                    sb.Append(prefixSys);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_prefixuser=");
                    sb.Append(prefixUser);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_prefixctcp=");
                    sb.Append(prefixCtcp);
                    sb.Append(Environment.NewLine);
                    sb.Append("CONF_prefixemote=");
                    sb.Append(prefixEmote);
                    sb.Append(Environment.NewLine);
                }

                // Backgrounds get their own section, whose header sets hasBackgrounds on load.
                // Each value is still in name£base64 form and so embeds the image.
                if (saveBackgrounds)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("[Backgrounds]");
                    sb.Append(Environment.NewLine);
                    sb.Append("Backgroundimg=");
                    sb.Append(mainBacgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("Cbackgroundimg=");
                    sb.Append(channelBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("MbBackground=");
                    sb.Append(menubarBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("TbBackground=");
                    sb.Append(toolbarBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("TbbBackground=");
                    sb.Append(buttonBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("CbBackground=");
                    sb.Append(switchbarBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("SwitcbarButtonsBackground=");
                    sb.Append(switchbarButtonsBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("SbBackground=");
                    sb.Append(treebarBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("UlBackground=");
                    sb.Append(nicklistBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("StBackground=");
                    sb.Append(statusbarBackgroundImage);
                    sb.Append(Environment.NewLine);
                    sb.Append("Bglayout=");
                    sb.Append(channelBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("MainBgLayout=");
                    sb.Append(mainBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("MbBgLayout=");
                    sb.Append(menubarBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("TbBgLayout=");
                    sb.Append(toolbarBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("TbbBgLayout=");
                    sb.Append(buttonBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("SwitcbarButtonsLayout=");
                    sb.Append(switchbarButtonsBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("CbBgLayout=");
                    sb.Append(switchbarBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("SbBgLayout=");
                    sb.Append(treebarBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("UlbgLayout=");
                    sb.Append(nicklistBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("StBgLayout=");
                    sb.Append(statusbarBackgroundLayout);
                    sb.Append(Environment.NewLine);
                    sb.Append("UseTrans=");
                    sb.Append(useTransparency);
                    sb.Append(Environment.NewLine);
                    sb.Append("UseMainTrans=");
                    sb.Append(useMainTransparency);
                    sb.Append(Environment.NewLine);
                    sb.Append("UseNicklistTrans=");
                    sb.Append(useNicklistTransparency);
                    sb.Append(Environment.NewLine);
                }

                // The [Icons] header sets hasIcons when the file is loaded back.
                if (saveIcons)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("[Icons]");
                    sb.Append(Environment.NewLine);
                    sb.Append("TreebarShowIcons=");
                    sb.Append(treebarDrawIcons);
                    sb.Append(Environment.NewLine);
                    sb.Append("MainIcon=");
                    sb.Append(mainIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("ServerIcon=");
                    sb.Append(serverIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("ChannelIcon=");
                    sb.Append(channelIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("PrivIcon=");
                    sb.Append(queryIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("ToolIcon=");
                    sb.Append(toolIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("CustomIcon=");
                    sb.Append(customIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("FolderIcon=");
                    sb.Append(folderIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("NotifyIcon=");
                    sb.Append(notifyIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("MonitorIcon=");
                    sb.Append(monitorIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("HighlightIcon=");
                    sb.Append(highlightIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("TreebarArrowDownIcon=");
                    sb.Append(treebarDownIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("TreebarArrowRightIcon=");
                    sb.Append(treebarRightIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("ScrollToBottomIcon=");
                    sb.Append(scrollToBottomIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("TreebarCloseIcon=");
                    sb.Append(treebarCloseIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("LineMarkerIcon=");
                    sb.Append(lineMarkerIco);
                    sb.Append(Environment.NewLine);
                    sb.Append("FavIcons=");
                    sb.Append(favIcons);
                    sb.Append(Environment.NewLine);
                    sb.Append("ShowNicklistIcons=");
                    sb.Append(showNicklistIcons);
                    sb.Append(Environment.NewLine);
                }

                // Each nick icon rule is written with BuildNickIconString. LoadTheme splits it on
                // ¦ and keeps only records with at least seven fields.
                if (saveNicklistIcons)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("[NickListIcons]");
                    sb.Append(Environment.NewLine);
                    for (int i = 0; i < nicklistIconsList.Count; i++)
                    {
                        sb.Append("n");
                        sb.Append(i);
                        sb.Append("=");
                        sb.Append(NicklistIcons.BuildNickIconString(nicklistIconsList[i]));
                        sb.Append(Environment.NewLine);
                    }
                }

                // Both the [NickColors] and [Nicks] headers set hasNicklistColors when loaded
                // back.
                if (saveNickColors)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("[NickColors]");
                    sb.Append(Environment.NewLine);
                    sb.Append("UseNickColors=");
                    sb.Append(useNickColors);
                    sb.Append(Environment.NewLine);
                    sb.Append("NickColors=");
                    sb.Append(useRandomNickcolors);
                    sb.Append(Environment.NewLine);
                    sb.Append("RgbNickColors=");
                    sb.Append(useRgbRandomNickcolors);
                    sb.Append(Environment.NewLine);
                    sb.Append("NickColorsMethod=");
                    sb.Append(randomNickItemsMethod);
                    sb.Append(Environment.NewLine);
                    sb.Append("NickColorsEntireLine=");
                    sb.Append(entireLine);
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                    sb.Append("[Nicks]");
                    sb.Append(Environment.NewLine);
                    for (int i = 0; i < nickColorItems.Count; i++)
                    {
                        sb.Append("n");
                        sb.Append(i);
                        sb.Append("=");
                        sb.Append(NicklistColors.BuildNickColorString(nickColorItems[i]));
                        sb.Append(Environment.NewLine);
                    }
                }

                if (saveEmoticons)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("[Emoticons]");
                    sb.Append(Environment.NewLine);
                    sb.Append("UseEmoticons=");
                    sb.Append(useEmoticons);
                    sb.Append(Environment.NewLine);
                    sb.Append("EmoticonsCase=");
                    sb.Append(emoticonsCase);
                    sb.Append(Environment.NewLine);
                    sb.Append("EmoticonsWord=");
                    sb.Append(emoticonsWord);
                    sb.Append(Environment.NewLine);
                    // Keys are escaped as in ApplyTheme, and the values stay in name£base64 form.
                    foreach (var emoticon in emoticons)
                    {
                        sb.Append("Emoticon_");
                        sb.Append(emoticon.ImageKey.Replace(@"\", @"\\").Replace("=", "\\="));
                        sb.Append("=");
                        sb.Append(emoticon.Filename);
                        sb.Append(Environment.NewLine);
                    }
                }

                if (saveSounds)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("[Sounds]");
                    sb.Append(Environment.NewLine);
                    // Keys are lower-cased event names such as Sounds_connect. Play 1 writes 1,
                    // and Play 2 writes the stored file when there is one. Anything else leaves
                    // the value empty, which SetSound reads back as no sound.
                    foreach (var sound in soundEvents.Keys)
                    {
                        sb.Append("Sounds_" + sound.ToString().ToLower() + "=");
                        if (soundEvents[sound].Play == 1)
                        {
                            sb.Append(1);
                        }
                        else if (soundEvents[sound].Play == 2 && !string.IsNullOrEmpty(soundEvents[sound].File))
                        {
                            sb.Append(soundEvents[sound].File);
                        }
                        sb.Append(Environment.NewLine);
                    }
                }

                // This is the method's scripts parameter, which hides the field. Its entries are
                // file paths, embedded here by SplitFile, and a missing file becomes an empty
                // value.
                if (scripts.Length != 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("[Scripts]");
                    sb.Append(Environment.NewLine);
                    for (var i = 0; i < scripts.Length; i++)
                    {
                        sb.Append("n" + i + "=");
                        sb.Append(SplitFile(scripts[i]));
                        sb.Append(Environment.NewLine);
                    }
                }
                // The file is written without a byte order mark, then passed by name to
                // TextNumbers.Compress when compress is set.
                Files.WriteFileNoBom(filename, sb.ToString(), true);
                if (compress)
                {
                    TextNumbers.Compress(new List<string> { filename }, null, 0);
                }
                result = true;
            }
            catch (Exception e)
            {
                RtlAwareBox.Show(this, Language.Error, string.Format(Language.ThereWasAnErrorSaving, e.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Reload rebuilds the tree so a new file appears, reselecting the current node by
            // name.
            if (result)
            {
                Reload(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Embeds a file as its name, a £ and its base64 content, the form that theme fields store.
        /// An empty path, a missing file or a read failure all give an empty string, so a field
        /// never holds a partial value. A path ending in bg.png gives a value starting with
        /// bg.png£.
        /// </summary>
        private static string SplitFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return string.Empty;
            }
            try
            {
                if (File.Exists(filename))
                {
                    return Path.GetFileName(filename) + "£" + Files.FileToBased64(filename);
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends a cached file to the recycle bin rather than deleting it outright. Any failure is
        /// ignored, so one locked file does not stop an apply.
        /// </summary>
        private void DeleteFile(string file)
        {
            if (!file.StartsWith(cacheFolder, StringComparison.OrdinalIgnoreCase))
            {
                //never delete non cache files
                return;
            }
            try
            {
                if (File.Exists(file))
                {
                    FileOperation.MoveToRecycleBin(file);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the lines of a theme file, plain or deflate-compressed. The file is first read
        /// as text, and if any line starts with the native header or [mts], those lines are
        /// returned. Otherwise the raw bytes are inflated and decoded as UTF-8 line by line, and
        /// compressed is set. If inflating throws, the text lines read first are returned and
        /// compressed stays false, so the flag reflects only the latest call.
        /// </summary>
        private List<string> Decompress(string filename)
        {
            compressed = false;
            var lines = new List<string>();
            //check for a none compressed file first
            var data = Files.ReadFile(filename);
            for (int i = 0; i < data.Count; i++)
            {
                string line = data[i];
                if (line.StartsWith("#ZensaLix Theme", StringComparison.OrdinalIgnoreCase) ||
                    line.StartsWith("[mts]", StringComparison.OrdinalIgnoreCase))
                {
                    return data;
                }
            }
            try
            {
                using (var fileToDecompressAsStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var decompressedStream = new MemoryStream())
                    {
                        using (var decompressionStream = new DeflateStream(fileToDecompressAsStream, CompressionMode.Decompress, false))
                        {
                            // Inflates 4096 bytes at a time until Read returns 0.
                            var tempBuffer = new byte[4096];
                            int bytesRead;
                            while ((bytesRead = decompressionStream.Read(tempBuffer, 0, tempBuffer.Length)) > 0)
                            {
                                decompressedStream.Write(tempBuffer, 0, bytesRead);
                            }
                        }
                        // Rewinds the buffer so the reader starts at the first inflated byte.
                        decompressedStream.Seek(0, SeekOrigin.Begin);
                        // Decode the decompressed data as UTF8
                        using (var sr = new StreamReader(decompressedStream, Encoding.UTF8))
                        {
                            // Peek returns -1 at the end of the buffer, which ends the loop after
                            // the last line.
                            while (sr.Peek() >= 0)
                            {
                                var line = sr.ReadLine();
                                if (line != null)
                                {
                                    lines.Add(line);
                                }
                            }
                        }
                    }
                }
                compressed = true;
            }
            catch
            {
                return data;
            }
            return lines;
        }

        /// <summary>
        /// Rebuilds the tree's context menu on every opening. Use and Save appear for all but the
        /// two group nodes, Open Folder for all but Default and Current, and Delete only for
        /// installed themes. Reload is always present, even with nothing selected. Rename is added
        /// but hidden.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            // Cancel is reset to false so that the rebuilt items are always shown.
            e.Cancel = false;
            treeView1.ContextMenuStrip.Items.Clear();
            var items = new List<ToolStripItem>();
            CustomMenuItem item;

            if (treeView1.SelectedNode != null)
            {
                if (treeView1.SelectedNode != treeView1.Nodes[Language.ZensaLixThemes] &&
                    treeView1.SelectedNode != treeView1.Nodes[Language.MTSThemes])
                {
                    item = new CustomMenuItem {Text = Language.UseTheme};
                    item.Click += ApplyTheme;
                    items.Add(item);
                    items.Add(new ToolStripSeparator());
                    item = new CustomMenuItem {Text = Language.SaveAsFile};
                    item.Click += SaveTheme;
                    items.Add(item);
                    item = new CustomMenuItem {Text = Language.Rename};
                    item.Click += Rename;
                    item.Visible = false;
                    items.Add(item);
                }
                if (treeView1.SelectedNode != treeView1.Nodes[Language.Default] &&
                    treeView1.SelectedNode != treeView1.Nodes[Language.Current])
                {
                    // A separator is needed only when Use and Save were added above it.
                    if (treeView1.SelectedNode != treeView1.Nodes[Language.ZensaLixThemes] &&
                        treeView1.SelectedNode != treeView1.Nodes[Language.MTSThemes])
                    {
                        items.Add(new ToolStripSeparator());
                    }
                    item = new CustomMenuItem {Text = Language.OpenFolder};
                    item.Click += OpenFolder;
                    items.Add(item);
                }
                if (treeView1.SelectedNode != treeView1.Nodes[Language.Default] &&
                    treeView1.SelectedNode != treeView1.Nodes[Language.Current] &&
                    treeView1.SelectedNode != treeView1.Nodes[Language.ZensaLixThemes] &&
                    treeView1.SelectedNode != treeView1.Nodes[Language.MTSThemes])
                {
                    items.Add(new ToolStripSeparator());
                    item = new CustomMenuItem {Text = Language.Delete};
                    item.Click += DeleteTheme;
                    items.Add(item);
                }
                // A separator sets Reload apart from the node-specific items.
                items.Add(new ToolStripSeparator());
            }

            item = new CustomMenuItem {Text = Language.Reload};
            item.Click += Reload;
            items.Add(item);

            treeView1.ContextMenuStrip.Items.AddRange(items.ToArray());
        }

        /// <summary>
        /// Rebuilds the tree through ThemeManagerShown and reselects the previous node by Name,
        /// searching top-level nodes, then theme nodes, then [mts] scheme nodes, and expanding
        /// parents so the node shows. Scheme names repeat across [mts] themes, so a scheme node is
        /// matched under the first theme in tree order that has that name. With nothing selected,
        /// Default is sought.
        /// </summary>
        private void Reload(object sender, EventArgs e)
        {
            timer.Stop();
            label3.Text = string.Empty;
            string selectedNode = treeView1.SelectedNode != null ? treeView1.SelectedNode.Name : Language.Default;
            // ThemeManagerShown may already have selected the saved theme; the search below then
            // overrides that with the node chosen before.
            ThemeManagerShown(this, EventArgs.Empty);
            label3.Text = Language.ThemesListWasReloaded;
            timer.Start();
            if (treeView1.Nodes.ContainsKey(selectedNode))
            {
                treeView1.SelectedNode = treeView1.Nodes[selectedNode];
            }
            else
            {
                for (var i = 0; i < treeView1.Nodes.Count; i++)
                {
                    if (treeView1.Nodes[i].Nodes.ContainsKey(selectedNode))
                    {
                        treeView1.SelectedNode = treeView1.Nodes[i].Nodes[selectedNode];
                        treeView1.Nodes[i].Expand();
                        return;
                    }
                    for (var j = 0; j < treeView1.Nodes[i].Nodes.Count; j++)
                    {
                        if (treeView1.Nodes[i].Nodes[j].Nodes.ContainsKey(selectedNode))
                        {
                            treeView1.SelectedNode = treeView1.Nodes[i].Nodes[j].Nodes[selectedNode];
                            treeView1.Nodes[i].Expand();
                            treeView1.Nodes[i].Nodes[j].Expand();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the node's theme file in Explorer when the Tag names an existing file, and
        /// otherwise opens the Themes folder. Failures to start either are ignored.
        /// </summary>
        private void OpenFolder(object sender, EventArgs e)
        {
            var node = treeView1.SelectedNode;

            if (node == null)
            {
                return;
            }

            var file = node.Tag != null ? node.Tag.ToString() : string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    Process.Start("Explorer", "/select," + file);
                }
                else if (System.IO.Directory.Exists(path))
                {
                    Process.Start(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds the tree and preview. ChangeTheme is detached while nodes are cleared and
        /// added, so no load runs on a half-built tree. It is reattached before the saved theme is
        /// selected, so that selection loads the preview. The four fixed nodes use the same
        /// localised string as Name and Text, and other methods find them by that Name.
        /// </summary>
        private void ThemeManagerShown(object sender, EventArgs e)
        {
            treeView1.AfterSelect -= ChangeTheme;
            treeView1.Nodes.Clear();

            var nodeDefault = new TreebarNode();
            var nodeCurrent = new TreebarNode();
            var zensaLixNode = new TreebarNode();
            var mtsNode = new TreebarNode();
            nodeDefault.Name = Language.Default;
            nodeDefault.Text = Language.Default;
            nodeCurrent.Name = Language.Current;
            nodeCurrent.Text = Language.Current;
            zensaLixNode.Name = Language.ZensaLixThemes;
            zensaLixNode.FontStyle = FontStyle.Bold;
            zensaLixNode.Text = Language.ZensaLixThemes;
            mtsNode.Name = Language.MTSThemes;
            mtsNode.FontStyle = FontStyle.Bold;
            mtsNode.Text = Language.MTSThemes;
            treeView1.Nodes.AddRange(new[]
                                         {
                                             nodeDefault,
                                             nodeCurrent,
                                             zensaLixNode,
                                             mtsNode
                                         });

            // Resets the shared colour table to defaults before any preview is loaded.
            ColorOptions.InitColors(colors);
            messageColors = Messages.ExtractMessageColors(colors, (Color) colors[22],
                                                          ColorOptions.UseRgbColors);

            remotePath = path;
            // Panel2 holds only the intro panel until the first run, so the preview controls are
            // created once and reused on later calls.
            if (splitContainer1.Panel2.Controls.Count == 1)
            {
                nicklistBox = new NicklistBox(this);
                nicklistBox.TabStop = false;
                nicklistBox.Dock = DockStyle.Right;
                nicklistBox.Visible = false;
                topicBox = new TopicBox(null);
                topicBox.Visible = false;
                topicBox.TabIndex = 43;
                topicBox.TabStop = false;
                editbox = new Editbox(this);
                editbox.EditboxLines = 0;
                editbox.Visible = false;
                editbox.TabIndex = 2;
                editbox.AcceptsTab = false;
                editbox.ReadOnly = true;
                TextView = new TextView(TextView.TextViewType.IsTheme, this);
                TextView.TabStop = false;
                TextView.Dock = DockStyle.Fill;
                TextView.Text = string.Empty;
                TextView.Visible = false;
                // The text view fills the space beside the nick list, which is docked right. The
                // preview controls stay hidden until ChangeTheme shows them.
                splitContainer1.Panel2.Controls.Add(TextView);
                splitContainer1.Panel2.Controls.Add(editbox);
                splitContainer1.Panel2.Controls.Add(topicBox);
                splitContainer1.Panel2.Controls.Add(nicklistBox);
            }

            // After scanning, the saved theme is selected: first a native theme whose Tag matches
            // its path, then an [mts] theme with that path, preferring its saved scheme child. If
            // neither matches, nothing is selected and no preview loads.
            ScanThemesFolders();
            treeView1.AfterSelect += ChangeTheme;
            treeView1.Nodes[Language.ZensaLixThemes].Expand();
            treeView1.Nodes[Language.MTSThemes].Expand();
            treeView1.SelectedNode = null;
            var curTheme = FindNodeByTag(treeView1.Nodes[Language.ZensaLixThemes].Nodes, Options.Options.Theme);
            if (curTheme != null)
            {
                treeView1.SelectedNode = curTheme;
                return;
            }
            curTheme = FindNodeByTag(treeView1.Nodes[Language.MTSThemes].Nodes, Options.Options.Theme);
            if (curTheme != null)
            {
                if (curTheme.Nodes.ContainsKey(Options.Options.ThemeScheme))
                {
                    treeView1.SelectedNode = curTheme.Nodes[Options.Options.ThemeScheme];
                    return;
                }
                treeView1.SelectedNode = curTheme;
            }
        }

        /// <summary>
        /// Scans the Themes folder and then each folder Files.SortedDirs gives for it, which is
        /// where InstallTheme puts [mts] themes. A missing Themes folder leaves both groups empty.
        /// </summary>
        private void ScanThemesFolders()
        {
            if (!Directory.Exists(remotePath))
            {
                return;
            }
            ScanThemeFiles(remotePath);
            foreach (var folder in Files.SortedDirs(remotePath, string.Empty))
            {
                ScanThemeFiles(folder);
            }
        }

        /// <summary>
        /// Linear search of one tree level for the first node whose Tag equals text by
        /// Strings.Compare. Returns null when none matches; nodes without a Tag never match.
        /// </summary>
        private static TreebarNode FindNodeByTag(TreeNodeList nodes, string text)
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Tag != null && Strings.Compare(nodes[i].Tag.ToString(), text, true))
                {
                    return nodes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a node for each file in dir that is a native theme or an [mts] theme. .ini files go
        /// through Decompress so that compressed native themes are found; other files are read with
        /// encoding detection. A native header adds one node and stops reading that file. An [mts]
        /// line adds a collapsed node, and each later line beginning with Scheme adds a child, with
        /// a No Scheme child inserted before the first one. Files matching neither add nothing.
        /// </summary>
        private void ScanThemeFiles(string dir)
        {
            foreach (var file in Files.SortedFiles(dir))
            {
                var filename = Path.GetFileName(file);
                if (filename == null)
                {
                    continue;
                }

                var data = file.EndsWith(".ini", StringComparison.OrdinalIgnoreCase)
                               ? Decompress(file)
                               : Files.ReadFileDetect(file);
                var mts = false;
                var displayName = Path.GetFileNameWithoutExtension(filename);

                foreach (var line in data)
                {
                    var bits = line.Split(' ');
                    if (bits.Length < 1)
                    {
                        continue;
                    }

                    if (line.StartsWith("#ZensaLix Theme", StringComparison.OrdinalIgnoreCase))
                    {
                        var node = new TreebarNode();
                        node.Text = displayName;
                        node.Name = displayName;
                        node.Tag = file;
                        treeView1.Nodes[Language.ZensaLixThemes].Nodes.Add(node);
                        break; //can't load both formats
                    }
                    if (Strings.Compare(bits[0], "[mts]", true))
                    {
                        var node = new TreebarNode();
                        node.Text = displayName;
                        node.Name = displayName;
                        node.Tag = file;
                        node.Collapsed = true;
                        treeView1.Nodes[Language.MTSThemes].Nodes.Add(node);
                        mts = true;
                    }
                    else if (mts && bits[0].StartsWith("Scheme", StringComparison.OrdinalIgnoreCase))
                    {
                        // No Scheme comes first so the theme's base settings stay selectable; it
                        // carries the same file in Tag.
                        if (treeView1.Nodes[Language.MTSThemes].Nodes[displayName].Nodes.Count == 0)
                        {
                            var nodeD = new TreebarNode();
                            nodeD.Text = Language.NoScheme;
                            nodeD.Name = Language.NoScheme;
                            nodeD.Tag = file;
                            treeView1.Nodes[Language.MTSThemes].Nodes[displayName].Nodes.Add(nodeD);
                        }

                        var nodeS = new TreebarNode();
                        // The key becomes the node Name and the rest of the line its Text, so
                        // Scheme1 Dark Blue becomes a node named Scheme1, shown as Dark Blue.
                        nodeS.Text = string.Join(" ", bits, 1, bits.Length - 1);
                        nodeS.Name = bits[0];
                        nodeS.Tag = file;
                        treeView1.Nodes[Language.MTSThemes].Nodes[displayName].Nodes.Add(nodeS);
                    }
                }
            }
        }

        /// <summary>
        /// Fills every preview field for the selected node and redraws the preview. Fields are
        /// reset to built-in defaults, then one source overrides them. Default keeps them, with
        /// timestamps on and fresh colours. Current copies the running settings, embeds their files
        /// with SplitFile and layers the active [mts] theme on top. A native theme is parsed line
        /// by line, and an [mts] node goes to LoadMts. Nothing happens when no node is selected.
        /// </summary>
        private void LoadTheme()
        {
            if (treeView1.SelectedNode == null)
            {
                return;
            }

            // Every field is reset so nothing from the previous selection survives into this one.
            scripts = new string[0];
            hasBackgrounds = false;
            hasIcons = false;
            hasNicklistIcons = false;
            hasNicklistColors = false;
            hasEmoticons = false;
            hasSounds = false;
            compressed = false;
            useTimestamp = false;
            useNickColumn = false;
            timeFormat = "[%HH:%ii:%ss]";
            prefixSys = "*";
            prefixSys2 = string.Empty;
            // $pnick is filled when the sample lines are built below, so <$pnick> shows as
            // <@Dude>.
            prefixUser = "\u0002<$pnick>\u0002";
            prefixEmote = "\u0002* $pnick\u0002";
            prefixCtcp = ">";
            useNickColors = false;
            useRandomNickcolors = false;
            useRgbRandomNickcolors = true;
            randomNickItemsMethod = NickItemMethod.Message;
            entireLine = false;
            nickColorItems = new List<NickItem>();
            // Built-in default fonts, used whenever a source leaves a font unset.
            msgFont = new FontItem("Verdana", 9, FontStyle.Regular);
            topicboxFont = new FontItem("Verdana", 9, FontStyle.Regular);
            editboxFont = new FontItem("Verdana", 9, FontStyle.Regular);
            menubarFont = new FontItem("Segoe UI", 9, FontStyle.Regular);
            toolbarFont = new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular);
            switchbarFont = new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular);
            statusbarFont = new FontItem("Segoe UI", 9, FontStyle.Regular);
            nicklistFont = new FontItem("Verdana", 9, FontStyle.Regular);
            treebarFont = new FontItem("Segoe UI", 9, FontStyle.Regular);
            // The tip font follows the framework's default control font, with its size cut to a
            // whole number by the int cast, so 8.25 becomes 8.
            tipFont = new FontItem(Control.DefaultFont.Name, (int) Control.DefaultFont.Size,
                                           Control.DefaultFont.Style);
            serverFont = new FontItem("Verdana", 9, FontStyle.Regular);
            channelFont = new FontItem("Verdana", 9, FontStyle.Regular);
            otherFont = new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular);
            channelListFont = new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular);
            mainBacgroundImage = string.Empty;
            channelBackgroundImage = string.Empty;
            menubarBackgroundImage = string.Empty;
            toolbarBackgroundImage = string.Empty;
            buttonBackgroundImage = string.Empty;
            switchbarBackgroundImage = string.Empty;
            switchbarButtonsBackgroundImage = string.Empty;
            treebarBackgroundImage = string.Empty;
            nicklistBackgroundImage = string.Empty;
            statusbarBackgroundImage = string.Empty;
            channelBackgroundLayout = ImageLayout.Stretch;
            mainBackgroundLayout = ImageLayout.Stretch;
            menubarBackgroundLayout = ImageLayout.Stretch;
            toolbarBackgroundLayout = ImageLayout.Stretch;
            buttonBackgroundLayout = ImageLayout.Stretch;
            switchbarBackgroundLayout = ImageLayout.Stretch;
            switchbarButtonsBackgroundLayout = ImageLayout.Stretch;
            treebarBackgroundLayout = ImageLayout.Stretch;
            nicklistBackgroundLayout = ImageLayout.Stretch;
            statusbarBackgroundLayout = ImageLayout.Stretch;
            useTransparency = false;
            useMainTransparency = false;
            useNicklistTransparency = false;
            mainIco = string.Empty;
            serverIco = string.Empty;
            channelIco = string.Empty;
            queryIco = string.Empty;
            toolIco = string.Empty;
            customIco = string.Empty;
            folderIco = string.Empty;
            notifyIco = string.Empty;
            monitorIco = string.Empty;
            highlightIco = string.Empty;
            treebarDownIco = string.Empty;
            treebarRightIco = string.Empty;
            scrollToBottomIco = string.Empty;
            treebarCloseIco = string.Empty;
            lineMarkerIco = string.Empty;
            favIcons = false;
            showNicklistIcons = false;
            nicklistIconsList = new List<NickItem>();
            emoticons = new List<ImageItem>();
            useEmoticons = false;
            emoticonsCase = true;
            emoticonsWord = true;
            soundEvents = new Dictionary<SoundEvent, SoundItem>();
            stripUserPrefix = false;
            nicklistYouFollow = true;
            nicklistW = 0;
            nicklistY = 0;
            nicklistU = 0;
            nicklistO = 0;
            nicklistH = 0;
            nicklistV = 0;
            nicklistOw = 0;
            nicklistPo = 0;
            treebarwcu = 0;
            treebarws = 0;
            treebarwc = 0;
            treebarwp = 0;
            treebarwt = 0;
            treebarwpr = 0;
            treebarwy = 0;
            treebarwco = 0;
            treebarwho = 0;
            treebarwv = 0;
            treebarwn = 0;
            treebarStripPrefix = false;
            treebarDrawIcons = true;
            windowsThemeColors = false;
            // options is cleared as well, so metadata from the previous theme never appears in
            // this one.
            options.Clear();

            // Node Text is compared here; for the fixed nodes it equals the localised Name.
            if (Strings.Compare(treeView1.SelectedNode.Text, Language.Default, true))
            {
                useTimestamp = true;
                useNickColumn = false;
                ColorOptions.InitColors(colors);
                messageColors = Messages.ExtractMessageColors(colors, (Color) colors[22],
                                                              ColorOptions.UseRgbColors);
            }
            else if (Strings.Compare(treeView1.SelectedNode.Text, Language.Current, true))
            {
                // Current mirrors the running settings, so they can be viewed and saved as a
                // theme.
                useTimestamp = Messages.UseTimestamp;
                timeFormat = Messages.TimeFormat;
                useNickColumn = Messages.UseNickColumn;
                useNickColors = NicklistColors.UseNickColors;
                useRandomNickcolors = NicklistColors.UseRandomNickColors;
                useRgbRandomNickcolors = NicklistColors.UseRgbRandomNickColors;
                randomNickItemsMethod = NicklistColors.NickItemsMethod;
                entireLine = NicklistColors.ColorEntireLine;
                // Nick colour items are cloned, so editing the preview leaves the running list
                // untouched.
                nickColorItems = NicklistColors.CloneNickItems(NicklistColors.NickColorItems);
                msgFont = new FontItem(Messages.MessageFont, Messages.MessageFontSize,
                                               Messages.MessageFontStyle);
                topicboxFont = new FontItem(TopicBox.TopicBoxFont, TopicBox.TopicBoxFontSize,
                                                    TopicBox.TopicBoxFontStyle);
                editboxFont = new FontItem(Editbox.EditboxFont, Editbox.EditboxFontSize,
                                                   Editbox.EditboxFontStyle);
                menubarFont = new FontItem(Menubar.MenubarFont, Menubar.MenubarFontSize,
                                                   Menubar.MenubarFontStyle);
                toolbarFont = new FontItem(Toolbar.ToolbarFont, Toolbar.ToolbarFontSize,
                                                   Toolbar.ToolbarFontStyle);
                switchbarFont = new FontItem(Switchbar.SwitchbarFont, Switchbar.SwitchbarFontSize, Switchbar.SwitchbarFontStyle);
                statusbarFont = new FontItem(Statusbar.StatusbarFont, Statusbar.StatusbarFontSize,
                                                     Statusbar.StatusbarFontStyle);
                nicklistFont = new FontItem(NicklistBox.NicklistFont, NicklistBox.NicklistFontSize,
                                                    NicklistBox.NicklistFontStyle);
                treebarFont = new FontItem(Treebar.TreebarFont, Treebar.TreebarFontSize,
                                                   Treebar.TreebarFontStyle);
                tipFont = new FontItem(TipsOptions.TipsFont, TipsOptions.TipsFontSize, TipsOptions.TipsFontStyle);
                serverFont = new FontItem(DockManager.ServerFont, DockManager.ServerFontSize,
                                                  DockManager.ServerFontStyle);
                channelFont = new FontItem(DockManager.ChannelFont, DockManager.ChannelFontSize,
                                                   DockManager.ChannelFontStyle);
                otherFont = new FontItem(DockManager.OtherFont, DockManager.OtherFontSize,
                                                 DockManager.OtherFontStyle);
                channelListFont = new FontItem(ChannelListForm.ChannelListFont, ChannelListForm.ChannelListFontSize,
                                               ChannelListForm.ChannelListFontStyle);
                // Running backgrounds are embedded from their files, so saving Current gives a
                // self-contained theme. A missing file becomes an empty field.
                mainBacgroundImage = SplitFile(Backgrounds.MainBgFile);
                channelBackgroundImage = SplitFile(Backgrounds.ChannelBgFile);
                menubarBackgroundImage = SplitFile(Backgrounds.MenubarFile);
                toolbarBackgroundImage = SplitFile(Backgrounds.ToolbarFile);
                buttonBackgroundImage = SplitFile(Backgrounds.ToolbarButtonFile);
                switchbarBackgroundImage = SplitFile(Backgrounds.SwitchbarFile);
                switchbarButtonsBackgroundImage = SplitFile(Backgrounds.SwitchbarButtonsFile);
                treebarBackgroundImage = SplitFile(Backgrounds.TreebarFile);
                nicklistBackgroundImage = SplitFile(Backgrounds.NicklistFile);
                statusbarBackgroundImage = SplitFile(Backgrounds.StatusbarFile);
                channelBackgroundLayout = Backgrounds.ChannelBackgroundLayout;
                mainBackgroundLayout = Backgrounds.MainBackgroundLayout;
                // Several layouts come from the live main form controls rather than from stored
                // settings.
                menubarBackgroundLayout = Options.Options.MainForm.Menubar.BackgroundImageLayout;
                toolbarBackgroundLayout = Options.Options.MainForm.Toolbar.BackgroundImageLayout;
                buttonBackgroundLayout = Backgrounds.ToolbarButtonLayout;
                switchbarBackgroundLayout = Options.Options.MainForm.Switchbar.BackgroundImageLayout;
                switchbarButtonsBackgroundLayout = Backgrounds.SwitchbarButtonsBackgroundLayout;
                treebarBackgroundLayout = Options.Options.MainForm.DockManager.Treebar.BackgroundImageLayout;
                nicklistBackgroundLayout = Backgrounds.NicklistImageLayout;
                statusbarBackgroundLayout = Options.Options.MainForm.Statusbar.BackgroundImageLayout;
                useTransparency = Backgrounds.UseTransparency;
                useMainTransparency = Backgrounds.UseMainTransparency;
                useNicklistTransparency = Backgrounds.UseNicklistTransparency;
                mainIco = SplitFile(Icons.MainIconFile);
                serverIco = SplitFile(Icons.ServerConnectedFile);
                channelIco = SplitFile(Icons.ChannelIconFile);
                queryIco = SplitFile(Icons.PrivIconFile);
                toolIco = SplitFile(Icons.ToolIconFile);
                customIco = SplitFile(Icons.CustomIconFile);
                folderIco = SplitFile(Icons.FolderIconFile);
                notifyIco = SplitFile(Icons.NotifyIconFile);
                monitorIco = SplitFile(Icons.MonitorIconFile);
                highlightIco = SplitFile(Icons.HighlightIconFile);
                treebarDownIco = SplitFile(Icons.TreebarArrowDownFile);
                treebarRightIco = SplitFile(Icons.TreebarArrowRightFile);
                scrollToBottomIco = SplitFile(Icons.ScrollToBottomFile);
                treebarCloseIco = SplitFile(Icons.TreebarCloseIconFile);
                lineMarkerIco = SplitFile(Icons.LineMarkerIconFile);
                favIcons = Icons.UseFavIcon;
                showNicklistIcons = NicklistIcons.ShowNicklistIcons;
                // Icon rules are cloned before their Icon paths are replaced with embedded data,
                // so the running rules keep their file paths.
                nicklistIconsList = NicklistColors.CloneNickItems(NicklistIcons.NickIconItems);
                for (int i = 0; i < nicklistIconsList.Count; i++)
                {
                    nicklistIconsList[i].Icon = SplitFile(nicklistIconsList[i].Icon);
                }
                emoticons.Clear();
                // The file names in the clone are replaced with embedded data one by one.
                emoticons = Emoticons.Clone();
                for (var i = 0; i < emoticons.Count; i++)
                {
                    var emoticon = emoticons[i];
                    emoticon.Filename = SplitFile(emoticons[i].Filename);
                    emoticons[i] = emoticon;
                }
                useEmoticons = Emoticons.UseEmoticons;
                emoticonsCase = Emoticons.IgnoreCase;
                emoticonsWord = Emoticons.WordBoundry;
                // Sound files are embedded the same way, and each event keeps its Play mode.
                soundEvents = new Dictionary<SoundEvent, SoundItem>();
                foreach (var sound in SoundOptions.SoundEvents.Keys)
                {
                    var soundItem = new SoundItem();
                    soundItem.File = SplitFile(SoundOptions.SoundEvents[sound].File);
                    soundItem.Play = SoundOptions.SoundEvents[sound].Play;
                    soundEvents.Add(sound, soundItem);
                }
                prefixSys = Messages.PrefixSys;
                prefixUser = Messages.PrefixUser;
                prefixEmote = Messages.PrefixEmote;
                prefixCtcp = Messages.PrefixCtcp;
                stripUserPrefix = NicklistBox.NicklistStripPrefix;
                nicklistYouFollow = NicklistBox.NicklistYouFollow;
                nicklistW = (int) NicklistBox.NicklistW;
                nicklistY = (int) NicklistBox.NicklistY;
                nicklistU = (int) NicklistBox.NicklistU;
                nicklistO = (int) NicklistBox.NicklistO;
                nicklistH = (int) NicklistBox.NicklistH;
                nicklistV = (int) NicklistBox.NicklistV;
                nicklistOw = (int) NicklistBox.NicklistOw;
                nicklistPo = (int) NicklistBox.NicklistPo;
                treebarwcu = (int)Treebar.Treebarwcu;
                treebarws = (int) Treebar.Treebarws;
                treebarwc = (int) Treebar.Treebarwc;
                treebarwp = (int) Treebar.Treebarwp;
                treebarwt = (int) Treebar.Treebarwt;
                treebarwpr = (int) Treebar.Treebarwpr;
                treebarwy = (int) Treebar.Treebarwy;
                treebarwco = (int) Treebar.Treebarwco;
                treebarwho = (int) Treebar.Treebarwho;
                treebarwv = (int) Treebar.Treebarwv;
                treebarwn = (int) Treebar.Treebarwn;
                treebarwow = (int)Treebar.Treebarwow;
                treebarwpo = (int)Treebar.Treebarwpo;
                treebarwno = (int)Treebar.Treebarwno;
                treebarStripPrefix = Treebar.TreebarStripPrefix;
                treebarDrawIcons = Treebar.TreebarShowIcons;
                windowsThemeColors = Options.Options.WindowsThemeColors;
                // The running colours are cloned and the clone replaces the shared table, so
                // LoadMts can reset or change it without touching ColorOptions.Colors.
                colors = (Hashtable) ColorOptions.Colors.Clone();
                // The active [mts] theme and scheme are layered on top. LoadMts returns early when
                // the theme path is missing or has no [mts] entries.
                LoadMts(Options.Options.Theme, Options.Options.ThemeScheme);
            }
            else if (treeView1.SelectedNode.Parent == treeView1.Nodes[Language.ZensaLixThemes])
            {
                // The colour, font and prefix flags start false here, so a file without those keys
                // does not offer them on apply.
                hasColors = false;
                hasFonts = false;
                hasPrefix = false;
                // The colour table starts from defaults, and only color_ keys in the file change
                // it.
                ColorOptions.InitColors(colors);
                messageColors = Messages.ExtractMessageColors(colors, (Color) colors[22],
                                                              ColorOptions.UseRgbColors);
                // If the tagged file is gone, the defaults stay.
                if (File.Exists(treeView1.SelectedNode.Tag.ToString()))
                {
                    var lines = Decompress(treeView1.SelectedNode.Tag.ToString());
                    foreach (var line in lines)
                    {
                        // Section headers only set presence flags and are then skipped. Every key
                        // below is matched by name wherever it appears.
                        if (Strings.Compare(line, "[Backgrounds]", true))
                        {
                            hasBackgrounds = true;
                            continue;
                        }
                        if (Strings.Compare(line, "[Icons]", true))
                        {
                            hasIcons = true;
                            continue;
                        }
                        if (Strings.Compare(line, "[NickListIcons]", true))
                        {
                            hasNicklistIcons = true;
                            continue;
                        }
                        if (Strings.Compare(line, "[NickColors]", true) || Strings.Compare(line, "[Nicks]", true))
                        {
                            hasNicklistColors = true;
                            continue;
                        }
                        if (Strings.Compare(line, "[Emoticons]", true))
                        {
                            hasEmoticons = true;
                            continue;
                        }
                        if (Strings.Compare(line, "[Sounds]", true))
                        {
                            hasSounds = true;
                            continue;
                        }
                        // Lines that do not give exactly a key and a value are skipped.
                        var pair = Strings.SplitOption(line);
                        if (pair.Length != 2)
                        {
                            continue;
                        }

                        // CONF_ is stripped so that old and new key names reach the same case;
                        // CONF_color_5 becomes color_5.
                        if (pair[0].StartsWith("CONF_", StringComparison.OrdinalIgnoreCase))
                        {
                            pair[0] = pair[0].Substring(5);
                        }

                        // Keys are compared in lower case, so any capitalisation in the file
                        // works.
                        var valueLower = pair[0].ToLowerInvariant();
                        switch (valueLower)
                        {
                            case "windowsthemecolors":
                                // Strings.IsBool converts the value here; several flags below
                                // compare with true directly instead.
                                windowsThemeColors = Strings.IsBool(pair[1]);
                                break;
                            case "usetimestamp":
                                useTimestamp = Strings.IsBool(pair[1]);
                                break;
                            // The older single font key sets the message, topic box and edit box
                            // fonts to the same FontItem and marks fonts as present. Later
                            // MessageFont, TopicboxFont or EditboxFont keys replace them one by
                            // one.
                            case "font":
                                hasFonts = true;
                                msgFont = Fonts.ParseFont(pair[1]);
                                topicboxFont = msgFont;
                                editboxFont = msgFont;
                                break;
                            case "timestamp":
                                if (Strings.Compare(pair[1], "[%h:%m:%s]", false)) //v1.0 modified timestamp    
                                {
                                    pair[1] = "[%HH:%ii:%ss]";
                                }
                                timeFormat = pair[1];
                                break;
                            case "prefixsys":
                                // Any prefix key marks prefixes as present.
                                hasPrefix = true;
                                prefixSys = pair[1];
                                break;
                            case "prefixuser":
                                hasPrefix = true;
                                prefixUser = pair[1];
                                break;
                            case "prefixctcp":
                                hasPrefix = true;
                                prefixCtcp = pair[1];
                                break;
                            case "prefixemote":
                                hasPrefix = true;
                                prefixEmote = pair[1];
                                break;
                            // userlistfont does not mark fonts as present, unlike nicklistfont
                            // below.
                            case "userlistfont":
                                nicklistFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "userliststrip":
                                stripUserPrefix = Strings.Compare(pair[1], "true", true);
                                break;
                            case "userlistyourpre":
                                nicklistYouFollow = Strings.Compare(pair[1], "true", true);
                                break;
                            case "userlistprew":
                                // Each weight keeps its current value when the text is not a
                                // number.
                                nicklistW = Num.ToInt(pair[1], nicklistW);
                                break;
                            case "userlistprey":
                                nicklistY = Num.ToInt(pair[1], nicklistY);
                                break;
                            case "userlistpreu":
                                nicklistU = Num.ToInt(pair[1], nicklistU);
                                break;
                            case "userlistpreo":
                                nicklistO = Num.ToInt(pair[1], nicklistO);
                                break;
                            case "userlistpreh":
                                nicklistH = Num.ToInt(pair[1], nicklistH);
                                break;
                            case "userlistprev":
                                nicklistV = Num.ToInt(pair[1], nicklistV);
                                break;
                            case "sidebarfontws":
                                treebarws = Num.ToInt(pair[1], treebarws);
                                break;
                            case "sidebarfontwc":
                                treebarwc = Num.ToInt(pair[1], treebarwc);
                                break;
                            case "sidebarfontwp":
                                treebarwp = Num.ToInt(pair[1], treebarwp);
                                break;
                            case "sidebarfontwt":
                                treebarwt = Num.ToInt(pair[1], treebarwt);
                                break;
                            case "sidebarfontwpr":
                                treebarwpr = Num.ToInt(pair[1], treebarwpr);
                                break;
                            case "sidebarfontwy":
                                treebarwy = Num.ToInt(pair[1], treebarwy);
                                break;
                            case "sidebarfontwco":
                                treebarwco = Num.ToInt(pair[1], treebarwco);
                                break;
                            case "sidebarfontwho":
                                treebarwho = Num.ToInt(pair[1], treebarwho);
                                break;
                            case "sidebarfontwv":
                                treebarwv = Num.ToInt(pair[1], treebarwv);
                                break;
                            case "sidebarfontwn":
                                treebarwn = Num.ToInt(pair[1], treebarwn);
                                break;
                            // The older sidebar names and the newer treebar names share cases, so
                            // older files load into the same fields.
                            case "sidebarfont":
                            case "treebarfont":
                                treebarFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "sidebarstrip":
                            case "treebarstrip":
                                treebarStripPrefix = Strings.Compare(pair[1], "true", true);
                                break;
                            case "sideshowicons":
                            case "treebarshowicons":
                                treebarDrawIcons = Strings.Compare(pair[1], "true", true);
                                break;
                            // The combined weights are used only when all eight parts are present;
                            // otherwise the separate keys or the defaults stay. A non-numeric part
                            // keeps the current value.
                            case "nicklistfontweight":
                                var fontWeights = pair[1].Split('¦');
                                if (fontWeights.Length > 7)
                                {
                                    nicklistW = Num.ToInt(fontWeights[0], nicklistW);
                                    nicklistY = Num.ToInt(fontWeights[1], nicklistY);
                                    nicklistH = Num.ToInt(fontWeights[2], nicklistH);
                                    nicklistO = Num.ToInt(fontWeights[3], nicklistO);
                                    nicklistV = Num.ToInt(fontWeights[4], nicklistV);
                                    nicklistU = Num.ToInt(fontWeights[5], nicklistU);
                                    nicklistOw = Num.ToInt(fontWeights[6], nicklistOw);
                                    nicklistPo = Num.ToInt(fontWeights[7], nicklistPo);
                                }
                                break;
                            // At least thirteen parts are needed. A fourteenth and fifteenth part
                            // are read when present, so a thirteen-part list leaves treebarwcu and
                            // treebarwno at their current values.
                            case "treebarfontweight":
                                var treebarFontWeights = pair[1].Split('¦');
                                if (treebarFontWeights.Length > 12)
                                {
                                    treebarws = Num.ToInt(treebarFontWeights[0], treebarws);
                                    treebarwc = Num.ToInt(treebarFontWeights[1], treebarwc);
                                    treebarwp = Num.ToInt(treebarFontWeights[2], treebarwp);
                                    treebarwt = Num.ToInt(treebarFontWeights[3], treebarwt);
                                    treebarwpr = Num.ToInt(treebarFontWeights[4], treebarwpr);
                                    treebarwy = Num.ToInt(treebarFontWeights[5], treebarwy);
                                    treebarwco = Num.ToInt(treebarFontWeights[6], treebarwco);
                                    treebarwho = Num.ToInt(treebarFontWeights[7], treebarwho);
                                    treebarwv = Num.ToInt(treebarFontWeights[8], treebarwv);
                                    treebarwn = Num.ToInt(treebarFontWeights[9], treebarwn);
                                    treebarwf = Num.ToInt(treebarFontWeights[10], treebarwf);
                                    treebarwow = Num.ToInt(treebarFontWeights[11], treebarwow);
                                    treebarwpo = Num.ToInt(treebarFontWeights[12], treebarwpo);
                                    if (treebarFontWeights.Length > 13)
                                    {
                                        treebarwcu = Num.ToInt(treebarFontWeights[13], treebarwcu);

                                        if (treebarFontWeights.Length > 14)
                                        {
                                            treebarwno = Num.ToInt(treebarFontWeights[14], treebarwno);
                                        }
                                    }
                                }
                                break;
                            case "menubarfont":
                                menubarFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "channellistfont":
                                channelListFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "toolbarfont":
                                toolbarFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "switchbarfont":
                                switchbarFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "statusbarfont":
                                statusbarFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "messagefont":
                                hasFonts = true;
                                msgFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "topicboxfont":
                                hasFonts = true;
                                topicboxFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "editboxfont":
                                hasFonts = true;
                                editboxFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "nicklistfont":
                                hasFonts = true;
                                nicklistFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "tipfont":
                                tipFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "monitorserverfont":
                                serverFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "monitorchannelfont":
                                channelFont = Fonts.ParseFont(pair[1]);
                                break;
                            case "monitorotherfont":
                                otherFont = Fonts.ParseFont(pair[1]);
                                break;
                            // Metadata goes into options for the preview header lines and the save
                            // dialog.
                            case "themeversion":
                                options.Add("version", pair[1]);
                                break;
                            case "themename":
                                options.Add("name", pair[1]);
                                break;
                            case "themeauthor":
                                options.Add("author", pair[1]);
                                break;
                            case "themewebsite":
                                options.Add("website", pair[1]);
                                break;
                            case "themeemail":
                                options.Add("email", pair[1]);
                                break;
                            case "themedescription":
                                options.Add("description", pair[1]);
                                break;
                            case "nickcolors":
                                useRandomNickcolors = Strings.IsBool(pair[1]);
                                break;
                            case "rgbnickcolors":
                                useRgbRandomNickcolors = Strings.IsBool(pair[1]);
                                break;
                            case "nickcolorsentireline":
                                entireLine = Strings.IsBool(pair[1]);
                                break;
                            case "nickcolorsmethod":
                                // A value that is not a number gives 1 before the cast to
                                // NickItemMethod.
                                randomNickItemsMethod = (NickItemMethod) Num.ToInt(pair[1], 1);
                                break;
                            case "usenickcolors":
                                useNickColors = Strings.IsBool(pair[1]);
                                break;
                            // Background values are kept as stored, and they stay embedded until
                            // ApplyFile unpacks them.
                            case "backgroundimg":
                                mainBacgroundImage = pair[1];
                                break;
                            case "cbackgroundimg":
                                channelBackgroundImage = pair[1];
                                break;
                            case "mbbackground":
                                menubarBackgroundImage = pair[1];
                                break;
                            case "tbbackground":
                                toolbarBackgroundImage = pair[1];
                                break;
                            case "tbbbackground":
                                buttonBackgroundImage = pair[1];
                                break;
                            case "cbbackground":
                                switchbarBackgroundImage = pair[1];
                                break;
                            case "switcbarbuttonsbackground":
                                switchbarButtonsBackgroundImage = pair[1];
                                break;
                            case "sbbackground":
                                treebarBackgroundImage = pair[1];
                                break;
                            case "ulbackground":
                                nicklistBackgroundImage = pair[1];
                                break;
                            case "stbackground":
                                statusbarBackgroundImage = pair[1];
                                break;
                            case "bglayout":
                                // Layout names are lower-cased before Drawing.GetImageLayout maps
                                // them.
                                channelBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "mainbglayout":
                                mainBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "mbbglayout":
                                menubarBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "tbbglayout":
                                toolbarBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "tbbbglayout":
                                buttonBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "cbbglayout":
                                switchbarBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "switcbarbuttonslayout":
                                switchbarButtonsBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "sbbglayout":
                                treebarBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "ulbglayout":
                                nicklistBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "stbglayout":
                                statusbarBackgroundLayout = Drawing.GetImageLayout(pair[1].ToLower());
                                break;
                            case "usetrans":
                                useTransparency = Strings.IsBool(pair[1]);
                                break;
                            case "usemaintrans":
                                useMainTransparency = Strings.IsBool(pair[1]);
                                break;
                            case "usenicklisttrans":
                                useNicklistTransparency = Strings.IsBool(pair[1]);
                                break;
                            // Each sounds_ key maps to one event, and SetSound decodes the value.
                            case "sounds_connect":
                                SetSound(pair[1], SoundEvent.Connect);
                                break;
                            case "sounds_disconnect":
                                SetSound(pair[1], SoundEvent.Disconnect);
                                break;
                            case "sounds_join":
                                SetSound(pair[1], SoundEvent.Join);
                                break;
                            case "sounds_part":
                                SetSound(pair[1], SoundEvent.Part);
                                break;
                            case "sounds_invite":
                                SetSound(pair[1], SoundEvent.Invite);
                                break;
                            case "sounds_kick":
                                SetSound(pair[1], SoundEvent.Kick);
                                break;
                            case "sounds_notice":
                                SetSound(pair[1], SoundEvent.Notice);
                                break;
                            case "sounds_dccsend":
                                SetSound(pair[1], SoundEvent.DccSend);
                                break;
                            case "sounds_dccchat":
                                SetSound(pair[1], SoundEvent.DccChat);
                                break;
                            case "sounds_privmsg":
                                SetSound(pair[1], SoundEvent.PrivMsg);
                                break;
                            case "sounds_chanmsg":
                                SetSound(pair[1], SoundEvent.ChanMsg);
                                break;
                            case "sounds_buffer":
                                SetSound(pair[1], SoundEvent.Buffer);
                                break;
                            case "sounds_dccsuccess":
                                SetSound(pair[1], SoundEvent.DccSuccess);
                                break;
                            case "sounds_dccfail":
                                SetSound(pair[1], SoundEvent.DccFail);
                                break;
                            case "sounds_notifyonline":
                                SetSound(pair[1], SoundEvent.NotifyOnline);
                                break;
                            case "sounds_notifyoffline":
                                SetSound(pair[1], SoundEvent.NotifyOffline);
                                break;
                            case "sounds_openprivatewindow":
                                SetSound(pair[1], SoundEvent.OpenPrivateWindow);
                                break;
                            case "sounds_opendccchatwindow":
                                SetSound(pair[1], SoundEvent.OpenDccChatWindow);
                                break;
                            // Icon values are stored embedded, like the backgrounds.
                            case "mainicon":
                                mainIco = pair[1];
                                break;
                            case "servericon":
                                serverIco = pair[1];
                                break;
                            case "channelicon":
                                channelIco = pair[1];
                                break;
                            case "privicon":
                                queryIco = pair[1];
                                break;
                            case "toolicon":
                                toolIco = pair[1];
                                break;
                            case "customicon":
                                customIco = pair[1];
                                break;
                            case "foldericon":
                                folderIco = pair[1];
                                break;
                            case "notifyicon":
                                notifyIco = pair[1];
                                break;
                            case "monitoricon":
                                monitorIco = pair[1];
                                break;
                            case "highlighticon":
                                highlightIco = pair[1];
                                break;
                            case "treebararrowdownicon":
                                treebarDownIco = pair[1];
                                break;
                            case "treebararrowrighticon":
                                treebarRightIco = pair[1];
                                break;
                            case "scrolltobottomicon":
                                scrollToBottomIco = pair[1];
                                break;
                            case "treebarcloseicon":
                                treebarCloseIco = pair[1];
                                break;
                            case "linemarkericon":
                                lineMarkerIco = pair[1];
                                break;
                            // The remaining keys are colours named color_N, where N after the
                            // six-letter prefix must be a number, so color_22 gives index 22. The
                            // value may be R,G,B with spaces removed and each part a non-negative
                            // number, a # value for ColorTranslator.FromHtml, or a single number
                            // for Other.FromRgb. Any color_ key marks colours as present, even one
                            // whose value is rejected.
                            default:
                                if (pair[0].StartsWith("color_", StringComparison.OrdinalIgnoreCase))
                                {
                                    hasColors = true;
                                    var index = Num.ToInt(pair[0].Substring(6, (pair[0].Length - 6)), -1);
                                    if (index > -1)
                                    {
                                        var colorString = pair[1].Replace(" ", String.Empty).Split(',');
                                        if (colorString.Length == 3)
                                        {
                                            var r = Num.ToInt(colorString[0], -1);
                                            var g = Num.ToInt(colorString[1], -1);
                                            var b = Num.ToInt(colorString[2], -1);

                                            if (r > -1 && g > -1 && b > -1)
                                            {
                                                var newColor = Color.FromArgb(r, g, b);
                                                // An existing entry is removed before adding,
                                                // because Hashtable.Add refuses a key that is
                                                // already present.
                                                if (colors.Contains(index))
                                                {
                                                    colors.Remove(index);
                                                }
                                                colors.Add(index, newColor);
                                            }
                                        }
                                        else if (pair[1].StartsWith("#", StringComparison.Ordinal))
                                        {
                                            Colors.Remove(index);
                                            Colors.Add(index, ColorTranslator.FromHtml(pair[1]));
                                        }
                                        else if (Num.IsNumeric(pair[1]))
                                        {
                                            Colors.Remove(index);
                                            Colors.Add(index, Other.FromRgb(pair[1]));
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    // After the key pass, nick colours, nick icons, emoticons and scripts are read
                    // again from their sections, because each entry needs its whole line rather
                    // than a single key.
                    nickColorItems = NicklistColors.LoadNickColors(lines);
                    nicklistIconsList = new List<NickItem>();
                    bool found;
                    List<string> nickIconsData = Ini.ReadIni(lines, "NickListIcons", true, out found);
                    for (int i = 0; i < nickIconsData.Count; i++)
                    {
                        // Each record is ¦-separated: mask, icon, channel modes, any mode, no
                        // mode, idle time and levels, followed by optional fields that are read
                        // only when the record is long enough.
                        var nickIconInfo = nickIconsData[i].Split('¦');

                        if (nickIconInfo.Length > 6) //Should always have info
                        {
                            var ni = new NickItem();
                            ni.Mask = (nickIconInfo[0]);
                            ni.Icon = (nickIconInfo[1]);
                            ni.ChannelModes = (nickIconInfo[2]);
                            ni.AnyMode = Strings.Compare(nickIconInfo[3], "true", true);
                            ni.NoMode = Strings.Compare(nickIconInfo[4], "true", true);
                            // A non-numeric idle time becomes -1.
                            ni.IdleTime = Num.ToInt(nickIconInfo[5], -1);
                            ni.OrgNick = nickIconInfo[0]; //only use nickname - for remove icon command
                            // Each comma-separated nick without an @ gets !*@* appended, so Dude
                            // becomes Dude!*@* while Dude!x@host stays as it is.
                            string[] nicks = nickIconInfo[0].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries); // Add any nicks
                            for (int j = 0; j < nicks.Length; j++)
                            {
                                ni.Nicks.Add(nicks[j].IndexOf("@", StringComparison.Ordinal) == -1 ? nicks[j] + "!*@*" : nicks[j]);
                            }
                            ni.Levels = (nickIconInfo[6]);

                            // Ignore, notify and address book need ten fields, the method eleven,
                            // and the op flags fourteen.
                            if (nickIconInfo.Length > 9)
                            {
                                ni.Ignore = Strings.IsBool(nickIconInfo[7]);
                                ni.Notify = Strings.IsBool(nickIconInfo[8]);
                                ni.AddressBook = Strings.IsBool(nickIconInfo[9]);
                            }

                            if (nickIconInfo.Length > 10)
                            {
                                ni.NickItemMethod = (NickItemMethod)Num.ToInt(nickIconInfo[10], 0);
                            }
                            else
                            {
                                ni.NickItemMethod = NickItemMethod.Nicklist; //Default to current method if unset
                            }

                            if (nickIconInfo.Length > 13)
                            {
                                ni.Aop = Strings.IsBool(nickIconInfo[11]);
                                ni.Vop = Strings.IsBool(nickIconInfo[12]);
                                ni.Protect = Strings.IsBool(nickIconInfo[13]);
                            }

                            if (nickIconInfo.Length > 15)
                            {
                                // Networks are comma-separated, with empty parts dropped. Channels
                                // are trimmed, given a leading # when it is missing and kept only
                                // once, so ' test, #test' yields a single #test.
                                ni.Networks.AddRange(nickIconInfo[14].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                                string[] channels = nickIconInfo[15].Split(','); // Add any channels
                                foreach (var channel in channels)
                                {
                                    string cc = channel.Trim();
                                    if (string.IsNullOrEmpty(cc))
                                    {
                                        continue;
                                    }

                                    cc = cc.StartsWith("#", StringComparison.Ordinal) == false ? "#" + cc : cc;
                                    if (!ni.Channels.Contains(cc))
                                    {
                                        ni.Channels.Add(cc);
                                    }
                                }
                            }

                            // The away and no-address flags come last, in that order, in the
                            // longest records.
                            if (nickIconInfo.Length > 16)
                            {
                                ni.Away = Strings.IsBool(nickIconInfo[16]);
                            }

                            if (nickIconInfo.Length > 17)
                            {
                                ni.NoAddress = Strings.IsBool(nickIconInfo[17]);
                            }

                            nicklistIconsList.Add(ni);
                        }
                    }
                    
                    // Emoticon lines are read whole, without splitting at =, because the key may
                    // hold an escaped =.
                    emoticons = new List<ImageItem>();
                    nickIconsData = Ini.ReadIni(lines, "Emoticons", false, out found);
                    for (int i = 0; i < nickIconsData.Count; i++)
                    {
                        var command = nickIconsData[i];
                        if (command.StartsWith("Emoticon_", StringComparison.OrdinalIgnoreCase))
                        {
                            var position = Strings.FindFirstChar(command, '=');
                            if (position > 0)
                            {
                                // Remove Emoticon_ and break up string into key, value pair
                                var keyValue = new string[2];
                                // The key lies between the nine-character Emoticon_ prefix and the
                                // separator found above, and it is unescaped; the rest is the
                                // embedded file. Emoticon_:)=smile.png£... gives the key :) and
                                // that value.
                                keyValue[0] = command.Substring(9, position - 9).Replace(@"\\", @"\").Replace(@"\=", @"=");
                                position++;
                                keyValue[1] = command.Substring(position, command.Length - position);
                                var imageItem = new ImageItem();
                                imageItem.ImageKey = keyValue[0];
                                imageItem.Filename = keyValue[1];
                                emoticons.Add(imageItem);
                            }
                        }
                    }

                    // Script entries come from [Scripts] as embedded values. Reading with true
                    // gives just the values, as for the nick icon records.
                    scripts = Ini.ReadIni(lines, "Scripts", true, out found).ToArray();
                }
            }
            else if (treeView1.SelectedNode.Parent == treeView1.Nodes[Language.MTSThemes] ||
                     (treeView1.SelectedNode.Parent != null && treeView1.SelectedNode.Parent.Parent != null &&
                      treeView1.SelectedNode.Parent.Parent == treeView1.Nodes[Language.MTSThemes]))
            {
                LoadMts(treeView1.SelectedNode.Tag.ToString(), treeView1.SelectedNode.Name);
            }
            // Message colours are recomputed from whichever table the source left.
            messageColors = Messages.ExtractMessageColors(colors, (Color) colors[22],
                                                          ColorOptions.UseRgbColors);

            // From here the preview is redrawn from the fields. The nick list uses colour entries
            // 27 and 28 for its background and text.
            nicklistBox.CreateFont(nicklistFont.Name, nicklistFont.Size, nicklistFont.FontStyle);
            nicklistBox.BackColor = (Color) colors[27];
            nicklistBox.ForeColor = (Color) colors[28];

            nicklistBox.Clear();

            // Sample nicks with each prefix symbol, plain nicks, and $me, idle and away entries;
            // NicklistChanged refreshes the list afterwards.
            nicklistBox.Items.Add("!User1");
            nicklistBox.Items.Add("!User2");
            nicklistBox.Items.Add("~User3");
            nicklistBox.Items.Add("~User4");
            nicklistBox.Items.Add("&User5");
            nicklistBox.Items.Add("&User6");
            nicklistBox.Items.Add("@User7");
            nicklistBox.Items.Add("@User8");
            nicklistBox.Items.Add("%User9");
            nicklistBox.Items.Add("%User10");
            nicklistBox.Items.Add("+User11");
            nicklistBox.Items.Add("+User12");
            nicklistBox.Items.Add("User13");
            nicklistBox.Items.Add("User14");
            nicklistBox.Items.Add("User15");
            nicklistBox.Items.Add("$me");
            nicklistBox.Items.Add("User16");
            nicklistBox.Items.Add("idle");
            nicklistBox.Items.Add("away");
            nicklistBox.Items.Add("User17");
            nicklistBox.Items.Add("User18");
            nicklistBox.Items.Add("User19");
            nicklistBox.NicklistChanged();

            // The topic box uses entries 51 and 52, with entry 76 as its border, which it shares
            // with the edit box.
            topicBox.BackColor = (Color) colors[51];
            topicBox.ForeColor = (Color) colors[52];
            topicBox.BorderColor = (Color) colors[76];

            // The current time in the theme's format, added to each echo command below when
            // timestamps are on.
            var time = Date.FormatTime(useTimestamp, timeFormat, DateTime.Now);
            // Builds a two-entry RTF colour table from entries 52 and 53, so \cf1 in the topic
            // uses 52 and \cf2 uses 53. The empty entry before them keeps index 0 as the default.
            var colortbl = string.Empty;
            var color = (Color) colors[52];
            colortbl += string.Format(@"\red{0}\green{1}\blue{2};", color.R, color.G, color.B);
            color = (Color) colors[53];
            colortbl += string.Format(@"\red{0}\green{1}\blue{2};", color.R, color.G, color.B);

            try
            {
                // A font the system rejects leaves the previous topic box font in place.
                topicBox.Font = new Font(topicboxFont.Name, topicboxFont.Size, topicboxFont.FontStyle);
            }
            catch (ArgumentException)
            {
                // Do Nothing
            }
            var topic = Language.ThisIsATestTopic;
            if (Links.UseLinksFont)
            {
                if (Links.UseLinksColor)
                {
                    topic = topic.Replace("https://www.zensalix.com",
                        @"\cf2\ul https://www.zensalix.com\ul0\cf1 ");
                }
                else
                {
                    topic = topic.Replace("https://www.zensalix.com",
                        @"\ul https://www.zensalix.com\ul0 ");
                }
            }
            else if (Links.UseLinksColor)
            {
                topic = topic.Replace("https://www.zensalix.com",
                        @"\cf2 https://www.zensalix.com\cf1 ");
            }
            // Formatting codes are stripped and the text is encoded before it goes into the RTF.
            topic = Messages.Encode(Strings.StripAllRtf(topic, msgFont.FontStyle, false));
            // RTF \fs counts half-points, so a 9 point font is written as \fs18.
            var rtfstring = string.Format(@"{{\rtf1\ansi\ansicpg1252\deff0\deflang1033{{\fonttbl{{\f0\fcharset0 {0};}}}}{{\colortbl ;{1}}}\viewkind4\uc1\pard\cf1\f0\fs{2} {3}}}",
                         topicboxFont.Name, colortbl, topicboxFont.Size * 2, topic);
            topicBox.Rtf = rtfstring;
            topicBox.Modified = false; //only because we set the text above

            // The text view uses entry 22, the same entry the message colours are derived from.
            TextView.BackColor = (Color) colors[22];
            TextView.CreateFont(msgFont.Name, msgFont.Size, msgFont.FontStyle);
            try
            {
                editbox.Font = new Font(editboxFont.Name, editboxFont.Size, editboxFont.FontStyle);
            }
            catch (ArgumentException)
            {
                // Do Nothing
            }
            // A nick column is shown only when the source asked for one, at a fixed width of 100
            // pixels.
            TextView.UseNickColumn = useNickColumn;
            TextView.NickColumnWidth = 100;
            editbox.BackColor = (Color) colors[29];
            editbox.ForeColor = (Color) colors[30];
            editbox.BorderColor = (Color)colors[76];
            editbox.Text = Language.ThisIsJustSomeText;

            // The height is the preferred height plus the border size, 2 pixels and padding on
            // both sides; a preferred height of 20, border 1 and padding 3 give 29.
            editbox.Height = editbox.PreferredHeight + Options.General.BorderSize + 2 + WindowOptions.EditboxPadding * 2;

            // Sample user names and the channel are made bold for the default lines.
            var userHost = Options.Options.BoldiFyText("Dude");
            var userHost2 = Options.Options.BoldiFyText("Dude2");
            var address = $"{"ident"}@{"host.com"}";
            var chan = Options.Options.BoldiFyText("#test");
            TextView.Clear();
            // The Prefix, PrefixSys and ParentText values of an [mts] theme have their tags
            // filled; for native themes they are empty.
            var tags = MtsThemes.Tags();
            var pre = options.ContainsKey("prefix") ? MtsThemes.ReplaceTag(options["prefix"], tags).Trim() : string.Empty;
            var preMts = options.ContainsKey("prefixsys") ? MtsThemes.ReplaceTag(options["prefixsys"], tags).Trim() : string.Empty;
            var parentThemeExt = options.ContainsKey("parentext") ? MtsThemes.ReplaceTag(options["parentext"], tags) : string.Empty;
            // BaseColors is a comma-separated list, and its first four entries fill c1 to c4
            // below.
            var basecols = options.ContainsKey("basecolors") ? options["basecolors"].Split(',') : new string[0];
            // An [mts] PrefixSys overrides the system prefix used in the default lines.
            if (!string.IsNullOrEmpty(preMts))
            {
                prefixSys = preMts;
            }
            // Create default values incase there isnt any, can't use key lookup function here incase its not a mts theme
            if (!options.ContainsKey("join"))
            {
                // The defaults for each event use the system prefix and translated texts. An [mts]
                // theme's own line for an event wins, because it is already in options.
                options.Add("join", prefixSys + " " + string.Format(Language.Joins2, userHost, address, chan));
            }
            if (!options.ContainsKey("part"))
            {
                options.Add("part", prefixSys + " " + string.Format(Language.Parts23, userHost, address, chan,
                                                                    " (parted)"));
            }
            if (!options.ContainsKey("quit"))
            {
                options.Add("quit",
                            prefixSys + " " + string.Format(Language.HasQuitIRC2, userHost, address, "(Going Offline)"));
            }
            if (!options.ContainsKey("topic"))
            {
                options.Add("topic",
                            prefixSys + " " +
                            string.Format(Language.ChangesTopicTo1, userHost, Options.Options.BoldiFyText(Language.ThisIsATestTopic)));
            }
            if (!options.ContainsKey("kick"))
            {
                options.Add("kick",
                            prefixSys + " " + string.Format(Language.WasKickedFrom1By23, userHost2, chan, userHost,
                                                            Language.NoSpamming));
            }
            if (!options.ContainsKey("nick"))
            {
                options.Add("nick", prefixSys + " " + string.Format(Language.IsNowKnownAs1, userHost, userHost2));
            }
            if (!options.ContainsKey("mode"))
            {
                options.Add("mode", prefixSys + " " + string.Format(Language.SetsMode1, userHost, Options.Options.BoldiFyText("+m #test")));
            }
            if (!options.ContainsKey("textchanself"))
            {
                // $status, $user, $pnick and $nick in the user prefix get sample values, so
                // <$pnick> becomes <@Dude>.
                options.Add("textchanself",
                            string.Format(Language._0MyMessage, (prefixUser.Replace("$status", "@").Replace("$user", "Dude").Replace("$pnick", "@Dude").Replace("$nick", "Dude"))));
            }
            if (!options.ContainsKey("textchan"))
            {
                options.Add("textchan",
                            string.Format(Language._0NormalMessage11821Highlighted, prefixUser.Replace("$status", "@").Replace("$user", "Dude").Replace("$pnick", "@Dude").Replace("$nick", "Dude"), '\u0003', Options.Options.BoldiFyText("Dude")));
            }
            if (!options.ContainsKey("actionchanself"))
            {
                options.Add("actionchanself",
                            string.Format(Language._0IsDoingSomeFancyAction, (prefixEmote.Replace("$status", "@").Replace("$user", "Dude").Replace("$pnick", "@Dude").Replace("$nick", "Dude"))));
            }
            if (!options.ContainsKey("ctcp"))
            {
                // CTCP lines use their own prefix instead of the system one.
                options.Add("ctcp", prefixCtcp + " " + string.Format(Language.CTCP0From1, "VERSION", userHost));
            }
            if (!options.ContainsKey("noticechan"))
            {
                options.Add("noticechan", string.Format(Language._0NoticeAllHailMe, userHost));
            }
            // Builds an alias named _thememanager that sets sample variables and echoes one line
            // per event into the @thememanager window. It is written to a temporary file, loaded,
            // run and unloaded further down.
            var sb = new StringBuilder();
            sb.Append("alias _thememanager {");
            sb.Append(Environment.NewLine);
            // Sample values for the %:: variables, which event lines may use.
            sb.Append("\tset %::me " + userHost);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::timestamp $timestamp");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::server irc.libera.chat");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::port 6667");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::address ident@host.com");
            sb.Append(Environment.NewLine);
            // Up to four base colours fill %::c1 to %::c4, and missing ones are left empty;
            // BaseColors 04,12 sets c1 to 04 and c2 to 12.
            sb.Append("\tset %::c1 " + (basecols.Length > 0 ? basecols[0] : string.Empty) + " | set %::c2 " +
                      (basecols.Length > 1 ? basecols[1] : string.Empty) + " | set %::c3 " +
                      (basecols.Length > 2 ? basecols[2] : string.Empty) + " | set %::c4 " +
                      (basecols.Length > 3 ? basecols[3] : string.Empty));
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::pre " + pre);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::nick " + userHost);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::newnick " + userHost2);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::knick " + userHost2);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::address " + address);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::cmode @");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::modes +m #test");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::ctcp VERSION");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::chan " + chan);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::target " + chan);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::text");
            sb.Append(Environment.NewLine);

            // Each metadata line is echoed only when present and not blank, and a spacer line
            // follows.
            if (options.ContainsKey("name") && !string.IsNullOrEmpty(options["name"].Trim(' ')))
            {
                sb.Append("\techo -gn @thememanager Name: " + options["name"]);
                sb.Append(Environment.NewLine);
            }
            if (options.ContainsKey("version") && !string.IsNullOrEmpty(options["version"].Trim(' ')))
            {
                sb.Append("\techo -gn @thememanager Version: " + options["version"]);
                sb.Append(Environment.NewLine);
            }
            if (options.ContainsKey("author") && !string.IsNullOrEmpty(options["author"].Trim(' ')))
            {
                sb.Append("\techo -gn @thememanager Author: " + options["author"]);
                sb.Append(Environment.NewLine);
            }
            if (options.ContainsKey("website") && !string.IsNullOrEmpty(options["website"].Trim(' ')))
            {
                sb.Append("\techo -gn @thememanager Website: " + options["website"]);
                sb.Append(Environment.NewLine);
            }
            if (options.ContainsKey("email") && !string.IsNullOrEmpty(options["email"].Trim(' ')))
            {
                sb.Append("\techo -gn @thememanager Email: " + options["email"]);
                sb.Append(Environment.NewLine);
            }
            if (options.ContainsKey("description") && !string.IsNullOrEmpty(options["description"].Trim(' ')))
            {
                sb.Append("\techo -gn @thememanager Description: " + options["description"]);
                sb.Append(Environment.NewLine);
            }
            sb.Append("\techo -gn @thememanager $chr(160)");
            sb.Append(Environment.NewLine);

            //Join
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            // %:echo holds the echo command with the event colour and, when timestamps are on, the
            // formatted time.
            sb.Append("\tset %:echo echo $color(join) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            // An event value starting with !script inserts the rest as raw script code. Anything
            // else has its tags filled by MtsThemes.ReplaceTag and is echoed through %:echo. For
            // example, !script echo hi inserts echo hi. The same choice follows for every event
            // below.
            var opts = options["join"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["join"], tags));
                sb.Append(Environment.NewLine);
            }

            // Part
            sb.Append("\tset %::text parted");
            // Each event first sets %::text and the ParentText value for its line.
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %:echo echo $color(part) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            opts = options["part"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["part"], tags));
                sb.Append(Environment.NewLine);
            }

            // Quit
            sb.Append("\tset %::text Going Offline");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %:echo echo $color(quit) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            opts = options["quit"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["quit"], tags));
                sb.Append(Environment.NewLine);
            }

            //Topic
            sb.Append("\tset %:echo echo $color(topic) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            // The topic sample text comes from the topic box, whose Text is now the plain text of
            // the RTF set above.
            sb.Append("\tset %::text " + topicBox.Text);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            opts = options["topic"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["topic"], tags));
                sb.Append(Environment.NewLine);
            }

            //Kick
            sb.Append("\tset %::text No Spamming!");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %:echo echo $color(kick) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            opts = options["kick"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["kick"], tags));
                sb.Append(Environment.NewLine);
            }

            // nick
            sb.Append("\tset %:echo echo $color(nick) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            opts = options["nick"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["nick"], tags));
                sb.Append(Environment.NewLine);
            }

            //Mode
            sb.Append("\tset %:echo echo $color(mode) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            opts = options["mode"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["mode"], tags));
                sb.Append(Environment.NewLine);
            }

            //My message
            sb.Append("\tset %:echo echo $color(own) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::text My message");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            opts = options["textchanself"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["textchanself"], tags));
                sb.Append(Environment.NewLine);
            }

            // Message
            sb.Append("\tset %::text Normal message \u000318 $+ Dude $+ \u0003 highlighted");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            sb.Append("\tset %:echo echo $color(normal) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            opts = options["textchan"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["textchan"], tags));
                sb.Append(Environment.NewLine);
            }

            //Action
            sb.Append("\tset %:echo echo $color(action) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::text is doing some fancy action");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            opts = options["actionchanself"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["actionchanself"], tags));
                sb.Append(Environment.NewLine);
            }

            // CTCP
            sb.Append("\tset %:echo echo $color(ctcp) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::text");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            opts = options["ctcp"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["ctcp"], tags));
                sb.Append(Environment.NewLine);
            }

            // Notice
            sb.Append("\tset %:echo echo $color(notice) -gn @thememanager" +
                      (useTimestamp ? " " + time : string.Empty));
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::text All your base are belong to us");
            sb.Append(Environment.NewLine);
            sb.Append("\tset %::parentext \x0003" + parentThemeExt);
            sb.Append(Environment.NewLine);
            opts = options["noticechan"].Split(' ');
            if (opts.Length > 1 && Strings.Compare(opts[0], "!script", true))
            {
                sb.Append("\t" + string.Join(" ", opts, 1, opts.Length - 1));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append("\t%:echo " + MtsThemes.ReplaceTag(options["noticechan"], tags));
                sb.Append(Environment.NewLine);
            }

            // Unsets the variables set above, so none of them outlive the preview.
            sb.Append("\tunset %:echo %::text %::me %::knick %::ctcp %::server %::newnick %::modes %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp");
            sb.Append(Environment.NewLine);
            sb.Append("}");
            sb.Append(Environment.NewLine);

            // An [mts] Script value, which by now is the script's text loaded by LoadMts, is
            // appended after the alias so it loads together with it.
            if (options.ContainsKey("script"))
            {
                sb.Append(options["script"]);
            }

            // The script goes through a temporary thememanager.ini in the configuration folder: it
            // is loaded, the alias is run against the @thememanager window, the script is
            // unloaded, and then the file is deleted.
            var file = Files.Combine(Program.ConfDir, "thememanager.ini");
            Files.WriteFileNoBom(file, sb.ToString(), true);
            Scripting.ExecuteAlias("/!.load -rs " + file, WindowControl.SelectedWindow, null, 0, false, false, false);
            Scripting.ExecuteAlias("/._thememanager", "@thememanager", null, 0, false, false, false);
            Scripting.ExecuteAlias("/!.unload -rs " + file, WindowControl.SelectedWindow, null, 0, false, false, false);
            if (File.Exists(file))
            {
                Files.DeleteFile(file);
            }
            // Focus returns here, and the text view scrolls to the last echoed line.
            Focus();
            TextView.ScrollEnd(false);
        }

        /// <summary>
        /// Layers an [mts] theme over the current fields. Keys from the [mts] section are added to
        /// options only if absent, so values set earlier win; keys from the chosen scheme section
        /// then replace existing ones. After that it applies the font, timestamp, nick column,
        /// colour and nick line settings, and finally swaps the Script key's file name for the
        /// script's text. It returns early, without touching colours, when the file is missing or
        /// the [mts] section is empty.
        /// </summary>
        private void LoadMts(string file, string themesection)
        {
            if (!File.Exists(file))
            {
                return;
            }
            var mts = Ini.ReadIni(file, "mts", false);
            if (mts.Count == 0)
            {
                return;
            }
            // Only a real [mts] theme resets the colour table. For Current, this resets the cloned
            // running colours before the theme's own colours are parsed.
            ColorOptions.InitColors(colors);
            messageColors = Messages.ExtractMessageColors(colors, (Color) colors[22],
                                                          ColorOptions.UseRgbColors);
            foreach (var line in mts)
            {
                // Empty parts are removed, so runs of spaces still separate key and value;
                // 'TimeStamp   on' gives the key TimeStamp and the value on.
                var keyvalue = line.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (keyvalue.Length < 1)
                {
                    continue;
                }
                // Keys already in options win over [mts] keys here.
                if (!options.ContainsKey(keyvalue[0]))
                {
                    options.Add(keyvalue[0], String.Join(" ", keyvalue, 1, keyvalue.Length - 1));
                }
            }

            // Keys from a scheme section replace those taken from [mts].
            if (!string.IsNullOrEmpty(themesection))
            {
                mts = Ini.ReadIni(file, themesection, false);
                foreach (var line in mts)
                {
                    var keyvalue = line.Split(' ');
                    if (keyvalue.Length < 1)
                    {
                        continue;
                    }
                    if (options.ContainsKey(keyvalue[0]))
                    {
                        options.Remove(keyvalue[0]);
                    }
                    options.Add(keyvalue[0], String.Join(" ", keyvalue, 1, keyvalue.Length - 1));
                }
            }

            // FontDefault is name,size. A non-numeric or missing size leaves 9, so Tahoma,10 gives
            // Tahoma at 10.
            if (options.ContainsKey("fontdefault"))
            {
                var font = options["fontdefault"].Split(',');
                if (font.Length > 0)
                {
                    msgFont = new FontItem(font[0], 9, FontStyle.Regular);
                }
                if (font.Length > 1 && Num.IsNumeric(font[1]))
                {
                    msgFont.Size = Num.ToInt(font[1], 9);
                }
            }

            // The timestamp format is converted by Date.ConvertTime, then <c1> to <c4> are filled
            // from BaseColors, or removed when BaseColors is absent.
            if (options.ContainsKey("timestampformat"))
            {
                timeFormat = Date.ConvertTime(options["timestampformat"]);
                if (options.ContainsKey("basecolors"))
                {
                    var basecols = options["basecolors"].Split(',');
                    timeFormat = timeFormat.Replace("<c1>", (basecols.Length > 0 ? basecols[0] : string.Empty));
                    timeFormat = timeFormat.Replace("<c2>", (basecols.Length > 1 ? basecols[1] : string.Empty));
                    timeFormat = timeFormat.Replace("<c3>", (basecols.Length > 2 ? basecols[2] : string.Empty));
                    timeFormat = timeFormat.Replace("<c4>", (basecols.Length > 3 ? basecols[3] : string.Empty));
                }
                else
                {
                    timeFormat = timeFormat.Replace("<c1>", string.Empty);
                    timeFormat = timeFormat.Replace("<c2>", string.Empty);
                    timeFormat = timeFormat.Replace("<c3>", string.Empty);
                    timeFormat = timeFormat.Replace("<c4>", string.Empty);
                }
            }
            // TimeStamp and NickColumn count as on only when their value is on.
            if (options.ContainsKey("timestamp"))
            {
                useTimestamp = Strings.Compare(options["timestamp"], "on", true);
            }
            if (options.ContainsKey("nickcolumn"))
            {
                useNickColumn = Strings.Compare(options["nickcolumn"], "on", true);
            }

            // Both colour keys write into the table; when both exist, Colors is applied second.
            if (options.ContainsKey("rgbcolors"))
            {
                MtsThemes.ParseRgbColors(options["rgbcolors"], colors);
            }
            if (options.ContainsKey("colors"))
            {
                MtsThemes.ParseColors(options["colors"], colors);
            }
            // CLine keys give a palette number N, and entry N plus one is copied from the running
            // ColorOptions table, so 0 reads entry 1. Voice, half-op and op each set two entries;
            // regular and me set one each.
            if (options.ContainsKey("clineregular"))
            {
                if (Num.IsNumeric(options["clineregular"]))
                {
                    colors[28] = ColorOptions.Colors[Num.ToInt(options["clineregular"], 0) + 1];
                }
            }
            if (options.ContainsKey("clinevoice"))
            {
                if (Num.IsNumeric(options["clinevoice"]))
                {
                    colors[34] = ColorOptions.Colors[Num.ToInt(options["clinevoice"], 0) + 1];
                    colors[42] = ColorOptions.Colors[Num.ToInt(options["clinevoice"], 0) + 1];
                }
            }
            if (options.ContainsKey("clinehop"))
            {
                if (Num.IsNumeric(options["clinehop"]))
                {
                    colors[33] = ColorOptions.Colors[Num.ToInt(options["clinehop"], 0) + 1];
                    colors[41] = ColorOptions.Colors[Num.ToInt(options["clinehop"], 0) + 1];
                }
            }
            if (options.ContainsKey("clineopp"))
            {
                if (Num.IsNumeric(options["clineopp"]))
                {
                    colors[32] = ColorOptions.Colors[Num.ToInt(options["clineopp"], 0) + 1];
                    colors[40] = ColorOptions.Colors[Num.ToInt(options["clineopp"], 0) + 1];
                }
            }
            if (options.ContainsKey("clineme"))
            {
                if (Num.IsNumeric(options["clineme"]))
                {
                    colors[39] = ColorOptions.Colors[Num.ToInt(options["clineme"], 0) + 1];
                }
            }

            // A Script key names a file next to the theme. Its text replaces the value, or the
            // value is emptied when the file is missing, so LoadTheme appends either the script or
            // nothing.
            if (!options.ContainsKey("script") || string.IsNullOrEmpty(options["script"].Trim()))
            {
                return;
            }
            var scrfile = Files.Combine(Path.GetDirectoryName(file), options["script"].Trim());
            if (File.Exists(scrfile))
            {
                options["script"] = Files.ReadFileStrDetect(scrfile);
            }
            else
            {
                options["script"] = string.Empty;
            }
        }

        /// <summary>
        /// Runs on each selection. Group nodes disable the buttons and load nothing. Other nodes
        /// enable Use and Save, hide the intro panel and show the preview the first time, allow
        /// Delete for all but Default and Current, and disable Use for Current. The preview is then
        /// loaded.
        /// </summary>
        private void ChangeTheme(object sender, TreebarEventArgs e)
        {
            if (treeView1.SelectedNode == null)
            {
                return;
            }
            if (Strings.Compare(treeView1.SelectedNode.Text, Language.ZensaLixThemes, true) ||
                Strings.Compare(treeView1.SelectedNode.Text, Language.MTSThemes, true))
            {
                button1.Enabled = false;
                button2.Enabled = false;
                button5.Enabled = false;
                return;
            }
            button1.Enabled = true;
            button2.Enabled = true;
            if (panel2.Visible)
            {
                panel2.Visible = false;
                TextView.Visible = true;
                nicklistBox.Visible = true;
                topicBox.Visible = true;
                editbox.Visible = true;
                button1.Enabled = true;
                button2.Enabled = true;
            }
            if (!Strings.Compare(treeView1.SelectedNode.Text, Language.Default, false) &&
                !Strings.Compare(treeView1.SelectedNode.Text, Language.Current, false))
            {
                button5.Enabled = true; // only users themes are deletable
            }
            else
            {
                button5.Enabled = false;
            }
            if (Strings.Compare(treeView1.SelectedNode.Text, Language.Current, false))
            {
                button1.Enabled = false;
            }

            LoadTheme();
            topicBox.ClientSize = new Size(topicBox.Width + 1, topicBox.Height);
            editbox.ClientSize = new Size(editbox.Width + 1, editbox.Height);
        }

        /// <summary>
        /// Clears any status message, then applies the selection. Native themes and Default open
        /// the apply dialog with the parts found, whether scripts exist, and whether this is
        /// Default. Other selections apply only colours, fonts and prefixes, after a warning that
        /// the user must confirm.
        /// </summary>
        private void ApplyTheme(object sender, EventArgs e)
        {
            timer.Stop();
            label3.Text = string.Empty;
            if (treeView1.SelectedNode == null)
            {
                return;
            }

            if (treeView1.SelectedNode.Parent == treeView1.Nodes[Language.ZensaLixThemes] ||
                treeView1.SelectedNode == treeView1.Nodes[Language.Default])
            {
                using (var applytheme = new ApplyTheme(hasColors, hasFonts, hasPrefix, hasBackgrounds,
                                                       hasIcons, hasNicklistIcons, hasNicklistColors, hasEmoticons,
                                                       hasSounds, scripts.Length != 0,
                                                       treeView1.SelectedNode == treeView1.Nodes[Language.Default]))
                {
                    applytheme.ShowDialog(this);
                }
                return;
            }

            if (RtlAwareBox.Show(this, Language.AllYourCurrentThemeColors, Language.Warning, MessageBoxButtons.OKCancel,
                                 MessageBoxIcon.Warning) != DialogResult.OK)
            {
                return;
            }
            ApplyTheme(true, true, true, false,
                       false, false, false, false, false, false);
        }

        /// <summary>
        /// Suggests a file name from the selection: a theme's own name, the parent theme for an
        /// [mts] scheme, or MyTheme.ini otherwise. The save dialog gets the compression state, the
        /// section flags and the metadata, each empty when absent.
        /// </summary>
        private void SaveTheme(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode == null)
            {
                return;
            }
            var fileName = "MyTheme.ini";
            if (treeView1.SelectedNode.Parent != null)
            {
                if (treeView1.SelectedNode.Parent == treeView1.Nodes[Language.MTSThemes] ||
                    treeView1.SelectedNode.Parent == treeView1.Nodes[Language.ZensaLixThemes])
                {
                    fileName = treeView1.SelectedNode.Text;
                }
                else if (treeView1.SelectedNode.Parent.Parent == treeView1.Nodes[Language.MTSThemes])
                {
                    fileName = treeView1.SelectedNode.Parent.Text;
                }
            }

            using (
                var savetheme = new SaveTheme(fileName, compressed, hasBackgrounds, hasIcons,
                                              hasNicklistIcons, hasNicklistColors, hasEmoticons, hasSounds,
                                              options.ContainsKey("name") ? options["name"] : string.Empty,
                                              options.ContainsKey("version") ? options["version"] : string.Empty,
                                              options.ContainsKey("author") ? options["author"] : string.Empty,
                                              options.ContainsKey("website") ? options["website"] : string.Empty,
                                              options.ContainsKey("email") ? options["email"] : string.Empty,
                                              options.ContainsKey("description") ? options["description"] : string.Empty))
            {
                savetheme.ShowDialog(this);
            }
        }

        /// <summary>
        /// Copies the selected theme under a name entered in a popup and reloads; the original file
        /// stays. The name is trimmed at the start and has / removed. An empty name or an existing
        /// target ends it silently, and a copy error is shown.
        /// </summary>
        private void Rename(object sender, EventArgs e)
        {
            string file = string.Empty;
            if (treeView1.SelectedNode != null && treeView1.SelectedNode.Parent != null)
            {
                if (treeView1.SelectedNode.Parent == treeView1.Nodes[Language.MTSThemes] ||
                    treeView1.SelectedNode.Parent == treeView1.Nodes[Language.ZensaLixThemes])
                {
                    file = Files.Combine(path, treeView1.SelectedNode.Name);
                }
            }
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            using (
                MainForm.Popup = new Popup(this, Language.Rename, Language.File,
                                    Path.GetFileNameWithoutExtension(file), "e", new List<string>()))
            {
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(this)) != DialogResult.OK)
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(Options.Options.MainForm.PopupString.TrimStart()))
            {
                return;
            }
            var dir = Path.GetDirectoryName(file);
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            var newFile = Files.Combine(dir, Options.Options.MainForm.PopupString.TrimStart().Replace("/", string.Empty) + Path.GetExtension(file));
            if (File.Exists(newFile))
            {
                return;
            }
            try
            {
                File.Copy(file, newFile);
                Reload(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                RtlAwareBox.Show(this, Language.Error, string.Format(Language.ThereWasAnErrorSaving, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the themes web page through Files.OpenLink.
        /// </summary>
        private static void LinkLabel1LinkClicked(object sender, EventArgs e)
        {
            Files.OpenLink("https://www.zensalix.com/themes/");
        }

        /// <summary>
        /// Lets the user pick a theme file and installs it; a cancelled or missing choice does
        /// nothing.
        /// </summary>
        private void OpenInstallTheme(object sender, EventArgs e)
        {
            var filename =
                Choose.SelectFile(MainForm.GetTopForm(this), string.Empty, ZensaLix.Properties.Resources.ThemeFiles);
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                return;
            }
            InstallTheme(filename);
        }

        private void CloseForm(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks for confirmation, removes the selected theme and selects Current, which reloads the
        /// preview through ChangeTheme. Errors are shown in a message box.
        /// </summary>
        private void DeleteTheme(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode == null || !File.Exists(treeView1.SelectedNode.Tag.ToString()))
            {
                return;
            }

            if (RtlAwareBox.Show(this, Language.AreYouSureYouWantToDeleteThisTheme, Language.Delete,
                                 MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
            {
                return;
            }

            try
            {
                DeleteTheme(treeView1.SelectedNode);
                treeView1.SelectedNode = treeView1.Nodes[Language.Current];
                treeView1.Focus();
            }
            catch (Exception ez)
            {
                RtlAwareBox.Show(this, string.Format(Language.ThereWasAnErrorDeletingTheTheme, ez.Message), Language.Error,
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sends a theme to the recycle bin and removes its node. A theme stored in the Themes
        /// folder itself goes alone. A theme in a subfolder, as [mts] installs are, takes the whole
        /// folder with it, after the [mts] cache is cleared and any of its files loaded as scripts
        /// are unloaded. For example, a tag of Themes\Cool\Cool.mts removes the Cool folder.
        /// </summary>
        private void DeleteTheme(TreebarNode treeNode)
        {
            if (treeNode == null)
            {
                return;
            }

            var dir = Path.GetDirectoryName(treeNode.Tag.ToString());
            if (!Strings.Compare(dir, remotePath, true))
            {
                // Delete folder if in its own mts folder
                if (dir != null)
                {
                    MtsThemes.RemoveCache();
                    var files = Files.SortedFiles(dir);
                    foreach (var file in files)
                    {
                        if (Scripting.LoadedScripts.Contains(file))
                        {
                            Scripting.ExecuteAlias("/!.unload -rs " + file, WindowControl.SelectedWindow, null, 0, false, false, false);
                        }
                    }
                    FileOperation.MoveToRecycleBin(dir);
                }
            }
            else
            {
                FileOperation.MoveToRecycleBin(treeNode.Tag.ToString());
            }
            if (treeNode.Parent != null)
            {
                treeNode.Parent.Nodes.Remove(treeNode);
            }
        }

        /// <summary>
        /// Installs a theme file, which must contain the native header or an [mts] line. A theme
        /// with the same name is deleted first once the user confirms. A native theme is copied
        /// into the Themes folder. An [mts] theme gets a subfolder named after the file and
        /// receives the theme file, its Script file and the images named by its image keys, each
        /// resolved against the source folder. A node is added, with scheme children for [mts], and
        /// selected.
        /// </summary>
        private void InstallTheme(string filename)
        {
            var valid = false;
            var data = Decompress(filename);
            foreach (var line in data)
            {
                if (line.StartsWith("#ZensaLix Theme", StringComparison.OrdinalIgnoreCase) ||
                    line.StartsWith("[mts]", StringComparison.OrdinalIgnoreCase))
                {
                    valid = true;
                }
            }
            if (!valid)
            {
                RtlAwareBox.Show(this, Language.ThisisnotanZensaLix, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Creates the Themes folder on the first install; a failure ends the install with a
            // message.
            if (!System.IO.Directory.Exists(remotePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(remotePath);
                }
                catch (Exception ex)
                {
                    RtlAwareBox.Show(this, string.Format(Language.Therewasanerrorinstallingthetheme, ex.Message), Language.Error,
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // mtsPath starts as the Themes folder and becomes the theme's subfolder when an [mts]
            // line is met; every collected file is copied there.
            var mtsPath = remotePath;
            var filenameWithoutExt = Path.GetFileNameWithoutExtension(filename);
            if (filenameWithoutExt == null)
            {
                return;
            }
            try
            {
                // A name clash in either group asks whether to replace. Cancel keeps the old
                // theme, and OK deletes it first.
                if (treeView1.Nodes[Language.ZensaLixThemes].Nodes.ContainsKey(filenameWithoutExt) ||
                    treeView1.Nodes[Language.MTSThemes].Nodes.ContainsKey(filenameWithoutExt))
                {
                    if (RtlAwareBox.Show(this, string.Format(Language.Thereisalreadyathemenamed, Path.GetFileName(filename)),
                                         Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
                        DialogResult.Cancel)
                    {
                        return;
                    }

                    if (treeView1.Nodes[Language.ZensaLixThemes].Nodes.ContainsKey(filenameWithoutExt))
                    {
                        DeleteTheme(treeView1.Nodes[Language.ZensaLixThemes].Nodes[filenameWithoutExt]);
                    }
                    else if (treeView1.Nodes[Language.MTSThemes].Nodes.ContainsKey(filenameWithoutExt))
                    {
                        DeleteTheme(treeView1.Nodes[Language.MTSThemes].Nodes[filenameWithoutExt]);
                    }
                }
            }
            catch (Exception er)
            {
                RtlAwareBox.Show(this, string.Format(Language.Therewasanerrorinstallingthetheme, er.Message), Language.Error,
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // path here is the folder of the source file and hides the field; relative Script and
            // image entries resolve against it.
            var @fileName = Path.GetFileName(filename);
            var path = Path.GetDirectoryName(filename);
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(path))
            {
                return;
            }
            // Collects every file to copy, not just scripts: the theme file itself, its Script
            // file and its images.
            var scripts = new List<string>();
            TreebarNode selectNode = null;
            var mts = false;
            foreach (var line in data)
            {
                var bits = line.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (bits.Length < 1)
                {
                    continue;
                }

                // A native theme adds one node under the Themes folder and stops reading.
                if (line.StartsWith("#ZensaLix Theme", StringComparison.OrdinalIgnoreCase))
                {
                    //Non mts theme (newer theme)
                    var node = new TreebarNode();
                    node.Name = filenameWithoutExt;
                    node.Text = filenameWithoutExt;
                    node.Tag = Files.Combine(remotePath, fileName);
                    treeView1.Nodes[Language.ZensaLixThemes].Nodes.Add(node);
                    selectNode = node;
                    scripts.Add(filename);
                    break; //can't load both formats
                }
                if (Strings.Compare(bits[0], "[mts]", true))
                {
                    //Can't have a non unique mts name..
                    mtsPath = Files.Combine(remotePath, filenameWithoutExt);
                    try
                    {
                        if (!Directory.Exists(mtsPath))
                        {
                            Directory.CreateDirectory(mtsPath);
                        }
                    }
                    catch (Exception er)
                    {
                        RtlAwareBox.Show(this, string.Format(Language.Therewasanerrorinstallingthetheme, er.Message), Language.Error,
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    var node = new TreebarNode();
                    node.Name = filenameWithoutExt;
                    node.Text = filenameWithoutExt;
                    node.Tag = Files.Combine(mtsPath, fileName);
                    treeView1.Nodes[Language.MTSThemes].Nodes.Add(node);
                    selectNode = node;
                    mts = true;
                    scripts.Add(filename);
                }
                // Scheme lines add children as in ScanThemeFiles, all tagged with the installed
                // file path.
                if (mts && bits[0].StartsWith("Scheme", StringComparison.OrdinalIgnoreCase))
                {
                    if (treeView1.Nodes[Language.MTSThemes].Nodes[filenameWithoutExt].Nodes.Count == 0)
                    {
                        var nodeD = new TreebarNode();
                        nodeD.Name = Language.NoScheme;
                        nodeD.Text = Language.NoScheme;
                        nodeD.Tag = Files.Combine(mtsPath, fileName);
                        treeView1.Nodes[Language.MTSThemes].Nodes[filenameWithoutExt].Nodes.Add(nodeD);
                    }

                    var nodeS = new TreebarNode();
                    nodeS.Name = bits[0];
                    nodeS.Text = string.Join(" ", bits, 1, bits.Length - 1);
                    nodeS.Tag = Files.Combine(mtsPath, fileName);
                    treeView1.Nodes[Language.MTSThemes].Nodes[filenameWithoutExt].Nodes.Add(nodeS);
                }

                // Image keys may start with fill or photo, which is skipped so that only the path
                // remains; ImageChan fill bg.jpg collects bg.jpg.
                if (mts && Strings.Compare(bits[0], "script", true))
                {
                    var scrfile = string.Join(" ", bits, 1, bits.Length - 1).Trim();
                    if (!string.IsNullOrEmpty(scrfile))
                    {
                        scripts.Add(Files.Combine(@path, scrfile));
                    }
                }
                else if (mts)
                {
                    if (Strings.Compare(bits[0], "imagestatus", true) ||
                        Strings.Compare(bits[0], "ImageChan", true) ||
                        Strings.Compare(bits[0], "ImageQuery", true) ||
                        Strings.Compare(bits[0], "ImageMirc", true) ||
                        Strings.Compare(bits[0], "ImageToolbar", true) ||
                        Strings.Compare(bits[0], "ImageButtons", true) ||
                        Strings.Compare(bits[0], "ImageSwitchbar", true))
                    {
                        if (bits.Length > 1)
                        {
                            if (Strings.Compare(bits[1], "fill", true) || Strings.Compare(bits[1], "photo", true))
                            {
                                var image = string.Join(" ", bits, 2, bits.Length - 2).Trim();
                                if (string.IsNullOrEmpty(image))
                                {
                                    continue;
                                }
                                var scrfile = Files.Combine(@path, image);
                                scripts.Add(scrfile);
                                continue;
                            }
                        }
                        var image2 = string.Join(" ", bits, 1, bits.Length - 1).Trim();
                        if (!string.IsNullOrEmpty(image2))
                        {
                            scripts.Add(Files.Combine(@path, image2));
                        }
                    }
                }
            }

            // With nothing to copy, the file is reported as not a theme.
            if (scripts.Count == 0)
            {
                RtlAwareBox.Show(this, Language.ThisisnotanZensaLix, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Missing files are skipped and existing copies are overwritten. Selecting the new
            // node loads its preview through ChangeTheme.
            try
            {
                for (var i = 0; i < scripts.Count; i++)
                {
                    if (!File.Exists(scripts[i]))
                    {
                        continue;
                    }
                    var filenameOnly = Path.GetFileName(scripts[i]);
                    if (string.IsNullOrEmpty(filenameOnly))
                    {
                        continue;
                    }
                    File.Copy(scripts[i], Files.Combine(mtsPath, filenameOnly), true);
                }
                if (selectNode == null)
                {
                    return;
                }
                treeView1.SelectedNode = selectNode;
                treeView1.Focus();
            }
            catch (Exception er)
            {
                RtlAwareBox.Show(this, string.Format(Language.Therewasanerrorinstallingthetheme, er.Message), Language.Error,
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Decodes a theme sound value into the event's entry, creating the entry first when it is
        /// absent.
        /// </summary>
        private void SetSound(string sound, SoundEvent soundEvent)
        {
            if (!soundEvents.ContainsKey(soundEvent))
            {
                soundEvents.Add(soundEvent, new SoundItem());
            }
            if (string.IsNullOrEmpty(sound)) //no sound
            {
                soundEvents[soundEvent].Play = 0;
                soundEvents[soundEvent].File = string.Empty;
                return;
            }
            // The literal 1 sets Play 1 with no file.
            if (Strings.Compare(sound, "1", false))
            {
                soundEvents[soundEvent].Play = 1;
                soundEvents[soundEvent].File = string.Empty;
                return;
            }
            soundEvents[soundEvent].Play = 2; // not Options.SoundOptions.SoundPlay.Custom cos we want this to be specific to the theme not sound options
            soundEvents[soundEvent].File = sound;
        }

        /// <summary>
        /// Unpacks an embedded name£base64 value into the theme cache and returns the new file's
        /// path. Values without £, and any failure while creating folders or writing, give an empty
        /// string.
        /// </summary>
        private string ApplyFile(string file)
        {
            var split = file.Split('£');
            if (split.Length > 1)
            {
                try
                {
                    if (!Directory.Exists(Files.Combine(Program.ConfDir, "Cache")))
                    {
                        Directory.CreateDirectory(Files.Combine(Program.ConfDir, "Cache"));
                    }
                    if (!Directory.Exists(cacheFolder))
                    {
                        Directory.CreateDirectory(cacheFolder);
                    }

                    // Only the file name part is used, and ., .. or empty names are refused, so
                    // the file always lands directly in the cache folder.
                    var name = Path.GetFileName(split[0]);
                    if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                    {
                        return string.Empty;
                    }
                    var newfile = Files.Combine(cacheFolder, name);
                    // An existing file is never overwritten; a counter prefix is added instead, so
                    // a second bg.png becomes (1) bg.png, then (2) bg.png.
                    var i = 0;
                    while (File.Exists(newfile))
                    {
                        i++;
                        newfile = Files.Combine(cacheFolder, "(" + i + ") " + name);
                    }
                    Files.Base64ToFile(newfile, split[1]);
                    // The returned path is in the form Files.ReplacePath produces, which is what
                    // the config stores.
                    return Files.ReplacePath(newfile);
                }
                catch
                {
                    // Do Nothing
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Shows the drop effect for any dragged file list.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            base.OnDragOver(e);
        }

        /// <summary>
        /// Each dropped path is installed separately, so each one can show its own prompts.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 0)
                {
                    return;
                }
                for (var i = 0; i < files.Length; i++)
                {
                    var file = new FileInfo(files[i]);
                    InstallTheme(file.FullName);
                }
            }

            base.OnDragDrop(e);
        }

        /// <summary>
        /// Saves the splitter position and clears the main form's ThemeManager reference before
        /// closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Options.Options.LastThemeSplit = splitContainer1.SplitterDistance;
            Files.SaveConfig("Misc", "LastThemeSplit", Options.Options.LastThemeSplit.ToString());

            Options.Options.MainForm.ThemeManager = null;
            base.OnClosing(e);
        }

        /// <summary>
        /// Background painting is skipped because the docked panels cover the whole client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// F5 reloads, Ctrl+S saves, and the key bound to the global CtrlD shortcut toggles desktop
        /// mode; handled keys are suppressed.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Modifiers == 0 && e.KeyCode == Keys.F5)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                Reload(this, EventArgs.Empty);
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.S)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                SaveTheme(this, EventArgs.Empty);
            }
            else if (Shortcuts.GlobalShortcuts.ContainsKey(GlobalShortcutsEnum.CtrlD) &&
                     Shortcuts.GlobalShortcuts[GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ToggleDesktop();
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// System menu commands with the two custom ids toggle desktop mode or on-top and stop
        /// here; everything else goes to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SYSCOMMAND)
            {
                try
                {
                    // Converting wParam to int can throw for values outside the int range, so
                    // failures fall through to the base handler.
                    int wParam = (int) m.WParam;
                    switch (wParam)
                    {
                        case Mymenu1:
                            ToggleDesktop();
                            return;
                        case Mymenu2:
                            ToggleOnTop();
                            return;
                    }
                }
                catch
                {
                    // Do Nothing
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Inserts the desktop and on-top items and a separator at positions 0 to 2 of the system
        /// menu, removing earlier copies first so that repeated calls do not stack items. The
        /// desktop item is checked when the window has no owner, and the on-top item when the
        /// window is top-most. The desktop label shows its shortcut after a tab.
        /// </summary>
        private void CreateMenu()
        {
            RemoveMenu();
            var hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
            var menu1Flags = (uint)NativeMethods.MenuFlags.MF_BYPOSITION;
            var menu2Flags = (uint)NativeMethods.MenuFlags.MF_BYPOSITION;
            if (Owner == null)
            {
                menu1Flags |= (uint)NativeMethods.MenuFlags.MF_CHECKED;
            }
            if (Strings.CheckTopMost(this))
            {
                menu2Flags |= (uint)NativeMethods.MenuFlags.MF_CHECKED;
            }
            NativeMethods.InsertMenu(hSysMenu, 0, menu1Flags, Mymenu1, Language.ShowOnDesktop + "\t" + Shortcuts.GetShortcut(GlobalShortcutsEnum.CtrlD));
            NativeMethods.InsertMenu(hSysMenu, 1, menu2Flags, Mymenu2, Language.OnTop);
            NativeMethods.InsertMenu(hSysMenu, 2, (uint)(NativeMethods.MenuFlags.MF_SEPARATOR | NativeMethods.MenuFlags.MF_BYPOSITION), 0, string.Empty);
        }

        /// <summary>
        /// Searches up to 100 system menu positions for the desktop item id. When it is found, the
        /// first three items, which CreateMenu placed at positions 0 to 2, are removed; otherwise
        /// nothing is removed.
        /// </summary>
        private void RemoveMenu()
        {
            var hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
            var index = 0;
            var found = -1;
            for (; index < 100; index++)
            {
                var itemInfo = new NativeMethods.MENUITEMINFO(NativeMethods.MIIM.ID | NativeMethods.MIIM.STRING);
                if (!NativeMethods.GetMenuItemInfo(hSysMenu, (uint) index, true, itemInfo))
                {
                    break;
                }
                if (itemInfo.wID == Mymenu1)
                {
                    found = index;
                    break;
                }
            }
            if (found <= -1)
            {
                return;
            }
            NativeMethods.RemoveMenu(hSysMenu, 0, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
            NativeMethods.RemoveMenu(hSysMenu, 0, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
            NativeMethods.RemoveMenu(hSysMenu, 0, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
        }

        /// <summary>
        /// The system menu needs a window handle, so the items are added once it exists and rebuilt
        /// on TopMost and desktop changes.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            CreateMenu();
        }

        /// <summary>
        /// Shift-click opens the online help page; a plain click runs the help command with
        /// underscores turned into spaces.
        /// </summary>
        private void HelpButton1OnClick(object sender, EventArgs e)
        {
            const string help = "Themes_Dialog";

            if (ModifierKeys == Keys.Shift)
            {
                Files.OpenLink("https://dev.zensalix.com/projects/zensalix/wiki/" + help);
            }
            else
            {
                Scripting.ExecuteAlias("/!.help " + help.Replace("_", " "), WindowControl.SelectedWindow, null, 0, false, false, false);
            }
        }

        #region Designer Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.treeView1 = new ZensaLix.GUI.Controls.CustomTreeview2();
            this.splitContainer1 = new ZensaLix.GUI.Controls.CustomSplitContainer();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button5 = new ZensaLix.GUI.Controls.CustomButton();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.button4 = new ZensaLix.GUI.Controls.CustomButton();
            this.button3 = new ZensaLix.GUI.Controls.CustomButton();
            this.button2 = new ZensaLix.GUI.Controls.CustomButton();
            this.button1 = new ZensaLix.GUI.Controls.CustomButton();
            this.label3 = new System.Windows.Forms.Label();
            this.topPanel1 = new ZensaLix.GUI.Controls.TopPanel();
            this.helpButton1 = new ZensaLix.GUI.Controls.HelpButton();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // treeView1
            //
            this.treeView1.DrawBorder = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(152, 437);
            this.treeView1.TabIndex = 0;
            //
            // splitContainer1
            //
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 30);
            this.splitContainer1.Name = "splitContainer1";
            //
            // splitContainer1.Panel1
            //
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            //
            // splitContainer1.Panel2
            //
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Size = new System.Drawing.Size(1000, 437);
            this.splitContainer1.SplitterDistance = 116;
            this.splitContainer1.SplitterWidth = 15;
            this.splitContainer1.TabIndex = 0;
            //
            // panel2
            //
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(844, 437);
            this.panel2.TabIndex = 0;
            //
            // pictureBox1
            //
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Location = new System.Drawing.Point(800, 18);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(250, 13);
            this.label2.TabIndex = 1;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.label1.Location = new System.Drawing.Point(16, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(94, 13);
            this.label1.TabIndex = 0;
            //
            // panel1
            //
            this.panel1.Controls.Add(this.helpButton1);
            this.panel1.Controls.Add(this.button5);
            this.panel1.Controls.Add(this.linkLabel1);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.button4);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 467);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1000, 37);
            this.panel1.TabIndex = 1;
            //
            // button5
            //
            this.button5.Enabled = false;
            this.button5.Location = new System.Drawing.Point(174, 5);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(75, 23);
            this.button5.TabIndex = 2;
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.DeleteTheme);
            //
            // linkLabel1
            //
            this.linkLabel1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(910, 10);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(87, 13);
            this.linkLabel1.TabIndex = 5;
            this.linkLabel1.TabStop = true;
            //
            // button4
            //
            this.button4.Location = new System.Drawing.Point(336, 5);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 23);
            this.button4.TabIndex = 4;
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.CloseForm);
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(415, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 23);
            //
            // button3
            //
            this.button3.Location = new System.Drawing.Point(255, 5);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 3;
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.OpenInstallTheme);
            //
            // button2
            //
            this.button2.Enabled = false;
            this.button2.Location = new System.Drawing.Point(93, 5);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.SaveTheme);
            //
            // button1
            //
            this.button1.Enabled = false;
            this.button1.Location = new System.Drawing.Point(12, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.ApplyTheme);
            //
            // topPanel1
            //
            this.topPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel1.Location = new System.Drawing.Point(0, 0);
            this.topPanel1.Name = "topPanel1";
            this.topPanel1.Size = new System.Drawing.Size(1000, 30);
            this.topPanel1.TabIndex = 0;
            //
            // panel3
            //
            this.panel3.Controls.Add(this.splitContainer1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 30);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(15);
            this.panel3.Size = new System.Drawing.Size(590, 681);
            this.panel3.TabIndex = 1;
            //
            // helpButton1
            //
            this.helpButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.helpButton1.FlatAppearance.BorderSize = 0;
            this.helpButton1.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.helpButton1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.helpButton1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.helpButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.helpButton1.Location = new System.Drawing.Point(415, 5);
            this.helpButton1.Margin = new System.Windows.Forms.Padding(0);
            this.helpButton1.Name = "helpButton1";
            this.helpButton1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.helpButton1.Size = new System.Drawing.Size(25, 25);
            this.helpButton1.TabIndex = 1;
            this.helpButton1.UseVisualStyleBackColor = true;
            this.helpButton1.Click += new System.EventHandler(this.HelpButton1OnClick);
            //
            // ThemeManager
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 500);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.topPanel1);
            this.Controls.Add(this.panel1);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
