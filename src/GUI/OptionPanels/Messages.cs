/*
 * Builds the messages options panel from eight tab pages and moves the message display settings
 * between those controls and the static Client.Messages values. Reset fills every control with
 * built-in defaults and runs once from the constructor, LoadCurrent copies the live
 * Client.Messages values in, and Save writes the current state as a [Messages] section of
 * key=value lines. Some settings have no control on these tabs: two flags, the custom nick column
 * size and the include and exclude channel lists are kept in fields so Save can write them back.
 * Reset and LoadCurrent both clear the channel lists first, so repeated calls do not stack entries
 * from an earlier call.
 */
#region Usings

using ZensaLix.GUI.OptionPanels.MessagesPanels;
using ZensaLix.IRC.Client;
using ZensaLix.Properties;
using ZensaLix.Utils;
using System;
using System.Text;
using ZensaLix.GUI.Controls;
using Client = ZensaLix.IRC.Client;

#endregion

namespace ZensaLix.GUI.OptionPanels
{
    #region Messages

    sealed partial class Messages : OptionsControl
    {
        #region Members

        /// <summary>
        /// No control on these tabs edits these two flags; Reset sets them false, LoadCurrent
        /// copies them from Client.Messages, and Save writes whichever value is currently held.
        /// </summary>
        private bool classicTerminalBoldHighlight;
        private bool useReverseColorCodes;

        /// <summary>
        /// Read once when the panel is constructed and written back unchanged by Save; neither
        /// Reset nor LoadCurrent refreshes it, so a later change to
        /// Client.Messages.CustomNickColumnSize is not seen by this instance.
        /// </summary>
        private readonly int customNickColumnSize = Client.Messages.CustomNickColumnSize;

        /// <summary>
        /// Each tab page is created with the panel and kept for its lifetime; every method below
        /// reaches its controls through these fields.
        /// </summary>
        private readonly MessagesTooltipTab messagesTooltipTab = new MessagesTooltipTab();
        private readonly MessagesTimestampTab messagesTimestampTab = new MessagesTimestampTab();
        private readonly MessagesTab messagesTab = new MessagesTab();
        private readonly MessagesPrefixTab messagesPrefixTab = new MessagesPrefixTab();
        private readonly MessagesNickcolumnTab messagesNickcolumnTab = new MessagesNickcolumnTab();
        private readonly MessagesEventsTab messagesEventsTab = new MessagesEventsTab();
        private readonly MessagesLineMarkerTab messagesLineMarkerTab = new MessagesLineMarkerTab();
        private readonly MessagesScrollTab messagesScrollTab = new MessagesScrollTab();

        /// <summary>
        /// Hold the channel names saved as RecentSpokenChannelsInclude and
        /// RecentSpokenChannelsExclude; within this class they are only cleared, filled from
        /// Client.Messages and read by Save.
        /// </summary>
        private readonly CsList includeChannels = new CsList();
        private readonly CsList excludeChannels = new CsList();

        #endregion

        #region Constructor

        internal Messages()
        {
            Dock = System.Windows.Forms.DockStyle.Fill;
            InitializeComponent();

            // Init tabs
            messagesTooltipTab.Text = Language.Tooltips;
            messagesTimestampTab.Text = Language.Timestamp;
            messagesTab.Text = Language.Messages;
            messagesPrefixTab.Text = Language.Prefix;
            messagesNickcolumnTab.Text = Language.NickColumn;
            messagesEventsTab.Text = Language.Events;
            messagesLineMarkerTab.Text = Language.LineMarker;
            messagesScrollTab.Text = Language.Scrollbars;

            // These Add calls, not the order in which the captions are set above, decide the
            // sequence of pages in the tab control's Tabs collection, starting with the general
            // messages tab.
            tabControl1.Tabs.Add(messagesTab);
            tabControl1.Tabs.Add(messagesTimestampTab);
            tabControl1.Tabs.Add(messagesPrefixTab);
            tabControl1.Tabs.Add(messagesEventsTab);
            tabControl1.Tabs.Add(messagesNickcolumnTab);
            tabControl1.Tabs.Add(messagesTooltipTab);
            tabControl1.Tabs.Add(messagesLineMarkerTab);
            tabControl1.Tabs.Add(messagesScrollTab);

            // Replaces the "Messages" name that InitializeComponent assigned, so this assignment
            // has to follow that call.
            Name = "panel1";

            // Set defaults
            Reset();
        }

