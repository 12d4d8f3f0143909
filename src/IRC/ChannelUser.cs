/*
 * Holds one user's membership in one channel. Identity fields pass through to the user object,
 * while role flags, a string of mode letters, and join and idle times are kept per channel. Each
 * counting role setter removes the member from the channel's ops, half-ops or voices tally under
 * the old flags, then adds it back under the new ones, so the channel counters follow the highest
 * role held. Prefix symbols come from matching the held mode letters against the server's
 * mode-letter and prefix-symbol lists by position. Nick colors come from the channel window's nick
 * list first, then configured color rules, then the user's random color.
 */
using System;
using System.Drawing;
using System.Text;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Plugins.Interfaces;
using ZensaLix.Plugins.InterfacesV2;
using UserWrapper = ZensaLix.Plugins.Interfaces.UserWrapper;
using Color = System.Drawing.Color;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC
{
    namespace Core
    {
        namespace Channel
        {
            public sealed class ChannelUser
            {
                /// <summary>
                /// Channel whose counters this member adjusts; when it is null the setters change
                /// flags without counting anything.
                /// </summary>
                private readonly Core.Channel.Channel channel;

                /// <summary>
                /// Wrappers built around this instance in the constructor and handed out unchanged
                /// by the UserWrapper and ChannelUserWrapperV2 properties.
                /// </summary>
                private readonly UserWrapper userWrapper;
                private readonly ChannelUserWrapper channelUserWrapperv2;
                /// <summary>
                /// Role flags. For counting, IsOp treats operator, owner, admin and cop as one top
                /// level, with half-op and voice as lower levels.
                /// </summary>
                private bool hasVoice;
                private bool isHalfOp;
                private bool isOperator;
                private bool isOwner;
                private bool isAdmin;
                private bool isCop;
                private Core.User user;
                /// <summary>
                /// Set by the first IdleTime assignment and not cleared anywhere in this class.
                /// </summary>
                private bool hasSpoken;

                private readonly DateTime joined = DateTime.UtcNow;
                /// <summary>
                /// Mode letters currently held on this channel, such as "ov"; matched by position
                /// against the server's mode-letter list to pick prefix symbols.
                /// </summary>
                private string userModes = string.Empty;

                /// <summary>
                /// Starts at construction time, so a member who has not spoken reports idle since
                /// joining.
                /// </summary>
                private DateTime idleTime = DateTime.UtcNow;

                /// <summary>
                /// With a null user the constructor returns before storing anything, leaving
                /// channel, user and both wrappers unset.
                /// </summary>
                internal ChannelUser(Core.User user, Core.Channel.Channel channel)
                {
                    if (user == null) return;

                    this.channel = channel;
                    this.user = user;

                    userWrapper = new UserWrapper(this);
                    channelUserWrapperv2 = new ChannelUserWrapper(this);
                }

                /// <summary>
                /// Identity properties from here on read and write the user object itself rather
                /// than a per-channel copy.
                /// </summary>
                internal string AccountName
                {
                    get { return user.AccountName; }
                    set { user.AccountName = value; }
                }

                internal string RealName
                {
                    get { return user.RealName; }
                    set { user.RealName = value; }
                }

                internal string Nick
                {
                    get { return user.Nick; }
                    set { user.Nick = value; }
                }

                internal string Ident
                {
                    get { return user.Ident; }
                    set { user.Ident = value; }
                }

                internal string Host
                {
                    get { return user.Host; }
                    set { user.Host = value; }
                }

                internal string Mask
                {
                    get { return user.Mask; }
                }

                /// <summary>
                /// This setter does not adjust channel counters, though isCop feeds IsOp and so
                /// decides the bucket the counting methods pick.
                /// </summary>
                internal bool IsCop
                {
                    get { return isCop; }
                    set { isCop = value; }
                }

                /// <summary>
                /// True for any of the four top roles, with half-op and voice excluded. Cop counts
                /// here but has no entry in ChannelModes.
                /// </summary>
                internal bool IsOp
                {
                    get { return isOperator || isOwner || isAdmin || isCop; }
                }

                /// <summary>
                /// Besides the shared bucket counting, only operator also moves channel.Operators,
                /// by one per real change because equal values return early.
                /// </summary>
                internal bool IsOperator
                {
                    get { return isOperator; }
                    set
                    {
                        // Returning on an unchanged value keeps a repeated mode from moving the
                        // counters twice.
                        if (value == isOperator) return;
                        if (channel != null)
                        {
                            if (value) channel.Operators++;
                            else channel.Operators--;
                        }

                        // Order matters: ClearChannelCount must see the old flags and
                        // SetChannelCount the new ones. Example: a voiced member gaining op gives
                        // Voices−1 and Normals+1, then Ops+1 and Normals−1, so the net change is
                        // Voices−1 and Ops+1.
                        ClearChannelCount();
                        isOperator = value;
                        SetChannelCount();
                    }
                }

                /// <summary>
                /// Writes the same isAdmin field as IsAdmin, but this setter recounts while
                /// IsAdmin's setter does not.
                /// </summary>
                internal bool IsPOperator
                {
                    get { return isAdmin; }
                    set
                    {
                        if (value == isAdmin) return;
                        ClearChannelCount();
                        isAdmin = value;
                        SetChannelCount();
                    }
                }

                internal bool IsOwner
                {
                    get { return isOwner; }
                    set
                    {
                        if (value == isOwner) return;
                        ClearChannelCount();
                        isOwner = value;
                        SetChannelCount();
                    }
                }

                internal bool HasVoice
                {
                    get { return hasVoice; }
                    set
                    {
                        if (value == hasVoice) return;
                        ClearChannelCount();
                        hasVoice = value;
                        SetChannelCount();
                    }
                }

                internal bool IsHalfOperator
                {
                    get { return isHalfOp; }
                    set
                    {
                        if (value == isHalfOp) return;
                        ClearChannelCount();
                        isHalfOp = value;
                        SetChannelCount();
                    }
                }

                internal bool IsAway
                {
                    get { return user.IsAway; }
                }

                internal bool IsBot
                {
                    get { return user.IsBot; }
                }

                /// <summary>
                /// Any assignment, even of an earlier time, marks the member as having spoken.
                /// </summary>
                internal DateTime IdleTime
                {
                    get { return idleTime; }
                    set
                    {
                        idleTime = value;
                        hasSpoken = true;
                    }
                }

                internal UserWrapper UserWrapper
                {
                    get { return userWrapper; }
                }

                internal ChannelUserWrapper ChannelUserWrapperV2
                {
                    get { return channelUserWrapperv2; }
                }

                /// <summary>
                /// Plain setters with no counting; ClearFlags uses the counting versions
                /// IsPOperator and IsHalfOperator instead.
                /// </summary>
                internal bool IsAdmin
                {
                    get { return isAdmin; }
                    set { isAdmin = value; }
                }

                internal bool IsHalfOp
                {
                    get { return isHalfOp; }
                    set { isHalfOp = value; }
                }

                /// <summary>
                /// Combines the role flags into one flag set. Cop has no member here, so a cop-only
                /// user yields None. Example: voice plus operator gives Voice | Op.
                /// </summary>
                internal ChannelModes ChannelModes
                {
                    get
                    {
                        var channelModes = ChannelModes.None;
                        if (hasVoice) channelModes |= ChannelModes.Voice;
                        if (IsHalfOp) channelModes |= ChannelModes.Help;
                        if (isOperator) channelModes |= ChannelModes.Op;
                        if (isAdmin) channelModes |= ChannelModes.Admin;
                        if (isOwner) channelModes |= ChannelModes.Owner;
                        return channelModes;
                    }
                }

                public DateTime Joined
                {
                    get { return joined; }
                }

                public bool HasSpoken
                {
                    get { return hasSpoken; }
                }

                /// <summary>
                /// Returns a palette color index in three steps. First it uses an explicit color on
                /// this nick's item in the channel window, found by the key channel name, ¦, server
                /// name. Next it uses a matching configured nick color rule, unless that rule asks
                /// for a random color. Last it uses the user's stored random index when random
                /// colors are on. Otherwise it returns 1.
                /// </summary>
                public int NickColor
                {
                    get
                    {
                        if (Server != null && channel != null)
                        {
                            var userWindow = WindowControl.GetFormWindow(channel.Name + "¦" + Server.Name);
                            if (userWindow != null)
                            {
                                var nickIndex = userWindow.Nicklist.Items.ContainsPos(Nick);
                                if (nickIndex > -1)
                                {
                                    var nicklistItem = userWindow.Nicklist.Items[nickIndex];
                                    if (nicklistItem.NickColor > -1)
                                        return nicklistItem.NickColor;
                                }
                            }
                        }

                        if (Options.NicklistColors.UseNickColors)
                        {
                            var colorItem = Options.NicklistColors.FindNickColor(Nick, Nick + "!" + Ident + "@" + Host, ChannelPrefix, channel != null ? channel.Name : string.Empty, NickItemMethod.Message, -1, Server);
                            if (colorItem != null && colorItem.Color > -1 && !colorItem.RandomColor)
                            {
                                // A configured value of 99 is returned as 1 rather than passed
                                // through.
                                if (colorItem.Color == 99)
                                    return 1;
                                return colorItem.Color;
                            }
                        }

                        if (!Options.NicklistColors.UseRandomNickColors)
                            return 1;

                        return InternalNickColor;
                    }
                }

                /// <summary>
                /// Uses the same lookup order as NickColor but yields an RGB string built by
                /// Other.Rgb from the three channel values. It returns an empty string when no step
                /// applies.
                /// </summary>
                public string RgbNickColor
                {
                    get
                    {
                        if (Server != null && channel != null)
                        {
                            var userWindow = WindowControl.GetFormWindow(channel.Name + "¦" + Server.Name);
                            if (userWindow != null)
                            {
                                var nickIndex = userWindow.Nicklist.Items.ContainsPos(Nick);
                                if (nickIndex > -1)
                                {
                                    var nicklistItem = userWindow.Nicklist.Items[nickIndex];
                                    if (nicklistItem.RgbNickColor != Color.Empty)
                                        return Other.Rgb(new CsList { nicklistItem.RgbNickColor.R.ToString(), nicklistItem.RgbNickColor.G.ToString(), nicklistItem.RgbNickColor.B.ToString() }, string.Empty);
                                }
                            }
                        }

                        if (Options.NicklistColors.UseNickColors)
                        {
                            var colorItem = Options.NicklistColors.FindNickColor(Nick, Nick + "!" + Ident + "@" + Host, ChannelPrefix, channel != null ? channel.Name : string.Empty, NickItemMethod.Message, -1, Server);
                            if (colorItem != null && !string.IsNullOrEmpty(colorItem.RgbColor))
                            {
                                var nickColor = colorItem.GetRgbColor();
                                return Other.Rgb(new CsList { nickColor.R.ToString(), nickColor.G.ToString(), nickColor.B.ToString() }, string.Empty);
                            }
                        }

                        // The random RGB color is returned only when both server and channel
                        // exist; otherwise control falls through to the empty string.
                        if (Options.NicklistColors.UseRandomNickColors && Options.NicklistColors.UseRgbRandomNickColors)
                        {
                            var nickColor = NickColor2;
                            if (Server != null && channel != null)
                            {
                                var userWindow = WindowControl.GetFormWindow(channel.Name + "¦" + Server.Name);
                                if (userWindow != null)
                                {
                                    var userBright = Drawing.PerceivedBrightness(nickColor);
                                    var bgBright = Drawing.PerceivedBrightness(userWindow.TextView.BackColor);
                                    // Reverses the color when nick and background fall on the same
                                    // side of brightness 130, so the nick contrasts with the
                                    // background. Example: nick 200 on background 240 is reversed,
                                    // while nick 200 on background 40 is kept. A brightness of
                                    // exactly 130 matches both tests.
                                    if ((userBright >= 130 && bgBright >= 130) || (userBright <= 130 && bgBright <= 130))
                                        nickColor = Drawing.ReverseColor(nickColor);
                                }
                                return Other.Rgb(new CsList { nickColor.R.ToString(), nickColor.G.ToString(), nickColor.B.ToString() }, string.Empty);
                            }
                        }

                        return string.Empty;
                    }
                }

                internal int InternalNickColor
                {
                    get { return user.NickColor; }
                    set { user.NickColor = value; }
                }

                internal Color NickColor2
                {
                    get { return user.NickColor2; }
                }

                internal Core.User User
                {
                    get { return user; }
                    set { user = value; }
                }

                internal string ChannelNick
                {
                    get { return ChannelPrefix + Nick; }
                }

                /// <summary>
                /// Write-only; replaces the whole mode string without changing the role flags or
                /// the counters.
                /// </summary>
                internal string UserModes
                {
                    set { userModes = value; }
                }

                /// <summary>
                /// Returns the symbol for the first held mode letter, in the server's list order.
                /// Example: letters "ov", symbols "@+" and modes "v" give "+", while modes "ov"
                /// give "@". If the matched letter has no symbol at its position, the result is
                /// empty rather than a try at later letters.
                /// </summary>
                internal string ChannelPrefix
                {
                    get
                    {
                        var userPrefix = User.Server.UserPrefix.ToCharArray();
                        var userPrefixChars = User.Server.UserPrefixChars.ToCharArray();
                        for (var i = 0; i < userPrefixChars.Length; i++)
                        {
                            if (!userModes.Contains(userPrefixChars[i].ToString())) continue;
                            if (i >= userPrefix.Length) return string.Empty;
                            return userPrefix[i].ToString();
                        }
                        return string.Empty;
                    }
                }

                /// <summary>
                /// Collects symbols for every held letter in server order and skips letters with no
                /// symbol; modes "ov" with symbols "@+" give "@+".
                /// </summary>
                internal string ChannelPrefixAll
                {
                    get
                    {
                        var sb = new StringBuilder();
                        var userPrefix = User.Server.UserPrefix.ToCharArray();
                        var userPrefixChars = User.Server.UserPrefixChars.ToCharArray();
                        for (var i = 0; i < userPrefixChars.Length; i++)
                        {
                            if (!userModes.Contains(userPrefixChars[i].ToString()) || i >= userPrefix.Length) continue;
                            sb.Append(userPrefix[i].ToString());
                        }
                        return sb.ToString();
                    }
                }

                /// <summary>
                /// Same collection as ChannelPrefixAll followed by the nick, as in "@+nick"; a
                /// member with no modes gets the bare nick.
                /// </summary>
                internal string ChannelPrefixNick
                {
                    get
                    {
                        var sb = new StringBuilder();
                        var userPrefix = User.Server.UserPrefix.ToCharArray();
                        var userPrefixChars = User.Server.UserPrefixChars.ToCharArray();
                        for (var i = 0; i < userPrefixChars.Length; i++)
                        {
                            if (!userModes.Contains(userPrefixChars[i].ToString()) || i >= userPrefix.Length) continue;
                            sb.Append(userPrefix[i].ToString());
                        }
                        return sb?.ToString() + Nick;
                    }
                }

                internal Core.Server Server
                {
                    get { return user.Server; }
                }

                /// <summary>
                /// When plusorminus is true, adds flag only if absent, so repeats do not duplicate
                /// it. When false, Replace removes every occurrence. Only userModes changes; role
                /// flags and counters are set through their own properties.
                /// </summary>
                internal void ToggleFlag(string flag, bool plusorminus)
                {
                    if (plusorminus)
                    {
                        if (userModes.IndexOf(flag, StringComparison.Ordinal) == -1)
                            userModes += flag;
                    }
                    else
                    {
                        if (userModes.IndexOf(flag, StringComparison.Ordinal) > -1)
                            userModes = userModes.Replace(flag, string.Empty);
                    }
                }

                /// <summary>
                /// Moves the member out of Normals into the bucket of its highest role, checking op
                /// before half-op before voice. A member with none of these stays in Normals. Must
                /// run after the flag change, and ClearChannelCount, which undoes it, must run
                /// before.
                /// </summary>
                private void SetChannelCount()
                {
                    if (channel != null)
                    {
                        if (IsOp)
                        {
                            channel.Ops++;
                            channel.Normals--;
                        }
                        else if (IsHalfOp)
                        {
                            channel.HalfOps++;
                            channel.Normals--;
                        }
                        else if (HasVoice)
                        {
                            channel.Voices++;
                            channel.Normals--;
                        }
                    }
                }

                /// <summary>
                /// Mirror of SetChannelCount, using the flags as they stand before a change, so
                /// each Clear and Set pair moves one member between buckets consistently.
                /// </summary>
                private void ClearChannelCount()
                {
                    if (channel != null)
                    {
                        if (IsOp)
                        {
                            channel.Ops--;
                            channel.Normals++;
                        }
                        else if (IsHalfOp)
                        {
                            channel.HalfOps--;
                            channel.Normals++;
                        }
                        else if (HasVoice)
                        {
                            channel.Voices--;
                            channel.Normals++;
                        }
                    }
                }

                /// <summary>
                /// userModes is cleared first, so prefixes are gone before the role flags reset.
                /// Owner, admin, operator, half-op and voice go through the counting setters. Cop is
                /// set without counting.
                /// </summary>
                internal void ClearFlags()
                {
                    UserModes = string.Empty;
                    IsCop = false;
                    // Example: an owner who also has voice. Clearing owner gives Ops−1 and
                    // Normals+1, then Voices+1 and Normals−1, since voice is now the top role.
                    // Clearing voice then gives Voices−1 and Normals+1, so the member ends up in
                    // Normals. The setters for flags already false return early.
                    IsOwner = false;
                    IsPOperator = false;
                    IsOperator = false;
                    IsHalfOperator = false;
                    HasVoice = false;
                }
            }
        }
    }
}
