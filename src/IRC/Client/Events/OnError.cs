/*
 * Handles server error lines and error numerics. Legacy plugins see the raw line first, and EatAll
 * from them ends the handler. A literal ERROR line runs "before ERROR" script events whose match
 * text matches the message; other codes go through v2 plugin raw events and OnRaw.LoopOnRaw. A 422
 * reply, the missing-MOTD numeric, that arrives before any commands were sent completes the login.
 * Unless suppressed or ignored, the message is printed, with FAIL and 401 adjusting its text or
 * window. On ERROR events run last.
 */
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;

namespace ZensaLix.IRC.Client.Events
{
	internal static class OnError
	{
		#region IRCCore OnError

		internal static void IRCCore_OnError(Server server, User user, string ircCode, string message, string rawMessage, string rawBytes, bool ignore, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
		{
			var eatText = EatData.EatNone;

			// EatAll from the legacy plugin ends handling at once, while any other result only
			// marks output as suppressed for the steps below.
			eatText = PluginHost.GetData(server.ServerWrapper, rawMessage, eatText);

			if (eatText == EatData.EatAll)
				return;

			// Access levels are checked against the own nick with a wildcard user and host.
			var initiator = server.Nick + "!*@*";
			var lastEvent = string.Empty;

			if (Strings.Compare(ircCode, "ERROR", true))
			{
				if (Scripting.Scripting.Events)
				{
					for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
					{
						var evt = Scripting.Scripting.OnBeforeEvents[i];
						if (Strings.Compare(lastEvent, evt.FullPath, true))
							continue;
						if (evt.TriggerParams == null || !Strings.Compare(evt.TriggerParams[1], "ERROR", true))
							continue;
						if (!Grouping.CheckGroup(evt))
							continue;
						if (!UserAccessLevels.CheckAccessLevel(evt.TriggerParams[0], initiator, out var userLevelEvent))
							continue;
						if (evt.NotHalted && eatText != EatData.EatNone)
							continue;

						// TriggerParams[2] is evaluated as the event's match text. Regex events
						// build a regex and publish it in RegularExp.MetaRegexExt; other events
						// use the two-argument constructor.
						var match = Scripting.Scripting.EvalParameter(evt.TriggerParams[2], evt.FullPath, null, null, server, server.Name, message, rawMessage, rawBytes);
						var metaRegex = evt.Regex ? new MetaRegexExt(match) : new MetaRegexExt(match, true);
						if (evt.Regex)
							RegularExp.MetaRegexExt = metaRegex;

						// Events with an invalid pattern are skipped, as are events whose pattern
						// has no match in the message.
						if (!metaRegex.ValidRegex || metaRegex.Matches(message).Count == 0)
							continue;

						lastEvent = evt.FullPath;
						var hashTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
						{
							{"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
							{"$ulevel", userLevelEvent},
							{"$clevel", evt.TriggerParams[0].TrimStart('+')},
							{"$matchkey", match},
							{"$msgtags", messageTags}
						};

						// $msgstamp is added only when the server supplied a timestamp, and it is
						// given as Unix time.
						if (serverStamp)
							hashTable.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

						var result = Scripting.Scripting.OnBeforeEvent(new Script(evt), "ERROR", null, null, server, server.Name, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
							rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '),
							message.Split(' '), hashTable, new List<ModeParser.ModesStruct>(), eatText != EatData.EatNone);

						// The first before-event that returns true suppresses the default output
						// for every later step.
						if (eatText == EatData.EatNone && result)
							eatText = EatData.EatText;
					}
				}
			}
			else
			{
				// split[1] is the command field when the raw line starts with a prefix, so ":srv
				// 433 me x :text" gives "433".
				var split = rawMessage.Split(' ');
				var text = IrcCore.GetMessage(rawMessage);

				// The v2 plugins see the line first and OnRaw second, and each receives the
				// suppression state left by the step before it.
				eatText = PluginHostv2.SendRawServerEventReceived(server.ServerWrapperv2, split[1], text, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatText);
				eatText = OnRaw.LoopOnRaw(split[1], eatText, server, user, text, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags, string.Empty, string.Empty);
			}

			// SentCommands guards this block so login completion runs only while no commands have
			// been sent.
			if (Strings.Compare(ircCode, "422", false) && !server.SentCommands)
			{
				server.SuccessfulConnection = true;

				// Auth login with a non-empty password sets ChallengeSent and then sends a
				// CHALLENGE message through the alias engine.
				if (server.LoginMethod == LoginMethod.Auth && !string.IsNullOrEmpty(server.LoginPassword))
				{
					server.ChallengeSent = true;
					Scripting.Scripting.ExecuteAlias("/!.msg Q@CServe.quakenet.org CHALLENGE", server.Name, null, 0, false, false, false);
				}

				IrcClient.AutoCommands(server);
				Notify.Start(server, true, true);

				// CONNECT events fire only when the server's TriggerOnConnect flag is set, and
				// they go through the same path and group checks as other events.
				if (Scripting.Scripting.Events && server.TriggerOnConnect)
				{
					lastEvent = string.Empty;
					for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
					{
						var evt = Scripting.Scripting.OnEvents[i];
						if (Strings.Compare(lastEvent, evt.FullPath, true))
							continue;
						if (evt.TriggerParams == null || !Strings.Compare(evt.TriggerParams[1], "CONNECT", true))
							continue;
						if (!Grouping.CheckGroup(evt))
							continue;
						if (!UserAccessLevels.CheckAccessLevel(evt.TriggerParams[0], initiator, out var userLevelEvent))
							continue;

						lastEvent = evt.FullPath;
						var hashTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
						{
							{"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
							{"$ulevel", userLevelEvent},
							{"$clevel", evt.TriggerParams[0].TrimStart('+')},
							{"$msgtags", messageTags}
						};

						Scripting.Scripting.OnEvent(new Script(evt), "CONNECT", Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0, string.Empty, null, null, server,
							server.Name, Array.Empty<string>(), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), Array.Empty<string>(), rawMessage.Split(' '),
							rawBytes.Split(' '), Array.Empty<string>(), hashTable,
							new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
					}
				}
			}

			// The default output window comes from the Error event's output option for this
			// server.
			if (eatText == EatData.EatNone && !ignore)
			{
				string cWindow = Options.Options.GetOutputWin(EventName.Error, server.Name);
				// For FAIL the message becomes the raw line without its first token. ":srv FAIL
				// JOIN X :no" becomes "FAIL JOIN X :no", and an unprefixed "FAIL JOIN X :no"
				// becomes "JOIN X :no".
				if (Strings.Compare(ircCode, "FAIL", true))
				{
					string[] str = rawMessage.Split(' ');
					message = string.Join(" ", str, 1, str.Length - 1);
				}

				if (Strings.Compare(ircCode, "401", false))
				{
					string[] str = rawMessage.Split(' ');

					if (str.Length > 3)
					{
						var nickWindow = "\u0002" + str[3] + "¦" + server.Name;

						if (WindowControl.CheckWindow(nickWindow))
							cWindow = nickWindow;
					}
				}

				Messages.Insert(null, string.Empty, string.Empty, message, cWindow, MessageType.MsgServer, -1, localTime);
			}

			// Trigger error on actually error events, not anything with ircCode ERROR in raw
			if (!Scripting.Scripting.Events || !Strings.Compare(ircCode, "ERROR", true))
				return;

			// This loop uses the same filters as the before-loop except the NotHalted skip, so
			// these events still run after suppression.
			lastEvent = string.Empty;
			for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
			{
				var evt = Scripting.Scripting.OnEvents[i];
				if (Strings.Compare(lastEvent, evt.FullPath, true))
					continue;
				if (evt.TriggerParams == null || !Strings.Compare(evt.TriggerParams[1], "ERROR", true))
					continue;
				if (!Grouping.CheckGroup(evt))
					continue;
				if (!UserAccessLevels.CheckAccessLevel(evt.TriggerParams[0], initiator, out var userLevelEvent))
					continue;

				var match = Scripting.Scripting.EvalParameter(evt.TriggerParams[2], evt.FullPath, null, null, server, server.Name, message, rawMessage, rawBytes);
				var metaRegex = evt.Regex ? new MetaRegexExt(match) : new MetaRegexExt(match, true);

				if (evt.Regex)
					RegularExp.MetaRegexExt = metaRegex;

				if (!metaRegex.ValidRegex || metaRegex.Matches(message).Count == 0)
					continue;

				lastEvent = evt.FullPath;
				var hashTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
				{
					{"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
					{"$ulevel", userLevelEvent},
					{"$clevel", evt.TriggerParams[0].TrimStart('+')},
					{"$matchkey", match},
					{"$msgtags", messageTags}
				};

				if (serverStamp)
					hashTable.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

				Scripting.Scripting.OnEvent(new Script(evt), "ERROR", Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0, string.Empty, null, null, server, server.Name,
					message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '),
					message.Split(' '), hashTable,
					new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
			}
		}

		#endregion	
	}
}