        #endregion

        internal override string Url => "Messages_Options";

        #region Reset() - Sets as default
        /// <summary>
        /// Restores built-in defaults to every control and to both hidden flags and empties the two
        /// channel lists; customNickColumnSize is left as captured at construction.
        /// </summary>
        internal override void Reset()
        {
            includeChannels.Clear();
            excludeChannels.Clear();

            messagesTab.PixelSpacing.Value = 1;
            messagesTab.LeftBorder.Value = 2;
            messagesTab.BottomBorder.Value = 2;
            messagesTab.SplitMessages.Checked = true;
            messagesTab.HoverMatch.Checked = false;

            messagesLineMarkerTab.MarkerSize.Value = 2;

            messagesTab.Stripmirc.Checked = false;
            messagesTab.StripTopicbox.Checked = false;
            messagesTab.Boldify.Checked = true;
            messagesTab.AutoCopy.Checked = true;
            messagesTab.Spacing.SelectedIndex = 0;
            messagesTab.MsgEmptyLine.Checked = false;
            messagesTab.MsgWrapWidth.Value = 0;
            messagesLineMarkerTab.UseUnreadLine.Checked = true;
            messagesScrollTab.AutoScrollWhenTyping.Checked = false;
            messagesTab.MsgMaxBuffer.Value = 500;

            messagesTab.DayChanged.Checked = true;
            messagesTab.ShowJoined.Checked = true;
            messagesLineMarkerTab.SmallUnreadLine.Checked = false;
            messagesTab.MsgIgnoreTime.Checked = false;
            messagesTab.IgnoreConsecutiveTime.Checked = false;
            messagesTab.MsgIgnoreNick.Checked = false;
            messagesTab.UseDrawtext.Checked = true;
            messagesTab.ShowLines.Checked = false;

            messagesScrollTab.ShowScrollbars.SelectedIndex = 0;
            messagesScrollTab.ShowScrollIcon.Checked = true;
            messagesLineMarkerTab.ShowLineMarkerIcon.Checked = false;
            messagesScrollTab.MouseScrollLines.SelectedIndex = 0;

            messagesTimestampTab.UseTimestamp.Checked = true;
            // The default timestamp format and the system and CTCP prefixes come from the
            // project's string resources rather than from literals.
            messagesTimestampTab.Timestamp.Text = Resources.DefaultMsgTimeStamp;

            messagesPrefixTab.PrefixSys.Text = Resources.Star;
            // The user and emote prefixes wrap a template in Constants.BoldChar on both sides; the
            // $pnick token is stored literally in the text.
            messagesPrefixTab.PrefixUser.Text = Constants.BoldChar + "<$pnick>" + Constants.BoldChar;
            messagesPrefixTab.PrefixCtcp.Text = Resources.ArrowForward;
            messagesPrefixTab.PrefixEmote.Text = Constants.BoldChar + "* $pnick" + Constants.BoldChar;

            messagesEventsTab.ShowRecentEvents.Checked = false;
            messagesEventsTab.ShowRecentEventsMin.Value = 10;
            messagesEventsTab.ShortJoinsParts.Checked = false;
            messagesEventsTab.ShowAddresses.Checked = true;

            messagesNickcolumnTab.UseNickColumn.Checked = false;
            messagesNickcolumnTab.NickColumDivider.SelectedIndex = 0;
            messagesNickcolumnTab.NickColumnDividerWidth.Value = 2;
            messagesNickcolumnTab.NickColumnWidth.Value = 200;
            messagesNickcolumnTab.NickColumnExpand.Checked = false;
            messagesNickcolumnTab.SepNickColumnColors.Checked = false;

            messagesTooltipTab.UseTooltips.Checked = false;
            messagesTooltipTab.Tooltip.Text = "$1";

            classicTerminalBoldHighlight = false;
            useReverseColorCodes = false;
        }
        #endregion

