/*
 * Twenty argument holders carry channel mode events in which the change is attributed to a server,
 * given as a plain string, rather than to a user object. Two take a mode string. Eight list
 * holders take a mask and the ModeFirst and ModeLast flags. Ten user-mode holders take the
 * affected channel user and the same flags. Each constructor copies its arguments unchanged with
 * no checks, every property except EatData is get-only, and the tag dictionary is kept by the
 * reference passed in.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.ChannelServerModes
{
    /// <summary>
    /// Arguments of the ChannelRawServerMode event.
    /// </summary>
    public class ChannelRawServerModeArgs
    {
        /// <summary>
        /// byServer comes second and is a plain string, so nothing here checks that it names a
        /// server; null or empty is stored as given.
        /// </summary>
        public ChannelRawServerModeArgs(IChannel channel, string byServer, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
            this.Mode = mode;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public string ByServer { get; }

        /// <summary>
        /// Mode is stored verbatim; no splitting into mode letters and parameters happens in this
        /// class.
        /// </summary>
        public string Mode { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerMode event.
    /// </summary>
    public class ChannelServerModeArgs
    {
        /// <summary>
        /// The parameter list matches ChannelRawServerModeArgs exactly. The two classes share no
        /// base, so a handler for one cannot receive the other.
        /// </summary>
        public ChannelServerModeArgs(IChannel channel, string byServer, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
            this.Mode = mode;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public string ByServer { get; }

        public string Mode { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// EatData is the one settable property, so a handler's change to it persists on this
        /// instance for later readers.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeListBan event.
    /// </summary>
    public class ChannelServerModeListBanArgs
    {
        /// <summary>
        /// The order is channel, byServer, then the mask, then modeFirst before modeLast. The two
        /// adjacent bools compile in either order, so swapping them silently reverses the flags.
        /// </summary>
        public ChannelServerModeListBanArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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
        /// ByServer takes the place of the user object held by the user-set list holders, so there
        /// is no IUser here to inspect.
        /// </summary>
        public string ByServer { get; }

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
    /// Arguments of the ChannelServerModeListBanExempt event.
    /// </summary>
    public class ChannelServerModeListBanExemptArgs
    {
        /// <summary>
        /// The arguments are the same as the ban list holder's; the exempt mask is passed as
        /// banMask and read back through BanMask.
        /// </summary>
        public ChannelServerModeListBanExemptArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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

        public string ByServer { get; }

        public string BanMask { get; }

        /// <summary>
        /// The flags are stored independently: passing true and true gives both as true, and
        /// nothing checks the pair.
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
    /// Arguments of the ChannelServerModeListBanUnexempt event.
    /// </summary>
    public class ChannelServerModeListBanUnexemptArgs
    {
        /// <summary>
        /// Nothing is validated, so a null channel or mask constructs without error and is returned
        /// as null by its getter.
        /// </summary>
        public ChannelServerModeListBanUnexemptArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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

        public string ByServer { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        /// <summary>
        /// The tag dictionary is the caller's own instance; entries changed through it elsewhere
        /// show up here too, if that instance allows writes.
        /// </summary>
        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeListInviteExempt event.
    /// </summary>
    public class ChannelServerModeListInviteExemptArgs
    {
        /// <summary>
        /// This holder mirrors the other list holders argument for argument; only the class type
        /// says the mask is an invite exemption.
        /// </summary>
        public ChannelServerModeListInviteExemptArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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

        public string ByServer { get; }

        /// <summary>
        /// The invite exemption mask is still kept under the name BanMask, so handlers read it
        /// through that property.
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
    /// Arguments of the ChannelServerModeListInviteUnexempt event.
    /// </summary>
    public class ChannelServerModeListInviteUnexemptArgs
    {
        /// <summary>
        /// Arguments are assigned one to one. RawMessage and RawBytes are separate strings, and
        /// nothing here checks that they agree.
        /// </summary>
        public ChannelServerModeListInviteUnexemptArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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

        public string ByServer { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        /// <summary>
        /// ServerTime is a DateTime value with no setter, so it is fixed once the holder exists.
        /// </summary>
        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeListQuiet event.
    /// </summary>
    public class ChannelServerModeListQuietArgs
    {
        /// <summary>
        /// The quiet list holder takes the same ten parameters as the ban list one, with the quiet
        /// mask arriving as banMask.
        /// </summary>
        public ChannelServerModeListQuietArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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

        public string ByServer { get; }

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
    /// Arguments of the ChannelServerModeListUnban event.
    /// </summary>
    public class ChannelServerModeListUnbanArgs
    {
        /// <summary>
        /// Assignments copy references only, so the channel object and tag dictionary are the
        /// caller's own instances.
        /// </summary>
        public ChannelServerModeListUnbanArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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

        public string ByServer { get; }

        public string BanMask { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// Only EatData can be reassigned here; all other values are fixed by the constructor.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeListUnquiet event.
    /// </summary>
    public class ChannelServerModeListUnquietArgs
    {
        /// <summary>
        /// The list holders share no base, so code that handles several of them must read BanMask,
        /// ModeFirst and ModeLast from each class separately.
        /// </summary>
        public ChannelServerModeListUnquietArgs(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.ByServer = byServer;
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

        public string ByServer { get; }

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
    /// Arguments of the ChannelServerModeUserAdmined event.
    /// </summary>
    public class ChannelServerModeUserAdminedArgs
    {
        /// <summary>
        /// Here the affected user comes first as an IChannelUser, then byServer as a string; the
        /// user-set counterparts instead take an IUser and an IChannelUser.
        /// </summary>
        public ChannelServerModeUserAdminedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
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
        /// User is typed IChannelUser in these server holders, whereas the user-set holders in
        /// ChannelModes expose the target only as IUser.
        /// </summary>
        public IChannelUser User { get; }

        public string ByServer { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeUserDeadmined event.
    /// </summary>
    public class ChannelServerModeUserDeadminedArgs
    {
        /// <summary>
        /// The parameter list is the same as the admined holder's; each argument is stored
        /// unchanged, nulls included.
        /// </summary>
        public ChannelServerModeUserDeadminedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        /// <summary>
        /// ModeFirst and ModeLast are plain copies of the bool arguments, in any combination.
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
    /// Arguments of the ChannelServerModeUserDehalfOpped event.
    /// </summary>
    public class ChannelServerModeUserDehalfOppedArgs
    {
        /// <summary>
        /// byServer is taken as given; the class has no way to tell a server name from any other
        /// string.
        /// </summary>
        public ChannelServerModeUserDehalfOppedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        /// <summary>
        /// If the caller reuses one dictionary for several holders, each MessageTags returns that
        /// same instance.
        /// </summary>
        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeUserDeopped event.
    /// </summary>
    public class ChannelServerModeUserDeoppedArgs
    {
        /// <summary>
        /// A null user is accepted and returned by User, so handlers reading it get whatever the
        /// caller passed.
        /// </summary>
        public ChannelServerModeUserDeoppedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// A handler can overwrite EatData; readers of this instance see the latest assignment.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeUserDeownered event.
    /// </summary>
    public class ChannelServerModeUserDeowneredArgs
    {
        /// <summary>
        /// The order is target user, then byServer, then modeFirst and modeLast, the same as every
        /// other user-mode holder in this file.
        /// </summary>
        public ChannelServerModeUserDeowneredArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        /// <summary>
        /// ServerTime keeps whatever DateTime Kind the caller supplied; nothing here converts it.
        /// </summary>
        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeUserDevoiced event.
    /// </summary>
    public class ChannelServerModeUserDevoicedArgs
    {
        /// <summary>
        /// Each property is written only here. Apart from EatData none has a setter, so the holder
        /// stays as built.
        /// </summary>
        public ChannelServerModeUserDevoicedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        /// <summary>
        /// RawBytes is a string stored next to RawMessage, with no link or check between the two.
        /// </summary>
        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeUserHalfOpped event.
    /// </summary>
    public class ChannelServerModeUserHalfOppedArgs
    {
        /// <summary>
        /// No argument is compared with another, so any combination of flags and strings is
        /// accepted.
        /// </summary>
        public ChannelServerModeUserHalfOppedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        /// <summary>
        /// ModeFirst and ModeLast can both be true or both be false; neither is derived from the
        /// other.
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
    /// Arguments of the ChannelServerModeUserOpped event.
    /// </summary>
    public class ChannelServerModeUserOppedArgs
    {
        /// <summary>
        /// Assignment copies references, not contents, for the channel, the user and the tag
        /// dictionary.
        /// </summary>
        public ChannelServerModeUserOppedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// EatData has a public setter, unlike every other property of this holder.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeUserOwnered event.
    /// </summary>
    public class ChannelServerModeUserOwneredArgs
    {
        /// <summary>
        /// This holder is built exactly like the deownered one; only the class type tells the two
        /// events apart.
        /// </summary>
        public ChannelServerModeUserOwneredArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelServerModeUserVoiced event.
    /// </summary>
    public class ChannelServerModeUserVoicedArgs
    {
        /// <summary>
        /// No property records the mode itself; the class type alone identifies which change this
        /// is.
        /// </summary>
        public ChannelServerModeUserVoicedArgs(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.ByServer = byServer;
            this.ModeFirst = modeFirst;
            this.ModeLast = modeLast;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string ByServer { get; }

        /// <summary>
        /// ModeFirst and ModeLast can both be false or both true; the class takes all four
        /// combinations.
        /// </summary>
        public bool ModeFirst { get; }

        public bool ModeLast { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// Setting EatData replaces the value for every reader of this same instance.
        /// </summary>
        public EatData EatData { get; set; }
    }
}
