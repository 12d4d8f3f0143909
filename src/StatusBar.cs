/*
 * Builds the main window's status strip of six labels and the handlers behind them. Clicks become
 * typed commands run through the main form's output parser for the selected window, or option
 * changes such as the sound switch and the media-player choice. A right-click menu of player
 * choices exists only while the mouse is over a label: entering a label builds a fresh menu, and
 * leaving it sets the menu back to null. Toggle shows or hides the strip and, when a window is
 * selected, uses a short timer on that window to re-scroll it once the new visibility has taken
 * effect.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI;

namespace ZensaLix
{
    public sealed class StatusBar : StatusStrip
    {
        /// <summary>
        /// The owner form, used for the selected window, command parsing, the nick prompt, the
        /// player and the toolbar.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// The handlers in this class compare against these fields, so whatever label a field holds
        /// is the one they treat as nick, media and so on.
        /// </summary>
        private StatusLabel toolStripStatusLabel1;
        private StatusLabel toolStripStatusLabel2;
        private StatusLabel toolStripStatusLabel3;
        private StatusLabel toolStripStatusLabel4;
        private StatusLabel toolStripStatusLabel42;
        private StatusLabel toolStripStatusLabel5;

        public StatusBar(MainForm mainForm)
        {
            this.mainForm = mainForm;

            toolStripStatusLabel1 = new StatusLabel();
            toolStripStatusLabel2 = new StatusLabel();
            toolStripStatusLabel3 = new StatusLabel();
            toolStripStatusLabel4 = new StatusLabel();
            toolStripStatusLabel5 = new StatusLabel();
            toolStripStatusLabel42 = new StatusLabel();

            // 
            // toolStripStatusLabel1
            //
            toolStripStatusLabel1.BorderSides = ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Right;
            // This label has no click handler and no text set here, so it shows only what other
            // code writes into it.
            toolStripStatusLabel1.BorderStyle = Border3DStyle.SunkenOuter;
            toolStripStatusLabel1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripStatusLabel1.Size = new Size(4, 19);
            toolStripStatusLabel1.MouseEnter += StatusStripMouseEnter;
            toolStripStatusLabel1.MouseLeave += StatusStripMouseLeave;
            // 
            // toolStripStatusLabel2
            // 
            toolStripStatusLabel2.BorderSides = ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Right;
            toolStripStatusLabel2.BorderStyle = Border3DStyle.SunkenOuter;
            toolStripStatusLabel2.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripStatusLabel2.Size = new Size(4, 19);
            // This label holds the nick, possibly with a mode prefix; clicking it opens the
            // change-nick prompt.
            toolStripStatusLabel2.ToolTipText = Language.ClickToChangeNick;
            toolStripStatusLabel2.MouseEnter += StatusStripMouseEnter;
            toolStripStatusLabel2.MouseLeave += StatusStripMouseLeave;
            toolStripStatusLabel2.Click += StatusChangeUserNick;
            // 
            // toolStripStatusLabel3
            // 
            toolStripStatusLabel3.BackgroundImageLayout = ImageLayout.None;
            toolStripStatusLabel3.BorderSides = ToolStripStatusLabelBorderSides.Left;
            toolStripStatusLabel3.BorderStyle = Border3DStyle.SunkenOuter;
            toolStripStatusLabel3.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripStatusLabel3.Size = new Size(61, 19);
            toolStripStatusLabel3.Text = Language.Lag + " 0 ms";
            // Starts hidden with a zero reading; clicking it runs /lag.
            toolStripStatusLabel3.Visible = false;
            toolStripStatusLabel3.MouseEnter += StatusStripMouseEnter;
            toolStripStatusLabel3.MouseLeave += StatusStripMouseLeave;
            toolStripStatusLabel3.Click += ShowLag;
            // 
            // toolStripStatusLabel42
            // 
            toolStripStatusLabel42.BackgroundImageLayout = ImageLayout.None;
            toolStripStatusLabel42.BorderSides = ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Right;
            toolStripStatusLabel42.BorderStyle = Border3DStyle.SunkenOuter;
            toolStripStatusLabel42.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripStatusLabel42.Size = new Size(61, 19);
            toolStripStatusLabel42.Text = String.Format(Language.Sound0, Language.ON);
            toolStripStatusLabel42.Visible = false;
            toolStripStatusLabel42.MouseEnter += StatusStripMouseEnter;
            toolStripStatusLabel42.MouseLeave += StatusStripMouseLeave;
            // Each click flips the sound option and rewrites this label's text.
            toolStripStatusLabel42.Click += ToggleSound;
            // 
            // toolStripStatusLabel4
            // 
            toolStripStatusLabel4.BackgroundImageLayout = ImageLayout.None;
            toolStripStatusLabel4.BorderSides = ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Right;
            toolStripStatusLabel4.BorderStyle = Border3DStyle.SunkenOuter;
            // DisplayStyle None hides the media text until a player is picked. ChangeMediaPlayer
            // and the menu check marks treat Text versus None as the on/off flag.
            toolStripStatusLabel4.DisplayStyle = ToolStripItemDisplayStyle.None;
            toolStripStatusLabel4.Size = new Size(269, 19);
            // Spring lets this label take the strip's leftover width.
            toolStripStatusLabel4.Spring = true;
            toolStripStatusLabel4.MouseEnter += StatusStripMouseEnter;
            toolStripStatusLabel4.MouseLeave += StatusStripMouseLeave;
            toolStripStatusLabel4.Click += ShowNowplaying;
            // 
            // toolStripStatusLabel5
            // 
            toolStripStatusLabel5.AutoSize = false;
            toolStripStatusLabel5.BorderSides = ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Right;
            toolStripStatusLabel5.BorderStyle = Border3DStyle.SunkenOuter;
            toolStripStatusLabel5.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripStatusLabel5.Size = new Size(180, 19);
            toolStripStatusLabel5.Text = String.Empty;
            toolStripStatusLabel5.Visible = false;
            toolStripStatusLabel5.MouseEnter += StatusStripMouseEnter;
            toolStripStatusLabel5.MouseLeave += StatusStripMouseLeave;
            toolStripStatusLabel5.Click += ShowBw;

            // 
            // this
            // 
            BackgroundImageLayout = ImageLayout.None;
            // The order here is the left-to-right order on the strip, with the sound label between
            // the lag and media labels.
            Items.AddRange(new ToolStripItem[] {
            toolStripStatusLabel1,
            toolStripStatusLabel2,
            toolStripStatusLabel3,
            toolStripStatusLabel42,
            toolStripStatusLabel4,
            toolStripStatusLabel5});
            Location = new Point(0, 252);
            Name = "StatusBar";
            ShowItemToolTips = true;
            Size = new Size(292, 24);
            // The whole strip starts hidden; Toggle shows it.
            Visible = false;
        }

        /// <summary>
        /// The setters only replace the field: the new label is not added to Items or wired to any
        /// handler.
        /// </summary>
        public StatusLabel ToolStripStatusLabel1
        {
            get { return toolStripStatusLabel1; }
            set { toolStripStatusLabel1 = value; }
        }

        public StatusLabel ToolStripStatusLabel2
        {
            get { return toolStripStatusLabel2; }
            set { toolStripStatusLabel2 = value; }
        }

        public StatusLabel ToolStripStatusLabel3
        {
            get { return toolStripStatusLabel3; }
            set { toolStripStatusLabel3 = value; }
        }

        public StatusLabel ToolStripStatusLabel4
        {
            get { return toolStripStatusLabel4; }
            set { toolStripStatusLabel4 = value; }
        }

        public StatusLabel ToolStripStatusLabel42
        {
            get { return toolStripStatusLabel42; }
            set { toolStripStatusLabel42 = value; }
        }

        public StatusLabel ToolStripStatusLabel5
        {
            get { return toolStripStatusLabel5; }
            set { toolStripStatusLabel5 = value; }
        }

        /// <summary>
        /// Returns Visible as read back after the change, which WinForms reports as false while a
        /// parent is hidden. When vis already matches, only the final assignment runs.
        /// </summary>
        public bool Toggle(bool vis)
        {
            if (vis != Visible)
            {
                // The timer path runs only if the selected window is a key in the window
                // dictionary and its entry is not null; otherwise the visibility is simply set.
                if (mainForm.WindowControl.Windows.ContainsKey(mainForm.WindowControl.SelectedWindow))
                {
                    FormWindow fw = mainForm.WindowControl.Windows[mainForm.WindowControl.SelectedWindow];

                    if (fw != null)
                    {
                        if (fw.ToggleTimer == null)
                        {
                            // A timer already on the window is reused, with its interval set again
                            // below.
                            fw.ToggleTimer = new Timer();
                        }
                        fw.ToggleTimer.Interval = 100;
                        // Every 100 ms the handler checks whether the strip has reached the
                        // requested state. Once it has, the timer is stopped and cleared, and the
                        // window is scrolled up and then to the bottom.
                        fw.ToggleTimer.Tick += (o, args) =>
                        {
                            if ((!vis && !Visible) || (vis && Visible))
                            {
                                // Guards against the field already having been cleared by another
                                // tick handler attached to the same timer.
                                if (fw.ToggleTimer != null)
                                {
                                    fw.ToggleTimer.Stop();
                                    fw.ToggleTimer.Enabled = false;
                                    fw.ToggleTimer = null;
                                    fw.ScrollUp();
                                    fw.ScrollBottom();
                                }
                            }
                        };

                        fw.ToggleTimer.Enabled = true;
                        fw.ToggleTimer.Start();
                        // DoScroll is set false both before and after the Visible assignment, so
                        // it ends up false whatever that assignment's layout events did to it.
                        fw.DoScroll = false;
                        Visible = vis;
                        fw.DoScroll = false;
                        return Visible;
                    }
                }
            }
            Visible = vis;
            return Visible;
        }

        public void ToggleSound(object sender, EventArgs e)
        {
            // Each click flips the global flag; the label then reads OFF while sounds are blocked
            // and ON otherwise.
            Options.BlockSound = !Options.BlockSound;
            toolStripStatusLabel42.Text = String.Format(Language.Sound0,((Options.BlockSound) ? Language.OFF : Language.ON));
        }

        private void StatusStripMouseEnter(object sender, EventArgs e)
        {
            // A direct cast throws on a sender that is not a label and gives null only for a null
            // sender, which the check below catches.
            ToolStripStatusLabel tssl = (ToolStripStatusLabel)sender;
            if (tssl == null)
            {
                return;
            }

            // A new menu is built on every hover. For any label other than the media one it stays
            // empty, so right-clicking there shows nothing.
            var mc = new ContextMenu();

            if (tssl == toolStripStatusLabel4) // media status bar
            {
                var menu1 = new MenuItem();
                menu1.Name = tssl.Name;
                menu1.Text = String.Format(Language.Show0, "Winamp");
                // Tags carry the player number that ChangeMediaPlayer stores. They run 1 to 11 in
                // item order whatever the variable names say, and Disable carries 0.
                menu1.Tag = 1;
                menu1.Click += ChangeMediaPlayer;
                // A player item is checked only when it is the saved player and the media label is
                // showing text.
                if (Options.MyMediaPlayer == 1 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu1.Checked = true;
                }

                var menu2 = new MenuItem();
                menu2.Name = tssl.Name;
                menu2.Text = String.Format(Language.Show0, "Windows Media Player");
                menu2.Tag = 2;
                menu2.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 2 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu2.Checked = true;
                }

                var menu3 = new MenuItem();
                menu3.Name = tssl.Name;
                menu3.Text = String.Format(Language.Show0, "QCDPlayer");
                menu3.Tag = 3;
                menu3.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 3 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu3.Checked = true;
                }

                var menu4 = new MenuItem();
                menu4.Name = tssl.Name;
                menu4.Text = String.Format(Language.Show0, "iTunes");
                menu4.Tag = 4;
                menu4.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 4 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu4.Checked = true;
                }

                var menu5 = new MenuItem();
                menu5.Name = tssl.Name;
                menu5.Text = String.Format(Language.Show0, "MusikCube");
                menu5.Tag = 5;
                menu5.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 5 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu5.Checked = true;
                }

                var menu6 = new MenuItem();
                menu6.Name = tssl.Name;
                menu6.Text = String.Format(Language.Show0, "MediaMonkey");
                menu6.Tag = 6;
                menu6.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 6 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu6.Checked = true;
                }

                var menu18 = new MenuItem();
                menu18.Name = tssl.Name;
                menu18.Text = String.Format(Language.Show0, "XMPlay");
                menu18.Tag = 7;
                menu18.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 7 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu18.Checked = true;
                }

                var menu19 = new MenuItem();
                menu19.Name = tssl.Name;
                menu19.Text = String.Format(Language.Show0, "foobar2000");
                menu19.Tag = 8;
                menu19.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 8 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu19.Checked = true;
                }

                var menu20 = new MenuItem();
                menu20.Name = tssl.Name;
                menu20.Text = String.Format(Language.Show0, "Spotify");
                menu20.Tag = 9;
                menu20.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 9 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu20.Checked = true;
                }

                var menu21 = new MenuItem();
                menu21.Name = tssl.Name;
                menu21.Text = String.Format(Language.Show0, "VLC Media Player");
                menu21.Tag = 10;
                menu21.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 10 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu21.Checked = true;
                }

                var menu22 = new MenuItem();
                menu22.Name = tssl.Name;
                menu22.Text = String.Format(Language.Show0, "Media Player Classic");
                menu22.Tag = 11;
                menu22.Click += ChangeMediaPlayer;
                if (Options.MyMediaPlayer == 11 && toolStripStatusLabel4.DisplayStyle == ToolStripItemDisplayStyle.Text)
                {
                    menu22.Checked = true;
                }

                var menu100 = new MenuItem();
                menu100.Name = tssl.Name;
                menu100.Text = Language.Disable;
                menu100.Tag = 0;
                menu100.Click += ChangeMediaPlayer;
                // Disable shows as checked whenever the media text is hidden, even if a player
                // number is still saved.
                if (Options.MyMediaPlayer == 0 || toolStripStatusLabel4.DisplayStyle != ToolStripItemDisplayStyle.Text)
                {
                    menu100.Checked = true;
                }

                mc.MenuItems.AddRange(new[] { menu1, menu2, menu3, menu4, menu5, menu6, menu18, menu19, menu20, menu21, menu22, menu100 });
                mc.Name = "Menu";
            }

            // With this menu assigned, a right-click on the strip shows the menu built for the
            // label under the mouse.
            ContextMenu = mc;
        }

        private void StatusStripMouseLeave(object sender, EventArgs e)
        {
            ContextMenu = null;
        }

        private void StatusChangeUserNick(object sender, EventArgs e)
        {
            // Removes at most one leading character: the first prefix character that nick starts
            // with. For example, "@bob" becomes "bob" if '@' is among the prefixes.
            string nick = toolStripStatusLabel2.Text;
            foreach (char d in mainForm.ServerControl.GetPrefix(String.Empty).Where(d => nick.StartsWith(d.ToString())))
            {
                nick = nick.Substring(1);
                break;
            }

            var popup = new Popup(mainForm, Language.ChangeUsernick, Language.ChangeUsernick)
            {
                InputBox = {Text = nick}
            }; // nickname button clicked

            // The popup is disposed on both paths, and the entered text is read from
            // mainForm.PopupString rather than from the popup itself.
            if (popup.ShowDialog() != DialogResult.OK)
            {
                popup.Dispose();
                return;
            }
            if (mainForm.PopupString.Length > 0)
            {
                // An empty entry sends nothing; otherwise the change goes out as a /nick command
                // through the normal input parser for the selected window.
                mainForm.OutputControl.ParseOutput("/nick " + mainForm.PopupString, mainForm.WindowControl.SelectedWindow);
            }
            popup.Dispose();
        }

        private void ShowBw(object sender, EventArgs e)
        {
            // Clicks act only while status clicks are enabled in options; the lag and now-playing
            // handlers follow the same rule.
            if (Options.UseStatusClicks)
            {
                mainForm.OutputControl.ParseOutput("/bw", mainForm.WindowControl.SelectedWindow);
            }
        }

        private void ShowLag(object sender, EventArgs e)
        {
            if (Options.UseStatusClicks)
            {
                mainForm.OutputControl.ParseOutput("/lag", mainForm.WindowControl.SelectedWindow);
            }
        }

        private void ShowNowplaying(object sender, EventArgs e)
        {
            if (Options.UseStatusClicks)
            {
                mainForm.OutputControl.ParseOutput("/np", mainForm.WindowControl.SelectedWindow);
            }
        }

        /// <summary>
        /// Handles player picks from the hover menu and from a Button on another form. The sender's
        /// exact type picks the branch, so a subclass of either type would match neither. Both
        /// paths end by enabling or disabling toolbar items.
        /// </summary>
        private void ChangeMediaPlayer(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(MenuItem)) // from the context menu
            {
                var menuClicked = (MenuItem)sender;
                // Unboxing assumes the Tag is an int, which holds for every item built in
                // StatusStripMouseEnter.
                if ((int)menuClicked.Tag > 0)
                {
                    try
                    {
                        // A failure to switch the player is only logged; the option is still saved
                        // and the label still shown.
                        mainForm.NowPlaying.ChangePlayer((int)menuClicked.Tag);
                    }
                    catch (Exception ce)
                    {
                        Tools.SDebug("this.ChangeMediaPlayer: " + ce.Message);
                    }
                    // Saves both the enabled flag and the player number; for example, the item
                    // tagged 9 saves CONF_statuswinamp as True and CONF_mediaplayer as 9.
                    Options.ToggleOption("CONF_statuswinamp", "True", "CONF_mediaplayer", menuClicked.Tag.ToString());
                    Options.MyMediaPlayer = (int)menuClicked.Tag;
                    Options.MetaDetectMediaPlayer();
                    toolStripStatusLabel4.DisplayStyle = ToolStripItemDisplayStyle.Text;
                }
                else
                {
                    // Disable saves the flag as off and hides the label text.
                    // Options.MyMediaPlayer keeps its value, so the toolbar check below uses that
                    // earlier number.
                    Options.ToggleOption("CONF_statuswinamp", "False", String.Empty, String.Empty);
                    toolStripStatusLabel4.DisplayStyle = ToolStripItemDisplayStyle.None;
                    toolStripStatusLabel4.ToolTipText = String.Empty;
                }
            }

            if (sender.GetType() == typeof(Button)) // from the toggler
            {
                // The Button path clears both the saved player and the in-memory one, then closes
                // the form that holds the button.
                Options.ToggleOption("CONF_statuswinamp", "False", "CONF_mediaplayer", "0");
                Options.MyMediaPlayer = 0;

                var b = (Button)sender;
                Form popup = b.FindForm();
                if (popup != null)
                {
                    popup.Close();
                }
            }

            // Player numbers 0, 7, 8 and 9 disable the five toolbar items Tsb11 to Tsb15; any
            // other number enables them.
            if (Options.MyMediaPlayer == 0 || Options.MyMediaPlayer == 7 || Options.MyMediaPlayer == 8 || Options.MyMediaPlayer == 9)
            {
                mainForm.ToolBar.Tsb12.Enabled = false;
                mainForm.ToolBar.Tsb13.Enabled = false;
                mainForm.ToolBar.Tsb11.Enabled = false;
                mainForm.ToolBar.Tsb14.Enabled = false;
                mainForm.ToolBar.Tsb15.Enabled = false;
            }
            else
            {
                mainForm.ToolBar.Tsb12.Enabled = true;
                mainForm.ToolBar.Tsb13.Enabled = true;
                mainForm.ToolBar.Tsb11.Enabled = true;
                mainForm.ToolBar.Tsb14.Enabled = true;
                mainForm.ToolBar.Tsb15.Enabled = true;
            }
        }
    }
}