        #region LoadCurrent() - Loads the current setting
        /// <summary>
        /// Copies every live Client.Messages value into its matching control; none of these
        /// assignments is guarded, so an exception from any control setter stops the method and
        /// leaves the controls after it unloaded.
        /// </summary>
        internal override void LoadCurrent()
        {
            // Clearing first keeps entries from an earlier Reset or LoadCurrent from stacking with
            // the newly copied ones.
            includeChannels.Clear();
            excludeChannels.Clear();

            // The names are copied one by one into the panel's own list objects, so the panel
            // never holds the client's list instances.
            for (int i = 0; i < Client.Messages.IncludeRecentChannels.Count; i++)
            {
                includeChannels.Add(Client.Messages.IncludeRecentChannels[i]);
            }
            for (int i = 0; i < Client.Messages.ExcludeRecentChannels.Count; i++)
            {
                excludeChannels.Add(Client.Messages.ExcludeRecentChannels[i]);
            }

            messagesTab.PixelSpacing.Value = Client.Messages.PixelSpacing;
            messagesTab.LeftBorder.Value = Client.Messages.LeftBorder;
            messagesTab.BottomBorder.Value = Client.Messages.BottomBorder;
            messagesTab.HoverMatch.Checked = Client.Messages.HoverMatch;

            messagesLineMarkerTab.MarkerSize.Value = Client.Messages.MarkerSize;

            messagesTab.SplitMessages.Checked = Client.Messages.SplitMessages;
            messagesTab.Stripmirc.Checked = Client.Messages.StripControlCodes;
            messagesTab.StripTopicbox.Checked = Client.Messages.StripTopicControlCodes;
            messagesTab.Boldify.Checked = Client.Messages.BoldiFy;
            messagesTab.AutoCopy.Checked = Client.Messages.AutoCopyClipboard;
            // Spacing, the scrollbar mode, the mouse wheel lines and the nick column divider
            // travel as combo indexes both here and in Save, so the item order in each list fixes
            // what each stored number means.
            messagesTab.Spacing.SelectedIndex = Client.Messages.Spacing;
            messagesTab.MsgEmptyLine.Checked = Client.Messages.MsgEmptyLine;
            messagesTab.MsgWrapWidth.Value = Client.Messages.MsgWrapWidth;
            messagesLineMarkerTab.UseUnreadLine.Checked = Client.Messages.UseLineMarker;
            messagesScrollTab.AutoScrollWhenTyping.Checked = Client.Messages.AutoScrollWhenTyping;
            messagesTab.MsgMaxBuffer.Value = Client.Messages.MaxBuffer;

            messagesTab.DayChanged.Checked = Client.Messages.DayChanged;
            messagesTab.ShowJoined.Checked = Client.Messages.ShowJoined;
            messagesLineMarkerTab.SmallUnreadLine.Checked = Client.Messages.UseSmallLineMarker;
            messagesTab.MsgIgnoreTime.Checked = Client.Messages.IgnoreTimestamp;
            messagesTab.IgnoreConsecutiveTime.Checked = Client.Messages.IgnoreLastTimestamp;
            messagesTab.MsgIgnoreNick.Checked = Client.Messages.IgnoreNick;
            messagesTab.UseDrawtext.Checked = Client.Messages.UseDrawText;
            messagesTab.ShowLines.Checked = Client.Messages.DrawLines;

            messagesScrollTab.ShowScrollbars.SelectedIndex = Client.Messages.ShowScrollbar;
            messagesScrollTab.ShowScrollIcon.Checked = Client.Messages.ShowScrollIcon;
            messagesLineMarkerTab.ShowLineMarkerIcon.Checked = Client.Messages.ShowLineMarkerIcon;
            messagesScrollTab.MouseScrollLines.SelectedIndex = Client.Messages.MouseWheelScrollLines;

            messagesTimestampTab.UseTimestamp.Checked = Client.Messages.UseTimestamp;
            messagesTimestampTab.Timestamp.Text = Client.Messages.TimeFormat;

            messagesPrefixTab.PrefixSys.Text = Client.Messages.PrefixSys;
            messagesPrefixTab.PrefixUser.Text = Client.Messages.PrefixUser;
            messagesPrefixTab.PrefixCtcp.Text = Client.Messages.PrefixCtcp;
            messagesPrefixTab.PrefixEmote.Text = Client.Messages.PrefixEmote;

            messagesEventsTab.ShowRecentEvents.Checked = Client.Messages.RecentSpokeEvents;
            // The stored value is divided by 60 before it is shown, e.g. 600 displays as 10; Save
            // writes the displayed number as it stands.
            messagesEventsTab.ShowRecentEventsMin.Value = Client.Messages.RecentSpokeEventsMin / 60;
            messagesEventsTab.ShortJoinsParts.Checked = Client.Messages.ShortJoinsParts;
            messagesEventsTab.ShowAddresses.Checked = Client.Messages.ShowAddresses;

            messagesNickcolumnTab.UseNickColumn.Checked = Client.Messages.UseNickColumn;
            messagesNickcolumnTab.NickColumDivider.SelectedIndex = Client.Messages.NickColumnDivider;
            messagesNickcolumnTab.NickColumnDividerWidth.Value = Client.Messages.NickColumnDividerWidth;
            messagesNickcolumnTab.NickColumnWidth.Value = Client.Messages.NickColumnWidth;
            messagesNickcolumnTab.NickColumnExpand.Checked = Client.Messages.NickColumExpand;
            messagesNickcolumnTab.SepNickColumnColors.Checked = Client.Messages.SeparateNickColumnColors;

            messagesTooltipTab.UseTooltips.Checked = Client.Messages.ShowTooltips;
            messagesTooltipTab.Tooltip.Text = Client.Messages.TooltipText;

            classicTerminalBoldHighlight = Client.Messages.ClassicTerminalBoldHighlight;
            useReverseColorCodes = Client.Messages.ReverseWithColors;
        }
        #endregion

