/*
 * Gives plugins a read-only view of one joined channel, named by the server and window names held
 * in the WindowWrapper base. Every member resolves the live core channel through the Channel
 * property. When the server or channel is gone, a member falls back to an empty, false, zero or
 * current-time value, so the wrapper can outlive its channel without throwing. Member lists are
 * copied into fresh collections under the user table lock. The ban, except, invite and quiet lists
 * are converted entry by entry into ChannelMask objects, with their Unix set-times turned into
 * DateTime values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class ChannelWrapper : WindowWrapper, ZensaLix.Plugins.ApiV2.Interfaces.IChannel 
    {
        public ChannelWrapper(string serverName, string windowName, string fullName) : base(serverName, windowName, fullName)
        {
        }
        
        /// <summary>
        /// Looks the server up in the core server table by ServerName, then the channel in that
        /// server's channel table by WindowName; either key missing gives null. The lookup repeats
        /// on every read, so the wrapper never keeps a reference to a channel that has been left.
        /// </summary>
        private IRC.Core.Channel.Channel Channel => Options.Options.MainForm.IrcCore.Servers.ContainsKey(ServerName) && Options.Options.MainForm.IrcCore.Servers[ServerName].Channels.ContainsKey(WindowName)
                    ? Options.Options.MainForm.IrcCore.Servers[ServerName].Channels[WindowName]
                    : null;

        public string Topic => Channel == null ? string.Empty : Channel.Topic;

        public string TopicSetBy => Channel == null ? string.Empty : Channel.TopicSetBy;

        /// <summary>
        /// With no channel, the current UTC time stands in. Otherwise the stored value goes through
        /// Num.ToLong with 0L as its second argument and then through UnixTimeToDate.
        /// </summary>
        public DateTime TopicSetAt => Channel == null ? DateTime.UtcNow : Options.Options.MainForm.Tools.UnixTimeToDate(Num.ToLong(Channel.TopicSetAt, 0L));

        /// <summary>
        /// Each flag reads false when the channel is gone, rather than throwing.
        /// </summary>
        public bool IsModerated => Channel != null && Channel.IsModerated;
        public bool IsInviteOnly => Channel != null && Channel.IsInviteOnly;
        public bool IsPrivate => Channel != null && Channel.IsPrivate;
        public bool IsSecret => Channel != null && Channel.IsSecret;
        public bool OnlyOpsSetTopic => Channel != null && Channel.OnlyOpsSetTopic;
        public bool NoExternalMsgs => Channel != null && Channel.NoExternalMsgs;
        /// <summary>
        /// A missing channel reports a limit of 0 and empty password and mode strings.
        /// </summary>
        public int ChannelLimit => Channel == null ? 0 : Channel.ChannelLimit;
        public string ChannelPassword => Channel == null ? string.Empty : Channel.ChannelPassword;
        public string ChannelModes => Channel == null ? string.Empty : Channel.ChannelModes;
        
        /// <summary>
        /// Builds the same copy as Users but typed as a list of IUser. In both, the items are the
        /// members' ChannelUserWrapperV2 objects.
        /// </summary>
        public ICollection GetUsers
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IUser>();
                // A missing channel yields an empty list, never null.
                if (Channel == null)
                    return m_return;
                // The copy is made under Users.SyncRoot, so the member table is read as one
                // consistent set when other code takes the same lock.
                lock (Channel.Users.SyncRoot)
                {
                    foreach (var t in Channel.Users.Values)
                    {
                        m_return.Add(t.ChannelUserWrapperV2);
                    }
                }
                return m_return;
            }
        }

        public List<ZensaLix.Plugins.ApiV2.Interfaces.IChannelUser> Users
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IChannelUser>();
                if (Channel == null)
                    return m_return;
                lock (Channel.Users.SyncRoot)
                {
                    foreach (var t in Channel.Users.Values)
                    {
                        m_return.Add(t.ChannelUserWrapperV2);
                    }
                }
                return m_return;
            }
        }

        public System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> BanList
        {
            get
            {
                // Each call builds a new collection, so edits by the caller do not reach the
                // channel.
                System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> m_return = new System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask>();
                if (Channel == null)
                    return m_return;
                // Walks the ban list by index and creates one ChannelMask per entry. Mask and
                // SetBy are copied as they are, and SetAt goes through UnixTimeToDate. ExceptList,
                // InviteList and QuietList below follow the same steps on their own lists.
                for (int m_i = 0; m_i < Channel.BanList.Count; m_i++)
                {
                    var m_maskObj = new ChannelMask();
                    m_maskObj.Mask = Channel.BanList[m_i].Mask;
                    m_maskObj.SetAt = Options.Options.MainForm.Tools.UnixTimeToDate(Channel.BanList[m_i].SetAt);
                    m_maskObj.SetBy = Channel.BanList[m_i].SetBy;
                    m_return.Add(m_maskObj);
                }
                return m_return;
            }
        }
        public System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> ExceptList
        {
            get
            {
                System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> m_return = new System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask>();
                if (Channel == null)
                    return m_return;
                for (int m_i = 0; m_i < Channel.ExceptList.Count; m_i++)
                {
                    var m_maskObj = new ChannelMask();
                    m_maskObj.Mask = Channel.ExceptList[m_i].Mask;
                    m_maskObj.SetAt = Options.Options.MainForm.Tools.UnixTimeToDate(Channel.ExceptList[m_i].SetAt);
                    m_maskObj.SetBy = Channel.ExceptList[m_i].SetBy;
                    m_return.Add(m_maskObj);
                }
                return m_return;
            }
        }

        public System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> InviteList
        {
            get
            {
                System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> m_return = new System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask>();
                if (Channel == null)
                    return m_return;
                for (int m_i = 0; m_i < Channel.InviteList.Count; m_i++)
                {
                    var m_maskObj = new ChannelMask();
                    m_maskObj.Mask = Channel.InviteList[m_i].Mask;
                    m_maskObj.SetAt = Options.Options.MainForm.Tools.UnixTimeToDate(Channel.InviteList[m_i].SetAt);
                    m_maskObj.SetBy = Channel.InviteList[m_i].SetBy;
                    m_return.Add(m_maskObj);
                }
                return m_return;
            }
        }
        public System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> QuietList
        {
            get
            {
                System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask> m_return = new System.Collections.ObjectModel.Collection<ZensaLix.Plugins.ApiV2.Interfaces.IChannelMask>();
                if (Channel == null)
                    return m_return;
                for (int m_i = 0; m_i < Channel.QuietList.Count; m_i++)
                {
                    var m_maskObj = new ChannelMask();
                    m_maskObj.Mask = Channel.QuietList[m_i].Mask;
                    m_maskObj.SetAt = Options.Options.MainForm.Tools.UnixTimeToDate(Channel.QuietList[m_i].SetAt);
                    m_maskObj.SetBy = Channel.QuietList[m_i].SetBy;
                    m_return.Add(m_maskObj);
                }
                return m_return;
            }
        }

        /// <summary>
        /// With no channel, an empty dictionary is returned, so callers can enumerate it without a
        /// null check.
        /// </summary>
        public SortedDictionary<string, string> ChannelModeArgs
        {
            get
            {
                return Channel == null ? new SortedDictionary<string, string>() : Channel.ChannelModeArgs;
            }
        }
    }
}
