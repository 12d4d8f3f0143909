/*
 * Provides an options panel for editing per-event output templates: a combo box picks an event,
 * three text boxes hold its timestamp, prefix and text parts, and a checkbox marks whether the
 * template is evaluated as script. A case-insensitive dictionary keeps a working copy of the
 * templates, each stored as timestamp¦prefix¦text. Switching events first stores the editors under
 * the previous event name and then loads the new one. Every edit re-renders a preview by filling
 * the template with sample values and turning it into RTF. LoadCurrent fills the working copy from
 * the global options, and Save flushes the editors and writes an INI-style section.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.GUI.OptionPanels
{
    internal sealed class TextEvents : OptionsControl
    {
        private IContainer components;

        private CustomGroupBox groupBox1;

        private CustomComboBox comboBox1;

        private Label label1;

        private TableLayoutPanel tableLayoutPanel2;

        private Label label3;

        private TextBoxFix text;

        private Label label4;

        private RichTextBox richTextBox1;

        private TableLayoutPanel tableLayoutPanel1;

        private TextBoxFix textBoxFix3;

        private Label label5;

        private TableLayoutPanel tableLayoutPanel3;

        private CustomCheckBox useTextEvents;

        private TextBoxFix prefix;

        private CustomCheckBox checkBox1;

        private Label label2;

        private Label label6;

        private TextBoxFix timestamp;

        /// <summary>
        /// Working copy of the templates, keyed by event name. Keys ignore case, so the combo item
        /// "Actionchanself" and a stored key spelled differently still match.
        /// </summary>
        private readonly Dictionary<string, global::ZensaLix.Options.TextEvents.TextEventItem> events = new Dictionary<string, global::ZensaLix.Options.TextEvents.TextEventItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// RTF colour-table entries built from the background event colour. They are computed once
        /// when the panel is created and reused for every preview.
        /// </summary>
        private readonly string rtfColors = IRC.Client.Messages.FixRtfColors(ColorOptions.GetRealEventColor(EventNameColors.Background));

        /// <summary>
        /// Event whose template is currently shown in the editors. It stays empty until the first
        /// selection, and SaveEvent and LoadEvent do nothing while it is empty.
        /// </summary>
        private string currentEvent = string.Empty;

        internal TextEvents()
        {
            // InitializeComponent attaches the combo box selection handler, so setting
            // SelectedIndex further down already runs it.
            this.InitializeComponent();
            this.groupBox1.Text = "Text Events";
            // The order of these items matters, because comboBox1_SelectedIndexChanged tests fixed
            // indices (for example 12 and 13 for Kick and KickSelf, 25 and 26 for Mode and
            // ModeUser).
            this.comboBox1.Items.Add("TextChan");
            this.comboBox1.Items.Add("TextQuery");
            this.comboBox1.Items.Add("CtcpReply");
            this.comboBox1.Items.Add("CtcpReplySelf");
            this.comboBox1.Items.Add("CtcpSelf");
            this.comboBox1.Items.Add("CtcpChanSelf");
            this.comboBox1.Items.Add("ActionChan");
            this.comboBox1.Items.Add("ActionQuery");
            this.comboBox1.Items.Add("Actionchanself");
            this.comboBox1.Items.Add("ActionQuerySelf");
            this.comboBox1.Items.Add("TextQuerySelf");
            this.comboBox1.Items.Add("TextChanSelf");
            this.comboBox1.Items.Add("Kick");
            this.comboBox1.Items.Add("KickSelf");
            this.comboBox1.Items.Add("Nick");
            this.comboBox1.Items.Add("NickSelf");
            this.comboBox1.Items.Add("NoticeServer");
            this.comboBox1.Items.Add("NoticeChan");
            this.comboBox1.Items.Add("NoticeSelf");
            this.comboBox1.Items.Add("NoticeSelfChan");
            this.comboBox1.Items.Add("Ctcp");
            this.comboBox1.Items.Add("Join");
            this.comboBox1.Items.Add("JoinSelf");
            this.comboBox1.Items.Add("Part");
            this.comboBox1.Items.Add("Quit");
            this.comboBox1.Items.Add("Mode");
            this.comboBox1.Items.Add("ModeUser");
            this.comboBox1.Items.Add("Topic");
            this.comboBox1.Items.Add("Invite");
            this.comboBox1.Items.Add("Wallop");
            this.comboBox1.Items.Add("Servererror");
            this.comboBox1.Items.Add("ClientText");
            // Raises the selection handler, which sets currentEvent to "TextChan" before the
            // preview handlers below are attached.
            this.comboBox1.SelectedIndex = 0;
            // All three editors share the same key handler and the same preview routine, so any
            // change to timestamp, prefix or text redraws the preview.
            this.timestamp.KeyDown += new KeyEventHandler(EventHandlers.GlobalKeyDown.KeyDownTags);
            this.timestamp.TextChanged += new EventHandler(this.TextBoxFix2OnTextChanged);
            this.prefix.KeyDown += new KeyEventHandler(EventHandlers.GlobalKeyDown.KeyDownTags);
            this.prefix.TextChanged += new EventHandler(this.TextBoxFix2OnTextChanged);
            this.text.KeyDown += new KeyEventHandler(EventHandlers.GlobalKeyDown.KeyDownTags);
            this.text.TextChanged += new EventHandler(this.TextBoxFix2OnTextChanged);
            // Toggling Evaluate changes how the template is expanded, so the preview is rebuilt.
            // The sender passed in is not used by the preview routine.
            this.checkBox1.CheckedChanged += delegate (object sender, EventArgs args)
            {
                this.TextBoxFix2OnTextChanged(this.text, EventArgs.Empty);
            };
            // Reset sets SelectedIndex to 0, which is already selected, so the selection handler
            // does not run a second time.
            this.Reset();
            this.richTextBox1.BackColor = ColorOptions.GetRealEventColor(EventNameColors.Background);
            this.richTextBox1.ForeColor = ColorOptions.GetRealEventColor(EventNameColors.Normal);
            this.richTextBox1.ScrollBars = RichTextBoxScrollBars.Both;

            this.textBoxFix3.UseControlBackColor = true;
            // If the configured message font cannot be created, the exception is swallowed and the
            // preview keeps its default font.
            try
            {
                this.richTextBox1.Font = new Font(IRC.Client.Messages.MessageFont, (float)IRC.Client.Messages.MessageFontSize, IRC.Client.Messages.MessageFontStyle);
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the preview from the three editors. It fills in defaults for empty parts,
        /// substitutes sample values either directly or through the script engine, and renders the
        /// result as RTF.
        /// </summary>
        private void TextBoxFix2OnTextChanged(object sender, EventArgs e)
        {
            // Only spaces are trimmed; tabs and other whitespace stay part of the template.
            string ts = this.timestamp.Text.Trim(new char[]
            {
                ' '
            });
            string prefix = this.prefix.Text.Trim(new char[]
            {
                ' '
            });
            string text = this.text.Text.Trim(new char[]
            {
                ' '
            });
            // With all three parts blank there is nothing to show, so the preview is cleared
            // instead of showing the default line.
            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(text) && string.IsNullOrEmpty(ts))
            {
                this.richTextBox1.Text = string.Empty;
                return;
            }
            if (string.IsNullOrEmpty(ts))
            {
                ts = "%::timestamp";
            }
            // Only TextChan gets a default prefix. It is derived from the global user prefix by
            // mapping its $ placeholders to the matching %:: variables; other events keep an empty
            // prefix.
            if (string.IsNullOrEmpty(prefix) && this.currentEvent.ToLowerInvariant() == "textchan")
            {
                prefix = IRC.Client.Messages.PrefixUser.Replace("$nickicon", "%::nickicon").Replace("$status", "%::cmode").Replace("$user", "%::nick").Replace("$imagechar", '\uF001'.ToString().Replace("$nickcolor", "%::cnick")).Replace("$rgbnickcolor", "%::crgbnick").Replace("$linecolor", string.Empty).Replace("$rgblinecolor", string.Empty).Replace("$pnick", "%::pnick").Replace("$nick", "%::nick").Replace("$target", "%::target");
            }
            if (string.IsNullOrEmpty(text))
            {
                text = "%::text";
            }
            text = "\u0003" + Strings.ColorPad(TextEvents.GetColor(this.currentEvent)) + ts + " " + prefix + " | " + text;
            // Sample values used only for the preview. Numeric carries the selected event name.
            global::ZensaLix.Options.TextEvents.FormatVariables fmtvars = new global::ZensaLix.Options.TextEvents.FormatVariables(null, null)
            {
                Text = "Hello World",
                Modes = "+ao",
                Me = "MyNick",
                Nick = "TargetNick",
                CMode = "@",
                Pnick = "@TargetNick",
                CNick = "04",
                CRgbnick = "FF0000",
                LineColor = ColorOptions.GetEventColor(EventNameColors.Normal).ToString(),
                RgbLineColor = "000000",
                Ctcp = "VERSION",
                Chan = "#channel",
                Knick = "KickedNick",
                NewNick = "NewNick",
                Target = "#channel",
                Parenttext = "(parentext)",
                Address = "targetident@host.com",
                Tvalue = "value",
                Numeric = this.currentEvent,
                IsOper = "is",
                Operline = "operline",
                Idletime = "42",
                Idle = "is",
                SignonTime = "42",
                Wserver = "irc.libera.chat",
                ServerInfo = "serverinfo",
                IsRegd = "is"
            };
            // The preview timestamp uses the configured timestamp settings applied to the current
            // time.
            fmtvars.Timestamp = Date.FormatTime(IRC.Client.Messages.UseTimestamp, IRC.Client.Messages.TimeFormat, DateTime.Now);
            // When Evaluate is checked, the line is run through the script identifier engine. A
            // throwaway script is given a sample channel message so that identifiers have data to
            // read.
            if (this.checkBox1.Checked)
            {
                Script script = new Script(new CoreScript(string.Empty))
                {
                    User = new IRC.Core.User("TargetNick", null),
                    Channel = new IRC.Core.Channel.Channel(null, "#channel", string.Empty),
                    Message = "Hello World".Split(new string[]
                    {
                        " "
                    }, StringSplitOptions.RemoveEmptyEntries),
                    RawMessage = ":TargetNick!TargetNick@host.com PRIVMSG #channel :Hello World".Split(new string[]
                    {
                        " "
                    }, StringSplitOptions.RemoveEmptyEntries),
                    Messagex = "Hello World".Split(new char[]
                    {
                        ' '
                    }),
                    ParmMessagex = "Hello World".Split(new char[]
                    {
                        ' '
                    }),
                    RawMessagex = ":TargetNick!TargetNick@host.com PRIVMSG #channel :Hello World".Split(new char[]
                    {
                        ' '
                    }),
                    RawBytes = ":TargetNick!TargetNick@host.com PRIVMSG #channel :Hello World".Split(new char[]
                    {
                        ' '
                    }),
                    IgnoreError = true,
                    EventCode = "TEXT"
                };
                // The sample variables are passed to the script so that %:: references resolve the
                // same way as in the plain substitution branch.
                script.UserVariables = fmtvars.GetVariables();
                List<StringToken> tokens = IRC.Scripting.MetaIdentifiers.ParseIdentifiers(text, false, false, null, 1, false);
                text = IRC.Scripting.Scripting.ExecuteIdentifiersWrapper(script, 1, tokens);
                // A script error replaces the whole preview with its message, and the RTF
                // rendering is skipped.
                if (script.Error)
                {
                    this.richTextBox1.Text = "Error: " + script.ErrorMsg;
                    return;
                }
            }
            else
            {
                // Without Evaluate, only the %:: variables are substituted from the sample values.
                text = fmtvars.GetFormattedText(text);
            }
            string token2 = text;
            // Backslashes must be escaped before braces; in the other order, the backslashes added
            // in front of braces would be doubled again.
            token2 = token2.Replace(@"\", @"\\");
            token2 = token2.Replace("}", "\\}");
            token2 = token2.Replace("{", "\\{");
            token2 = IRC.Client.Messages.Encode(Strings.StripAllRtf(token2, this.richTextBox1.Font.Style, false));
            // Wraps the text in a minimal RTF document that uses the preview font and colour
            // table. \fs is given in half-points and the size is truncated before doubling, so
            // 9.75 pt becomes 9 and then 18.
            string rtf = string.Format("{{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{{\\fonttbl{{\\f0\\fcharset0 {0};}}}}{{\\colortbl ;{1}}}\\viewkind4\\uc1\\pard\\cf1\\f0\\fs{2} {3}}}", new object[]
            {
                this.richTextBox1.Font.Name,
                this.rtfColors,
                (int)this.richTextBox1.Font.Size * 2,
                token2
            });
            this.richTextBox1.Rtf = rtf;
        }

        internal override string Url
        {
            get
            {
                return "TextEvents_Options";
            }
        }

        /// <summary>
        /// Clears the working copy and all editors. The selection is returned to the first event
        /// without reloading anything.
        /// </summary>
        internal override void Reset()
        {
            this.events.Clear();
            this.useTextEvents.Checked = false;
            this.checkBox1.Checked = false;
            this.timestamp.Text = string.Empty;
            this.prefix.Text = string.Empty;
            this.text.Text = string.Empty;
            this.comboBox1.SelectedIndex = 0;
        }

        /// <summary>
        /// Replaces the working copy with the global template entries and the enable flag, then
        /// shows the template of the currently selected event.
        /// </summary>
        internal override void LoadCurrent()
        {
            this.useTextEvents.Checked = global::ZensaLix.Options.TextEvents.UseTextEvents;
            this.events.Clear();
            global::System.Collections.Generic.Dictionary<string, global::ZensaLix.Options.TextEvents.TextEventItem>.KeyCollection keys = global::ZensaLix.Options.TextEvents.Events.Keys;
            foreach (string current in keys)
            {
                this.events.Add(current, global::ZensaLix.Options.TextEvents.Events[current]);
            }
            this.LoadEvent();
        }

        /// <summary>
        /// Serializes the panel as a [TextEvents] section. The editors are flushed first so that
        /// unsaved edits to the current event are included.
        /// </summary>
        internal override string Save()
        {
            this.SaveEvent();
            StringBuilder sb = new StringBuilder();
            sb.Append("[TextEvents]");
            sb.Append(Environment.NewLine);
            sb.Append("UseTextEvents=" + this.useTextEvents.Checked.ToString());
            sb.Append(Environment.NewLine);
            // Counts only the entries that are written, so the keys stay contiguous (n1, n2, ...)
            // even when blank entries are skipped.
            int i = 0;
            foreach (string key in this.events.Keys)
            {
                // Entries whose text is blank after trimming spaces are left out of the output.
                if (!string.IsNullOrEmpty(this.events[key].Text.Trim(new char[]
                {
                    ' '
                })))
                {
                    i++;
                    // Produces lines such as "n1=TextChan¦[%::timestamp]¦<%::nick>¦%::text¦False".
                    // The stored text already contains two ¦ separators, so each line holds five
                    // ¦-separated fields.
                    sb.Append(string.Concat(new string[]
                    {
                        "n",
                        i.ToString(),
                        "=",
                        key,
                        "¦",
                        this.events[key].Text,
                        "¦",
                        this.events[key].Evaluate.ToString()
                    }));
                    sb.Append(Environment.NewLine);
                }
            }
            // A blank line closes the section.
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Switching events saves the editors under the old name before currentEvent changes; in
        /// the other order, the previous event's fields would be stored under the new event. It
        /// then loads the new event and rebuilds the variable help.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SaveEvent();
            this.currentEvent = ((this.comboBox1.SelectedItem != null) ? this.comboBox1.SelectedItem.ToString() : string.Empty);
            this.LoadEvent();
            StringBuilder sb = new StringBuilder();
            // Events with no case here, such as JoinSelf, Wallop and the CTCP events, get no
            // %::text line.
            switch (this.currentEvent.ToLowerInvariant())
            {
                case "noticeserver":
                case "noticechan":
                case "actionquery":
                case "actionchan":
                case "textchan":
                case "textquery":
                    sb.Append("%::text = The received text");
                    sb.Append(Environment.NewLine);
                    break;
                case "noticeself":
                case "noticeselfchan":
                case "actionqueryself":
                case "actionchanself":
                case "textchanself":
                case "textqueryself":
                    sb.Append("%::text = The sent text");
                    sb.Append(Environment.NewLine);
                    break;
                case "join":
                case "part":
                case "quit":
                case "topic":
                case "kick":
                case "kickself":
                case "nick":
                case "nickself":
                case "mode":
                case "invite":
                case "modeuser":
                case "servererror":
                case "clienttext":
                    sb.Append("%::text = The default text");
                    sb.Append(Environment.NewLine);
                    break;
                default:
                    break;
            }
            sb.Append("%::me = My nick");
            sb.Append(Environment.NewLine);
            sb.Append("%::server = Hostname of the server");
            sb.Append(Environment.NewLine);
            sb.Append("%::port = Port of the server");
            sb.Append(Environment.NewLine);
            sb.Append("%::nick = Nick of the sender");
            sb.Append(Environment.NewLine);
            sb.Append("%::pnick = Nick of the sender including the nick color/icon and channel prefix");
            sb.Append(Environment.NewLine);
            sb.Append("%::address = Address of the sender");
            sb.Append(Environment.NewLine);
            sb.Append("%::cmode = The highest channel mode/prefix of the user");
            sb.Append(Environment.NewLine);
            sb.Append("%::cnick = The nick color");
            sb.Append(Environment.NewLine);
            sb.Append("%::crgbnick = The rgb nick color");
            sb.Append(Environment.NewLine);
            sb.Append("%::linecolor = The line color");
            sb.Append(Environment.NewLine);
            sb.Append("%::rgblinecolor = The rgb line color");
            sb.Append(Environment.NewLine);
            sb.Append("%::nickicon = The nick icon");
            sb.Append(Environment.NewLine);
            sb.Append("%::chan = The channel where the event occured");
            sb.Append(Environment.NewLine);
            sb.Append("%::target = The target window where the text is gonna be displayed");
            sb.Append(Environment.NewLine);
            sb.Append("%::timestamp = Current time based on the timestamp format");
            sb.Append(Environment.NewLine);
            // Indices 2 to 5 and 20 are the CTCP entries in the combo list, so these checks depend
            // on the order of items added in the constructor.
            if (this.comboBox1.SelectedIndex == 2 || this.comboBox1.SelectedIndex == 3 || this.comboBox1.SelectedIndex == 4 || this.comboBox1.SelectedIndex == 5 || this.comboBox1.SelectedIndex == 20)
            {
                sb.Append("%::ctcp = The CTCP action/reply");
                sb.Append(Environment.NewLine);
            }
            if (this.comboBox1.SelectedIndex == 12 || this.comboBox1.SelectedIndex == 13)
            {
                sb.Append("%::knick = Nick of the kicked user");
                sb.Append(Environment.NewLine);
            }
            if (this.comboBox1.SelectedIndex == 14 || this.comboBox1.SelectedIndex == 15)
            {
                sb.Append("%::newnick = The new nick");
                sb.Append(Environment.NewLine);
            }
            if (this.comboBox1.SelectedIndex == 25 || this.comboBox1.SelectedIndex == 26)
            {
                sb.Append("%::modes = The modes which was set/unset");
                sb.Append(Environment.NewLine);
            }
            this.textBoxFix3.Text = sb.ToString();
        }

        /// <summary>
        /// Splits the stored template back into its three parts. A missing entry, or a text that
        /// does not split into exactly three parts, clears all three editors.
        /// </summary>
        private void LoadEvent()
        {
            if (this.currentEvent == string.Empty)
            {
                return;
            }
            string timestamp = string.Empty;
            string prefix = string.Empty;
            string text = string.Empty;

            if (this.events.ContainsKey(this.currentEvent))
            {
                string[] splitText = this.events[this.currentEvent].Text.Split(new char[]
                {
                    '¦'
                });
                if (splitText.Length == 3)
                {
                    timestamp = splitText[0];
                    prefix = splitText[1];
                    text = splitText[2];
                }
            }
            // Evaluate is unchecked for events that have no stored entry.
            this.checkBox1.Checked = (this.events.ContainsKey(this.currentEvent) && this.events[this.currentEvent].Evaluate);
            // Assigning the editor texts raises TextChanged, which refreshes the preview.
            this.timestamp.Text = timestamp;
            this.prefix.Text = prefix;
            this.text.Text = text;
        }

        /// <summary>
        /// Stores the editors into the working copy under currentEvent. An existing item is updated
        /// in place; otherwise a new item is added.
        /// </summary>
        private void SaveEvent()
        {
            if (this.currentEvent == string.Empty)
            {
                return;
            }
            string timestamp = this.timestamp.Text.Trim(new char[]
            {
                ' '
            });
            string prefix = this.prefix.Text.Trim(new char[]
            {
                ' '
            });
            string text = this.text.Text.Trim(new char[]
            {
                ' '
            });
            // When both prefix and text are blank the entry is removed, even if a timestamp was
            // entered.
            if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(prefix))
            {
                if (this.events.ContainsKey(this.currentEvent))
                {
                    this.events.Remove(this.currentEvent);
                }
                return;
            }
            // The parts are joined with ¦, which LoadEvent splits on; a ¦ typed into an editor
            // makes the entry fail that split.
            text = timestamp + "¦" + prefix + "¦" + text;

            if (!this.events.ContainsKey(this.currentEvent))
            {
                this.events.Add(this.currentEvent, new global::ZensaLix.Options.TextEvents.TextEventItem(this.checkBox1.Checked, text));
                return;
            }
            this.events[this.currentEvent].Evaluate = this.checkBox1.Checked;
            this.events[this.currentEvent].Text = text;
        }

        /// <summary>
        /// Returns 16 for every event, TextChan included.
        /// </summary>
        private static int GetColor(string textEvent)
        {
            string a = textEvent.ToLowerInvariant();
            if (a != null)
            {
                if (a == "textchan")
                {
                    return 16;
                }
            }
            return 16;
        }

        /// <summary>
        /// Disposes the designer container when managed resources are being released, then defers
        /// to the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: the event row, timestamp, prefix, text and Evaluate sit in
        /// tableLayoutPanel2, with the preview below it and the variable help at the bottom. The
        /// combo box selection handler is attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new CustomGroupBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.label4 = new Label();
            this.richTextBox1 = new RichTextBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.textBoxFix3 = new TextBoxFix();
            this.label5 = new Label();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.comboBox1 = new CustomComboBox();
            this.label1 = new Label();
            this.checkBox1 = new CustomCheckBox();
            this.text = new TextBoxFix();
            this.label3 = new Label();
            this.prefix = new TextBoxFix();
            this.label2 = new Label();
            this.label6 = new Label();
            this.timestamp = new TextBoxFix();
            this.useTextEvents = new CustomCheckBox();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel3);
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Controls.Add(this.tableLayoutPanel2);
            this.groupBox1.Controls.Add(this.useTextEvents);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(413, 588);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.richTextBox1, 0, 1);
            this.tableLayoutPanel3.Location = new Point(6, 193);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.Size = new Size(391, 141);
            this.tableLayoutPanel3.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(48, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Preview:";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Dock = DockStyle.Fill;
            this.richTextBox1.Location = new Point(3, 16);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new Size(388, 122);
            this.richTextBox1.TabIndex = 1;
            this.richTextBox1.Text = "";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.textBoxFix3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label5, 0, 0);
            this.tableLayoutPanel1.Location = new Point(6, 340);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(391, 233);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // textBoxFix3
            // 
            this.textBoxFix3.Dock = DockStyle.Fill;
            this.textBoxFix3.Location = new Point(3, 16);
            this.textBoxFix3.Multiline = true;
            this.textBoxFix3.Name = "textBoxFix3";
            this.textBoxFix3.ReadOnly = true;
            this.textBoxFix3.Size = new Size(385, 214);
            this.textBoxFix3.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(3, 0);
            this.label5.Name = "label5";
            this.label5.Size = new Size(53, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Variables:";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Controls.Add(this.comboBox1, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.checkBox1, 1, 4);
            this.tableLayoutPanel2.Controls.Add(this.text, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.prefix, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label6, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.timestamp, 1, 1);
            this.tableLayoutPanel2.Location = new Point(6, 54);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 5;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.Size = new Size(391, 126);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(70, 3);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(121, 21);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 7);
            this.label1.Name = "label1";
            this.label1.Size = new Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Event:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(70, 108);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(68, 17);
            this.checkBox1.TabIndex = 8;
            this.checkBox1.Text = "Evaluate";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // text
            // 
            this.text.Dock = DockStyle.Fill;
            this.text.Location = new Point(70, 82);
            this.text.Name = "text";
            this.text.Size = new Size(318, 20);
            this.text.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.Anchor = AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 85);
            this.label3.Name = "label3";
            this.label3.Size = new Size(31, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Text:";
            // 
            // prefix
            // 
            this.prefix.Dock = DockStyle.Fill;
            this.prefix.Location = new Point(70, 56);
            this.prefix.Name = "prefix";
            this.prefix.Size = new Size(318, 20);
            this.prefix.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 59);
            this.label2.Name = "label2";
            this.label2.Size = new Size(36, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Prefix:";
            // 
            // label6
            // 
            this.label6.Anchor = AnchorStyles.Left;
            this.label6.AutoSize = true;
            this.label6.Location = new Point(3, 33);
            this.label6.Name = "label6";
            this.label6.Size = new Size(61, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Timestamp:";
            // 
            // timestamp
            // 
            this.timestamp.Dock = DockStyle.Fill;
            this.timestamp.Location = new Point(70, 30);
            this.timestamp.Name = "timestamp";
            this.timestamp.Size = new Size(318, 20);
            this.timestamp.TabIndex = 3;
            // 
            // useTextEvents
            // 
            this.useTextEvents.AutoSize = true;
            this.useTextEvents.Location = new Point(12, 21);
            this.useTextEvents.Name = "useTextEvents";
            this.useTextEvents.Size = new Size(114, 17);
            this.useTextEvents.TabIndex = 0;
            this.useTextEvents.Text = "Enable text events";
            this.useTextEvents.UseVisualStyleBackColor = true;
            // 
            // TextEvents
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Margin = new Padding(0);
            this.Name = "TextEvents";
            this.Size = new Size(413, 588);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