        #region Save() - Saves the users configuration
        /// <summary>
        /// Produces the [Messages] section, with a header line, one key=value line per setting and
        /// a final blank line; bool values print as True or False, combo choices as their index and
        /// spin boxes as their Value.
        /// </summary>
        internal override string Save()
        {
            string message = string.Empty;
            // Only the first line of the tooltip box is saved, or an empty string when it has no
            // lines, so a multi-line entry cannot put a line break into the value and split the
            // key=value line.
            if (messagesTooltipTab.Tooltip.Lines != null && messagesTooltipTab.Tooltip.Lines.Length > 0)
            {
                message = messagesTooltipTab.Tooltip.Lines[0];
            }

            // This stores the config to be written to disk
            StringBuilder sb = new StringBuilder();

            // Main
            sb.Append("[Messages]");
            sb.Append(Environment.NewLine);
            // Keys follow this fixed order, which differs from the order in which LoadCurrent
            // reads Client.Messages.
            sb.Append("UseTimestamp=");
            sb.Append(messagesTimestampTab.UseTimestamp.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("Timestamp=");
            sb.Append(messagesTimestampTab.Timestamp.Text);
            sb.Append(Environment.NewLine);
            sb.Append("PrefixSys=");
            sb.Append(messagesPrefixTab.PrefixSys.Text);
            sb.Append(Environment.NewLine);
            sb.Append("PrefixUser=");
            sb.Append(messagesPrefixTab.PrefixUser.Text);
            sb.Append(Environment.NewLine);
            sb.Append("PrefixCtcp=");
            sb.Append(messagesPrefixTab.PrefixCtcp.Text);
            sb.Append(Environment.NewLine);
            sb.Append("PrefixEmote=");
            sb.Append(messagesPrefixTab.PrefixEmote.Text);
            sb.Append(Environment.NewLine);
            sb.Append("StripMirc=");
            sb.Append(messagesTab.Stripmirc.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("StripMircTopicbox=");
            sb.Append(messagesTab.StripTopicbox.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoCopy=");
            sb.Append(messagesTab.AutoCopy.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("Boldify=");
            sb.Append(messagesTab.Boldify.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("Spacing=");
            sb.Append(messagesTab.Spacing.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("MsgEmptyLine=");
            sb.Append(messagesTab.MsgEmptyLine.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseUnreadLine=");
            sb.Append(messagesLineMarkerTab.UseUnreadLine.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseSmallUnreadLine=");
            sb.Append(messagesLineMarkerTab.SmallUnreadLine.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MsgWrapWidth=");
            sb.Append(messagesTab.MsgWrapWidth.Value);
            sb.Append(Environment.NewLine);
            sb.Append("AutoScrollWhenTyping=");
            sb.Append(messagesScrollTab.AutoScrollWhenTyping.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MsgMaxbuffer=");
            sb.Append(messagesTab.MsgMaxBuffer.Value);
            sb.Append(Environment.NewLine);
            sb.Append("MarkerSize=");
            sb.Append(messagesLineMarkerTab.MarkerSize.Value);
            sb.Append(Environment.NewLine);
            sb.Append("DayChanged=");
            sb.Append(messagesTab.DayChanged.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowJoined=");
            sb.Append(messagesTab.ShowJoined.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowScrollbar=");
            sb.Append(messagesScrollTab.ShowScrollbars.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("UseNickColumn=");
            sb.Append(messagesNickcolumnTab.UseNickColumn.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NickColumnDivider=");
            sb.Append(messagesNickcolumnTab.NickColumDivider.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("NickColumnDividerWidth=");
            sb.Append(messagesNickcolumnTab.NickColumnDividerWidth.Value);
            sb.Append(Environment.NewLine);
            sb.Append("NickColumnWidth=");
            sb.Append(messagesNickcolumnTab.NickColumnWidth.Value);
            sb.Append(Environment.NewLine);
            sb.Append("NickColumnSize=");
            // Written from the field captured at construction rather than from any control on the
            // tabs.
            sb.Append(customNickColumnSize);
            sb.Append(Environment.NewLine);
            sb.Append("NickColumnExpand=");
            sb.Append(messagesNickcolumnTab.NickColumnExpand.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("PixelSpacing=");
            sb.Append(messagesTab.PixelSpacing.Value);
            sb.Append(Environment.NewLine);
            sb.Append("LeftBorder=");
            sb.Append(messagesTab.LeftBorder.Value);
            sb.Append(Environment.NewLine);
            sb.Append("BottomBorder=");
            sb.Append(messagesTab.BottomBorder.Value);
            sb.Append(Environment.NewLine);
            sb.Append("UseDrawText=");
            sb.Append(messagesTab.UseDrawtext.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("IgnoreTimestamp=");
            sb.Append(messagesTab.MsgIgnoreTime.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("IgnoreLastTimestamp=");
            sb.Append(messagesTab.IgnoreConsecutiveTime.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("IgnoreNick=");
            sb.Append(messagesTab.MsgIgnoreNick.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("DrawLines=");
            sb.Append(messagesTab.ShowLines.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowScrollIcon=");
            sb.Append(messagesScrollTab.ShowScrollIcon.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowLineMarkerIcon=");
            sb.Append(messagesLineMarkerTab.ShowLineMarkerIcon.Checked);
            sb.Append(Environment.NewLine);
            // Key names do not always match control names: HoverMatch is saved as
            // HighlightMatchLines, ShortJoinsParts as ShowShortJoinParts and SplitMessages as
            // SplitLongMessages, and renaming any key changes the written format.
            sb.Append("HighlightMatchLines=");
            sb.Append(messagesTab.HoverMatch.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowShortJoinParts=");
            sb.Append(messagesEventsTab.ShortJoinsParts.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowUserAddresses=");
            sb.Append(messagesEventsTab.ShowAddresses.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ClassicTerminalBoldHighlight=");
            sb.Append(classicTerminalBoldHighlight);
            sb.Append(Environment.NewLine);
            sb.Append("UseReverseColorCodes=");
            sb.Append(useReverseColorCodes);
            sb.Append(Environment.NewLine);
            sb.Append("SplitLongMessages=");
            sb.Append(messagesTab.SplitMessages.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MouseWheelScrollLines=");
            sb.Append(messagesScrollTab.MouseScrollLines.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("RecentSpokeEvents=");
            sb.Append(messagesEventsTab.ShowRecentEvents.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("RecentSpokeEventsMin=");
            sb.Append(messagesEventsTab.ShowRecentEventsMin.Value);
            sb.Append(Environment.NewLine);
            sb.Append("MessagesShowTooltips=");
            sb.Append(messagesTooltipTab.UseTooltips.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MessagesTooltipText=");
            sb.Append(message);
            sb.Append(Environment.NewLine);
            sb.Append("NickColumnSepColors=");
            sb.Append(messagesNickcolumnTab.SepNickColumnColors.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("RecentSpokenChannelsInclude=");
            // Channel names are joined with commas and no spaces, e.g. #a and #b give "#a,#b"; an
            // empty list leaves nothing after the equals sign.
            sb.Append(string.Join(",", includeChannels.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("RecentSpokenChannelsExclude=");
            sb.Append(string.Join(",", excludeChannels.ToArray()));
            sb.Append(Environment.NewLine);
            // This second line break leaves a blank line after the last entry of the section.
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }
        #endregion
    }

    #endregion
}
