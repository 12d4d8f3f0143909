/*
 * Holds the client-side state of one joined IRC channel: the nicklist with per-rank counters, mode
 * letters and mode arguments, topic and topic history, and the ban, exception, invite and quiet
 * mask lists, each paired with a list of unset timers. Most members are plain accessors that other
 * code reads and writes as server replies arrive. The few methods keep related state in step:
 * AddUser and RemoveUser adjust the rank counters alongside Users, ToggleFlag and ToggleFlagArgs
 * edit the mode string and argument map, and GetModes rebuilds a mode line from both. The counters
 * stay correct only if users enter and leave Users through AddUser and RemoveUser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Core.Channel
{
    public sealed class Channel
    {
        /// <summary>
        /// Each mask list has a matching timer list, and GetBanTimers picks among the four timer
        /// lists by mode letter.
        /// </summary>
        private readonly List<UnsetTimer> banTimers = new List<UnsetTimer>();
        private readonly Collection<ChannelMask> banList = new Collection<ChannelMask>();
        private readonly List<UnsetTimer> exceptTimers = new List<UnsetTimer>();
        private readonly Collection<ChannelMask> exceptList = new Collection<ChannelMask>();
        private readonly List<UnsetTimer> inviteTimers = new List<UnsetTimer>();
        private readonly Collection<ChannelMask> inviteList = new Collection<ChannelMask>();
        private readonly List<UnsetTimer> quietTimers = new List<UnsetTimer>();
        private readonly Collection<ChannelMask> quietList = new Collection<ChannelMask>();
        private readonly string name;
        private readonly Server server;
        private readonly Plugins.Interfaces.ChannelWrapper channelWrapper;
        /// <summary>
        /// Keyed by the flag passed to ToggleFlagArgs. Being sorted fixes the order in which
        /// GetModes appends the arguments.
        /// </summary>
        private readonly SortedDictionary<string, string> channelModeArgs = new SortedDictionary<string, string>();
        private readonly SafeDictionary<string, ChannelUser> nicklist = new SafeDictionary<string, ChannelUser>();
        private readonly SafeDictionary<string, ChannelUser> recentNicklist = new SafeDictionary<string, ChannelUser>();
        private readonly Collection<string> topicHistory = new Collection<string>();
        /// <summary>
        /// Mode letters without a leading "+". When changed only through ToggleFlag, each flag
        /// appears at most once.
        /// </summary>
        private string channelModes = string.Empty;
        private string channelPassword;
        private DateTime lastSync = DateTime.UtcNow;
        private DateTime idle = DateTime.UtcNow;
        private string topic = string.Empty;
        private string topicSetAt = string.Empty;
        private string topicSetBy = string.Empty;
        /// <summary>
        /// Starts true, while the other sync flags start false.
        /// </summary>
        private bool syncChannel = true;
        private bool syncWho;
        private bool awaySyncing;
        private bool isSecure;
        private bool isModerated;
        private bool isInviteOnly;
        private bool isPrivate;
        private bool isSecret;
        private bool onlyOpsSetTopic;
        private bool noExternalMsgs;
        private int channelLimit;
        private bool exceptionSynced;
        private bool inviteSynced;
        private bool banSynced;
        private bool quietSynced;
        private bool exceptionSynced2;
        private bool inviteSynced2;
        private bool banSynced2;
        private bool quietSynced2;
        private bool inwho;
        private bool showEndSync;
        private bool endofNames;
        private int operators;
        private int halfOps;
        private int voices;
        private int ops;
        private int normals;

        /// <summary>
        /// The wrapper is built around this instance, so it stays tied to this channel for its
        /// lifetime.
        /// </summary>
        internal Channel(Server server, string channelName, string channelPassword)
        {
            this.server = server; name = channelName; this.channelPassword = channelPassword;
            channelWrapper = new Plugins.Interfaces.ChannelWrapper(this);
        }

        internal bool IalIsFilled
        {
            // True only when EndOfNames has been set and every user in Users has a non-empty Host.
            // With an empty nicklist the result is just the EndOfNames value. The scan runs under
            // Users.SyncRoot so that other code taking the same lock cannot change the nicklist
            // mid-loop.
            get
            {
                var FullIal = endofNames;
                lock (Users.SyncRoot)
                {
                    foreach (var u in Users.Values)
                        if (string.IsNullOrEmpty(u.Host)) { FullIal = false; break; }
                }
                return FullIal;
            }
        }

        internal bool EndOfNames
        {
            // Write-only: the flag is read back only through IalIsFilled.
            set { endofNames = value; }
        }

        internal DateTime LastSync { get { return lastSync; } set { lastSync = value; } }

        internal List<UnsetTimer> BanTimers { get { return banTimers; } }

        internal List<UnsetTimer> ExceptTimers { get { return exceptTimers; } }

        internal List<UnsetTimer> InviteTimers { get { return inviteTimers; } }

        internal List<UnsetTimer> QuietTimers { get { return quietTimers; } }

        internal int Operators { get { return operators; } set { operators = value; } }

        internal int Ops { get { return ops; } set { ops = value; } }

        internal int HalfOps { get { return halfOps; } set { halfOps = value; } }

        internal int Voices { get { return voices; } set { voices = value; } }

        internal int Normals { get { return normals; } set { normals = value; } }

        internal string ChannelModes { get { return channelModes; } set { channelModes = value; } }

        internal string Name { get { return name; } }

        internal string Topic
        {
            get { return topic; }
            // Any earlier copy is removed before appending, so each topic string is kept once and
            // the list is ordered by when it was last set. For example, history [A, B] becomes [B,
            // A] after setting A. The match is exact and case-sensitive.
            set { topic = value; if (topicHistory.Contains(value)) topicHistory.Remove(value); topicHistory.Add(value); }
        }

        internal string TopicSetBy { get { return topicSetBy; } set { topicSetBy = value; } }

        internal string TopicSetAt { get { return topicSetAt; } set { topicSetAt = value; } }

        internal bool IsModerated { get { return isModerated; } set { isModerated = value; } }

        internal bool IsInviteOnly { get { return isInviteOnly; } set { isInviteOnly = value; } }

        internal bool IsPrivate { get { return isPrivate; } set { isPrivate = value; } }

        internal bool IsSecret { get { return isSecret; } set { isSecret = value; } }

        internal bool OnlyOpsSetTopic { get { return onlyOpsSetTopic; } set { onlyOpsSetTopic = value; } }

        internal bool NoExternalMsgs { get { return noExternalMsgs; } set { noExternalMsgs = value; } }

        internal int ChannelLimit { get { return channelLimit; } set { channelLimit = value; } }

        internal string ChannelPassword { get { return channelPassword; } set { channelPassword = value; } }

        internal SortedDictionary<string, string> ChannelModeArgs { get { return channelModeArgs; } }

        internal Plugins.Interfaces.ChannelWrapper ChannelWrapper { get { return channelWrapper; } }

        /// <summary>
        /// Looks the window up on every call, using the key "name¦server name", or "name¦" when
        /// there is no server. Returns null when no window is found or its wrapper is not an
        /// IChannel.
        /// </summary>
        internal ZensaLix.Plugins.ApiV2.Interfaces.IChannel ChannelWrapperv2 { get { var window = IRC.Client.WindowControl.GetFormWindow($"{name}¦{(server != null ? server.Name : string.Empty)}"); return window != null ? window.WindowWrapperv2 as ZensaLix.Plugins.ApiV2.Interfaces.IChannel : null; } }

        internal Collection<string> TopicHistory { get { return topicHistory; } }

        internal bool Inwho { get { return inwho; } set { inwho = value; } }

        internal DateTime Idle { get { return idle; } set { idle = value; } }
        
        /// <summary>
        /// Reads and writes the server's ChannelPrefix. That value is shared by every channel on
        /// the server, so setting it here changes it for all of them.
        /// </summary>
        internal string Prefix { get { return server.ChannelPrefix; } set { server.ChannelPrefix = value; } }

        internal bool SyncChannel { get { return syncChannel; } set { syncChannel = value; } }

        internal bool SyncWho { get { return syncWho; } set { syncWho = value; } }

        internal bool ShowEndSync { get { return showEndSync; } set { showEndSync = value; } }

        internal bool AwaySyncing { get { return awaySyncing; } set { awaySyncing = value; } }

        internal Server Server { get { return server; } }

        /// <summary>
        /// Returns the same server as Server.
        /// </summary>
        internal Server RealServer { get { return server; } }

        internal Collection<ChannelMask> BanList { get { return banList; } }

        internal Collection<ChannelMask> ExceptList { get { return exceptList; } }

        internal Collection<ChannelMask> InviteList { get { return inviteList; } }

        internal Collection<ChannelMask> QuietList { get { return quietList; } }

        internal SafeDictionary<string, ChannelUser> Users { get { return nicklist; } }

        internal SafeDictionary<string, ChannelUser> RecentUsers { get { return recentNicklist; } }

        internal bool ExceptionSynced { get { return exceptionSynced; } set { exceptionSynced = value; } }

        internal bool InviteSynced { get { return inviteSynced; } set { inviteSynced = value; } }

        internal bool BanSynced { get { return banSynced; } set { banSynced = value; } }

        internal bool QuietSynced { get { return quietSynced; } set { quietSynced = value; } }

        internal bool ExceptionSynced2 { get { return exceptionSynced2; } set { exceptionSynced2 = value; } }

        internal bool InviteSynced2 { get { return inviteSynced2; } set { inviteSynced2 = value; } }

        internal bool BanSynced2 { get { return banSynced2; } set { banSynced2 = value; } }

        internal bool QuietSynced2 { get { return quietSynced2; } set { quietSynced2 = value; } }

        internal bool IsSecure { get { return isSecure; } set { isSecure = value; } }

        /// <summary>
        /// Builds "+" plus the sorted mode letters, then appends each argument in key order. When
        /// password is true, the argument whose key matches "k" is left out. For example, modes
        /// "ntkl" with args {k: pw, l: 10} give "+klnt pw 10", or "+klnt 10" with password true.
        /// With no modes and no args the result is "+".
        /// </summary>
        internal string GetModes(bool password)
        {
            var charArray = channelModes.ToCharArray();
            // Compares the letters case-insensitively. The relative order of two letters that
            // differ only in case, such as b and B, is not fixed by this comparison.
            Array.Sort(charArray, (x, y) => char.ToLower(x) - char.ToLower(y));
            var temp = "+" + new string(charArray);
            foreach (var key in ChannelModeArgs.Keys)
                if (!(Strings.Compare(key, "k", false) & password))
                    temp += " " + ChannelModeArgs[key];
            // Trim drops the trailing space left when the last argument is empty.
            return temp.Trim();
        }

        /// <summary>
        /// Adds the flag only if it is absent. Removal uses Replace, so every occurrence goes. The
        /// search is ordinal and case-sensitive, which keeps "b" and "B" distinct.
        /// </summary>
        internal void ToggleFlag(string flag, bool plusorminus)
        {
            if (plusorminus == true)
            {
                if (channelModes.IndexOf(flag, StringComparison.Ordinal) == -1)
                    channelModes += flag;
            }
            else
            {
                if (channelModes.IndexOf(flag, StringComparison.Ordinal) > -1)
                    channelModes = channelModes.Replace(flag, string.Empty);
            }
        }

        /// <summary>
        /// Adding overwrites any argument already stored for the flag. Removing a flag that has no
        /// argument does nothing.
        /// </summary>
        internal void ToggleFlagArgs(string flag, string args, bool plusorminus)
        {
            if (plusorminus)
            {
                if (!channelModeArgs.ContainsKey(flag)) channelModeArgs.Add(flag, args);
                else channelModeArgs[flag] = args;
            }
            else
            {
                if (channelModeArgs.ContainsKey(flag)) channelModeArgs.Remove(flag);
            }
        }

        /// <summary>
        /// Disposes each timer before clearing its list. Afterwards GetUnsetTimer finds nothing in
        /// any of the four lists.
        /// </summary>
        internal void StopAllTimers()
        {
            for (var i = 0; i < banTimers.Count; i++) banTimers[i].Dispose();
            banTimers.Clear();
            for (var i = 0; i < exceptTimers.Count; i++) exceptTimers[i].Dispose();
            exceptTimers.Clear();
            for (var i = 0; i < inviteTimers.Count; i++) inviteTimers[i].Dispose();
            inviteTimers.Clear();
            for (var i = 0; i < quietTimers.Count; i++) quietTimers[i].Dispose();
            quietTimers.Clear();
        }

        /// <summary>
        /// Linear scan that returns the first timer whose Mask matches per Strings.Compare, or null
        /// when none does.
        /// </summary>
        internal UnsetTimer GetUnsetTimer(string mask, List<UnsetTimer> timers)
        {
            for (var i = 0; i < timers.Count; i++)
                if (Strings.Compare(mask, timers[i].Mask, true))
                    return timers[i];
            return null;
        }

        /// <summary>
        /// "e", "I" and "q" select their own lists. Any other letter, including an unknown one,
        /// falls back to the ban timers.
        /// </summary>
        internal List<UnsetTimer> GetBanTimers(string bantype)
        {
            if (Strings.Compare(bantype, "e", true))
                return exceptTimers;
            if (Strings.Compare(bantype, "I", true))
                return inviteTimers;
            if (Strings.Compare(bantype, "q", true))
                return quietTimers;
            return banTimers;
        }

        /// <summary>
        /// Must mirror AddUser. Operators is adjusted on its own, while the else-if chain charges
        /// exactly one rank, in the order op, half-op, voice, normal. If a user's flags changed
        /// after AddUser without the counters being moved, the decrement hits a different counter.
        /// A null channelUser only removes the entry.
        /// </summary>
        internal void RemoveUser(string nick, ChannelUser channelUser)
        {
            if (channelUser != null)
            {
                if (channelUser.IsOperator) Operators--;
                if (channelUser.IsOp) Ops--;
                else if (channelUser.IsHalfOp) HalfOps--;
                else if (channelUser.HasVoice) Voices--;
                else Normals--;
            }
            Users.Remove(nick);
        }

        internal void RemoveUser(string nick)
        {
            // Unknown nicks return silently, leaving the counters untouched.
            if (!Users.ContainsKey(nick)) return;
            RemoveUser(nick, Users[nick]);
        }

        /// <summary>
        /// A user who is both op and voiced counts only in Ops. Operators is counted in addition to
        /// the rank.
        /// </summary>
        internal void AddUser(string nick, ChannelUser channelUser)
        {
            if (channelUser.IsOperator) Operators++;
            if (channelUser.IsOp) Ops++;
            else if (channelUser.IsHalfOp) HalfOps++;
            else if (channelUser.HasVoice) Voices++;
            else Normals++;
            Users.Add(nick, channelUser);
        }
    }
}
