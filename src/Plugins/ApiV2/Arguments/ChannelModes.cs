/*
 * Twenty argument holders carry channel mode events to handlers, and each constructor copies its
 * arguments into properties unchanged, with no validation. They come in three shapes. Two take the
 * acting channel user and a mode string. Eight list holders take a plain user, a mask string and
 * the ModeFirst and ModeLast flags. Ten user-mode holders take the affected plain user, the
 * channel user who set the mode, and the same two flags. Every holder also keeps the raw line as
 * two strings, a server time, a tag dictionary held by reference and an EatData value, which is
 * the only property any of them lets a handler reassign.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.ChannelModes
{
    /// <summary>
    /// Arguments of the ChannelMode event.
    /// </summary>
    public class ChannelModeArgs
    {
        /// <summary>
        /// The mode string is stored exactly as passed. Nothing here splits it into mode letters or
        /// parameters, so a handler gets whatever text the caller built, including an empty string
        /// or null.
        /// </summary>
        public ChannelModeArgs(IChannel channel, IChannelUser user, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.Mode = mode;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string Mode { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// Because EatData has a public setter, a value written by one handler stays on this
        /// instance and is what any later reader of the same object sees.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListBan event.
    /// </summary>
    public class ChannelModeListBanArgs
    {
        /// <summary>
        /// modeFirst and modeLast are adjacent bool parameters, so swapping them at a call site
        /// compiles without complaint and simply reverses ModeFirst and ModeLast.
        /// </summary>
        public ChannelModeListBanArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        /// <summary>
        /// User is declared as IUser, unlike the IChannelUser of ChannelModeArgs, so only IUser
        /// members are reachable through it.
        /// </summary>
        public IUser User { get; }

        public string BanMask { get; }

        /// <summary>
        /// ModeFirst and ModeLast are stored independently: a call passing true and true gives both
        /// as true, and nothing here checks the pair against each other.
        /// </summary>
        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListBanExempt event.
    /// </summary>
    public class ChannelModeListBanExemptArgs
    {
        /// <summary>
        /// The parameter list is the same as the ban list holder's; the exempt mask still arrives
        /// as banMask and is exposed under BanMask.
        /// </summary>
        public ChannelModeListBanExemptArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        /// <summary>
        /// The dictionary reference is kept as given, so this holder and the code that built it
        /// share one instance. The get-only property prevents reassignment, not edits to its
        /// entries.
        /// </summary>
        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListBanUnexempt event.
    /// </summary>
    public class ChannelModeListBanUnexemptArgs
    {
        /// <summary>
        /// A null channel, user or mask is accepted and simply returned later by the matching
        /// getter, since the constructor only assigns.
        /// </summary>
        public ChannelModeListBanUnexemptArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        /// <summary>
        /// BanMask is not parsed or checked for form; an empty string passed in comes back as an
        /// empty string.
        /// </summary>
        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListInviteExempt event.
    /// </summary>
    public class ChannelModeListInviteExemptArgs
    {
        /// <summary>
        /// Construction mirrors the other list holders argument for argument, so one call pattern
        /// builds any of the eight list types.
        /// </summary>
        public ChannelModeListInviteExemptArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        /// <summary>
        /// Although this holder is for invite exemptions, its mask is kept under the name BanMask,
        /// so handlers read it through that property.
        /// </summary>
        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListInviteUnexempt event.
    /// </summary>
    public class ChannelModeListInviteUnexemptArgs
    {
        /// <summary>
        /// Arguments are assigned in parameter order with no transformation. The raw line is taken
        /// as two separate strings, RawMessage and RawBytes, and nothing compares them.
        /// </summary>
        public ChannelModeListInviteUnexemptArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        /// <summary>
        /// ServerTime is a DateTime value with no setter, so the time stored here cannot be changed
        /// through the holder after it is built.
        /// </summary>
        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListQuiet event.
    /// </summary>
    public class ChannelModeListQuietArgs
    {
        /// <summary>
        /// The quiet list holder takes the same ten arguments as the ban list one, with the quiet
        /// mask passed as banMask.
        /// </summary>
        public ChannelModeListQuietArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        /// <summary>
        /// RawBytes is declared as a string, not a byte array, and is stored exactly as passed.
        /// </summary>
        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListUnban event.
    /// </summary>
    public class ChannelModeListUnbanArgs
    {
        /// <summary>
        /// No argument is checked, so a holder built with a null user still constructs and returns
        /// null from User.
        /// </summary>
        public ChannelModeListUnbanArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// EatData is the only settable property on this holder; every other value is fixed at
        /// construction.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeListUnquiet event.
    /// </summary>
    public class ChannelModeListUnquietArgs
    {
        /// <summary>
        /// The list holders share no base type, so code handling several list events must read
        /// BanMask, ModeFirst and ModeLast from each concrete class separately.
        /// </summary>
        public ChannelModeListUnquietArgs(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.BanMask = banMask;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserAdmined event.
    /// </summary>
    public class ChannelModeUserAdminedArgs
    {
        /// <summary>
        /// The affected user is passed before byUser, and the two parameters have different
        /// declared types, IUser and IChannelUser.
        /// </summary>
        public ChannelModeUserAdminedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        /// <summary>
        /// ByUser is typed IChannelUser while User is only IUser. Channel-user members are
        /// therefore reachable for the one who set the mode but not, through this type, for the one
        /// it targets.
        /// </summary>
        public IChannelUser ByUser { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserDeadmined event.
    /// </summary>
    public class ChannelModeUserDeadminedArgs
    {
        /// <summary>
        /// The parameter list is identical to the admined holder's; every argument is assigned
        /// unchanged, nulls included.
        /// </summary>
        public ChannelModeUserDeadminedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        /// <summary>
        /// ModeFirst and ModeLast are plain copies of the bool arguments; this class derives
        /// nothing from them.
        /// </summary>
        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserDehalfOpped event.
    /// </summary>
    public class ChannelModeUserDehalfOppedArgs
    {
        /// <summary>
        /// RawMessage and RawBytes are stored next to the user objects with no link between them;
        /// nothing here checks that the line names the same users.
        /// </summary>
        public ChannelModeUserDehalfOppedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        /// <summary>
        /// MessageTags holds the reference passed in, so a dictionary the caller reuses for several
        /// holders is the same instance in each.
        /// </summary>
        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserDeopped event.
    /// </summary>
    public class ChannelModeUserDeoppedArgs
    {
        /// <summary>
        /// A null byUser is accepted, and ByUser then returns null, so handlers that read it must
        /// allow for that.
        /// </summary>
        public ChannelModeUserDeoppedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// A handler may replace EatData; the constructor value is only the starting point.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserDeownered event.
    /// </summary>
    public class ChannelModeUserDeowneredArgs
    {
        /// <summary>
        /// The argument shape is the same as the other nine user-mode holders in this file, with
        /// the target user before byUser and modeFirst before modeLast.
        /// </summary>
        public ChannelModeUserDeowneredArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        /// <summary>
        /// ServerTime is copied as a DateTime value. Its Kind is whatever the caller supplied, and
        /// nothing here converts it.
        /// </summary>
        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserDevoiced event.
    /// </summary>
    public class ChannelModeUserDevoicedArgs
    {
        /// <summary>
        /// Each property is assigned once, in the constructor. Apart from EatData none can be set
        /// again, so the holder describes the change exactly as it was built.
        /// </summary>
        public ChannelModeUserDevoicedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        /// <summary>
        /// RawBytes is a string, stored as given alongside RawMessage.
        /// </summary>
        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserHalfOpped event.
    /// </summary>
    public class ChannelModeUserHalfOppedArgs
    {
        /// <summary>
        /// No checks are made between arguments, so User and ByUser may refer to the same object if
        /// the caller passes it twice.
        /// </summary>
        public ChannelModeUserHalfOppedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        /// <summary>
        /// The two flags are independent bools; any of the four true and false combinations is kept
        /// as passed.
        /// </summary>
        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserOpped event.
    /// </summary>
    public class ChannelModeUserOppedArgs
    {
        /// <summary>
        /// Parameters are assigned one to one in declared order, with no copying of the tag
        /// dictionary or the user objects.
        /// </summary>
        public ChannelModeUserOppedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// EatData stays writable after construction, so its value can differ from the one the
        /// constructor received.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserOwnered event.
    /// </summary>
    public class ChannelModeUserOwneredArgs
    {
        /// <summary>
        /// Construction is the same as for the deownered holder, and both expose the same
        /// properties; only the class type tells the two events apart.
        /// </summary>
        public ChannelModeUserOwneredArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelModeUserVoiced event.
    /// </summary>
    public class ChannelModeUserVoicedArgs
    {
        /// <summary>
        /// No property stores the mode itself; the class type alone identifies which change this
        /// is.
        /// </summary>
        public ChannelModeUserVoicedArgs(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByUser = byUser;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IUser User { get; }

        public IChannelUser ByUser { get; }

        /// <summary>
        /// ModeFirst and ModeLast can both be false; the class accepts all four combinations
        /// without complaint.
        /// </summary>
        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelRawMode event.
    /// </summary>
    public class ChannelRawModeArgs
    {
        /// <summary>
        /// These are the same eight parameters as ChannelModeArgs. The two are separate classes
        /// with no shared base, so a handler written for one cannot be passed the other.
        /// </summary>
        public ChannelRawModeArgs(IChannel channel, IChannelUser user, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.Mode = mode;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        /// <summary>
        /// Mode is kept as the raw string given, without splitting or validation.
        /// </summary>
        public string Mode { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }
}
