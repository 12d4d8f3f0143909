/*
 * Part of the static Options class that resets runtime settings to defaults, derives values from
 * them and saves some of them to disk. One method rebuilds a command-name list from a fixed
 * built-in set, then script commands and plugin names. InitConfig refills the colour palettes, the
 * event routing table, the sysinfo templates, the highlight and scroll-position state. Quit and
 * part messages are chosen from settings and then run through the scripting identifier engine with
 * a throwaway Script as context. The ignore and proxy settings are saved by reading all of
 * config.ini, replacing one section and saving the lines back. The remaining methods load nicklist
 * buttons through a compressed cache, pick an output window for an event, sync toolbar visibility
 * and test invite exclusions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Toolbar = ZensaLix.GUI.Controls.Toolbar;
using Color = System.Drawing.Color;

namespace ZensaLix.Options
{
	internal static partial class Options
	{
		/// <summary>
		/// Rebuilds the caller's list in place. builtin adds the fixed command set. aliases
		/// appends, in this order, script commands, v2 plugin commands, v2 plugin identifiers and
		/// older plugin-host commands, and skips any name already present. With both flags false
		/// the list ends up empty.
		/// </summary>
		internal static void InitCommands(List<string> commands, bool builtin, bool aliases)
		{
			// Clearing first means repeated calls do not pile up entries, and anyone holding this
			// same list object sees the new contents.
			commands.Clear();
			if (builtin)
			{
				// The built-in block uses plain Add with no Contains check and no sorting, so the
				// list keeps exactly this insertion order.
				commands.Add("/abook");
				commands.Add("/aclear");
				commands.Add("/action");
				commands.Add("/advertise");
				commands.Add("/ajinvite");
				commands.Add("/alias");
				commands.Add("/aline");
				commands.Add("/amark");
				commands.Add("/ame");
				commands.Add("/amsg");
				commands.Add("/allnick");
				commands.Add("/anick");
				commands.Add("/auser");
				commands.Add("/aop");
				commands.Add("/avoice");
				commands.Add("/autoconnect");
				commands.Add("/autojoin");
				commands.Add("/aquit");
				commands.Add("/away");
				commands.Add("/back");
				commands.Add("/background");
				commands.Add("/ban");
				commands.Add("/banlist");
				commands.Add("/bcopy");
				commands.Add("/beep");
				commands.Add("/betaup");
				commands.Add("/bin2txt");
				commands.Add("/bindip");
				commands.Add("/bread");
				commands.Add("/break");
				commands.Add("/breplace");
				commands.Add("/bset");
				commands.Add("/btrunc");
				commands.Add("/bunset");
				commands.Add("/bwrite");
				commands.Add("/channel");
				commands.Add("/channels");
				commands.Add("/charset");
				commands.Add("/clear");
				commands.Add("/clearall");
				commands.Add("/cline");
				commands.Add("/clipboard");
				commands.Add("/close");
				commands.Add("/closemsg");
				commands.Add("/closefile");
				commands.Add("/cnick");
				commands.Add("/comclose");
				commands.Add("/comlist");
				commands.Add("/comopen");
				commands.Add("/comreg");
				commands.Add("/color");
				commands.Add("/colour");
				commands.Add("/config");
				commands.Add("/continue");
				commands.Add("/copy");
				commands.Add("/ctcp");
				commands.Add("/ctcps");
				commands.Add("/ctcpreply");
				commands.Add("/cycle");
				commands.Add("/dcc");
				commands.Add("/dccchat");
				commands.Add("/dccget");
				commands.Add("/dccreject");
				commands.Add("/dccignore");
				commands.Add("/dccnick");
				commands.Add("/dccpassive");
				commands.Add("/dccsend");
				commands.Add("/dcctrust");
				commands.Add("/dccmaxcps");
				commands.Add("/dccssend");
				commands.Add("/dccschat");
				commands.Add("/dccpacketsize");
				commands.Add("/dde");
				commands.Add("/ddeserver");
				commands.Add("/debug");
				commands.Add("/dec");
				commands.Add("/dehalfop");
				commands.Add("/deop");
				commands.Add("/describe");
				commands.Add("/desop");
				commands.Add("/devoice");
				commands.Add("/dialog");
				commands.Add("/did");
				commands.Add("/didtok");
				commands.Add("/disable");
				commands.Add("/disconnect");
				commands.Add("/dlevel");
				commands.Add("/dll");
				commands.Add("/dline");
				commands.Add("/dns");
				commands.Add("/dockpanels");
				commands.Add("/download");
				commands.Add("/dop");
				commands.Add("/drawcopy");
				commands.Add("/drawdot");
				commands.Add("/drawfill");
				commands.Add("/drawline");
				commands.Add("/drawpic");
				commands.Add("/drawrect");
				commands.Add("/drawreplace");
				commands.Add("/drawrot");
				commands.Add("/drawsave");
				commands.Add("/drawscroll");
				commands.Add("/drawsize");
				commands.Add("/drawtext");
				commands.Add("/ebeeps");
				commands.Add("/echo");
				commands.Add("/echomonitor");
				commands.Add("/echox");
				commands.Add("/edit");
				commands.Add("/editbox");
				commands.Add("/else");
				commands.Add("/elseif");
				commands.Add("/enable");
				commands.Add("/encoding");
				commands.Add("/emailaddr");
				commands.Add("/events");
				commands.Add("/exit");
				commands.Add("/fakeraw");
				commands.Add("/fclose");
				commands.Add("/filter");
				commands.Add("/findtext");
				commands.Add("/flist");
				commands.Add("/flushini");
				commands.Add("/font");
				commands.Add("/fsend");
				commands.Add("/fget");
				commands.Add("/fopen");
				commands.Add("/fseek");
				commands.Add("/fullname");
				commands.Add("/fullscreen");
				commands.Add("/fupdate");
				commands.Add("/fwrite");
				commands.Add("/gcmem");
				commands.Add("/google");
				commands.Add("/globalkeys");
				commands.Add("/goto");
				commands.Add("/guser");
				commands.Add("/hadd");
				commands.Add("/halfop");
				commands.Add("/halt");
				commands.Add("/haltdef");
				commands.Add("/hdec");
				commands.Add("/hdel");
				commands.Add("/help");
				commands.Add("/hfree");
				commands.Add("/hinc");
				commands.Add("/hload");
				commands.Add("/hmake");
				commands.Add("/hop");
				commands.Add("/hotlink");
				commands.Add("/hrename");
				commands.Add("/hsave");
				commands.Add("/ial");
				commands.Add("/ialfill");
				commands.Add("/ialmark");
				commands.Add("/icon");
				commands.Add("/identd");
				commands.Add("/if");
				commands.Add("/ignore");
				commands.Add("/inc");
				commands.Add("/iline");
				commands.Add("/inick");
				commands.Add("/inlineimage");
				commands.Add("/invite");
				commands.Add("/iuser");
				commands.Add("/join");
				commands.Add("/kblayout");
				commands.Add("/kick");
				commands.Add("/kill");
				commands.Add("/lag");
				commands.Add("/linemarker");
				commands.Add("/linesep");
				commands.Add("/list");
				commands.Add("/load");
				commands.Add("/loadbuf");
				commands.Add("/logs");
				commands.Add("/logview");
				commands.Add("/markall");
				commands.Add("/mdi");
				commands.Add("/me");
				commands.Add("/menubar");
				commands.Add("/mkdir");
				commands.Add("/mnick");
				commands.Add("/mode");
				commands.Add("/mouse");
				commands.Add("/msg");
				commands.Add("/msgbox");
				commands.Add("/mtable");
				commands.Add("/mute");
				commands.Add("/nextunread");
				commands.Add("/nick");
				commands.Add("/nickcolumn");
				commands.Add("/nicklist");
				commands.Add("/nmsg");
				commands.Add("/noop");
				commands.Add("/notice");
				commands.Add("/notify");
				commands.Add("/np");
				commands.Add("/oline");
				commands.Add("/omsg");
				commands.Add("/onotice");
				commands.Add("/op");
				commands.Add("/options");
				commands.Add("/parseline");
				commands.Add("/part");
				commands.Add("/partall");
				commands.Add("/paths");
				commands.Add("/pause");
				commands.Add("/perform");
				commands.Add("/pgoogle");
				commands.Add("/plugins");
				commands.Add("/play");
				commands.Add("/playctrl");
				commands.Add("/priv");
				commands.Add("/protect");
				commands.Add("/proxy");
				commands.Add("/query");
				commands.Add("/queryrn");
				commands.Add("/quickconnect");
				commands.Add("/quicksave");
				commands.Add("/quit");
				commands.Add("/quote");
				commands.Add("/raw");
				commands.Add("/rawx");
				commands.Add("/rawlog");
				commands.Add("/realname");
				commands.Add("/reconnect");
				commands.Add("/rejoin");
				commands.Add("/reload");
				commands.Add("/remini");
				commands.Add("/remote");
				commands.Add("/remove");
				commands.Add("/rename");
				commands.Add("/renwin");
				commands.Add("/reseterror");
				commands.Add("/resetidle");
				commands.Add("/resolve");
				commands.Add("/restart");
				commands.Add("/return");
				commands.Add("/returnex");
				commands.Add("/rlevel");
				commands.Add("/rline");
				commands.Add("/rmdir");
				commands.Add("/run");
				commands.Add("/ruser");
				commands.Add("/say");
				commands.Add("/savebuf");
				commands.Add("/saveini");
				commands.Add("/scid");
				commands.Add("/sclose");
				commands.Add("/scrolltext");
				commands.Add("/scon");
				commands.Add("/scripts");
				commands.Add("/search");
				commands.Add("/sendkeys");
				commands.Add("/server");
				commands.Add("/serverlist");
				commands.Add("/set");
				commands.Add("/setconfig");
				commands.Add("/setlayer");
				commands.Add("/setoption");
				commands.Add("/showadiirc");
				commands.Add("/showmenu");
				commands.Add("/showmirc");
				commands.Add("/signal");
				commands.Add("/slap");
				commands.Add("/sleep");
				commands.Add("/sline");
				commands.Add("/sockaccept");
				commands.Add("/sockclose");
				commands.Add("/socklist");
				commands.Add("/socklisten");
				commands.Add("/sockmark");
				commands.Add("/sockopen");
				commands.Add("/sockpause");
				commands.Add("/sockread");
				commands.Add("/sockrename");
				commands.Add("/sockudp");
				commands.Add("/sockwrite");
				commands.Add("/sop");
				commands.Add("/sopen");
				commands.Add("/splay");
				commands.Add("/statusbar");
				commands.Add("/switchbar");
				commands.Add("/swrite");
				commands.Add("/tab");
				commands.Add("/themes");
				commands.Add("/time");
				commands.Add("/timestamp");
				commands.Add("/timer");
				commands.Add("/tip");
				commands.Add("/tips");
				commands.Add("/titlebar");
				commands.Add("/tokenize");
				commands.Add("/toolbar");
				commands.Add("/topic");
				commands.Add("/topicbox");
				commands.Add("/treebar");
				commands.Add("/txt2bin");
				commands.Add("/ulist");
				commands.Add("/unban");
				commands.Add("/unignore");
				commands.Add("/unload");
				commands.Add("/unnotify");
				commands.Add("/unset");
				commands.Add("/unsetall");
				commands.Add("/usernick");
				commands.Add("/url");
				commands.Add("/update");
				commands.Add("/updatenl");
				commands.Add("/var");
				commands.Add("/vars");
				commands.Add("/viewlog");
				commands.Add("/voice");
				commands.Add("/vnotice");
				commands.Add("/vmsg");
				commands.Add("/vol");
				commands.Add("/wdown");
				commands.Add("/while");
				commands.Add("/window");
				commands.Add("/wjump");
				commands.Add("/wnext");
				commands.Add("/wpause");
				commands.Add("/wplay");
				commands.Add("/wprev");
				commands.Add("/write");
				commands.Add("/writefile");
				commands.Add("/writeini");
				commands.Add("/wsearch");
				commands.Add("/wseekf");
				commands.Add("/wseekr");
				commands.Add("/wselect");
				commands.Add("/wstop");
				commands.Add("/wup");
				commands.Add("/zip");
				// These last nine names are the same keys that InitConfig puts into
				// SysinfoTriggers.
				commands.Add("/sysinfo");
				commands.Add("/gfxinfo");
				commands.Add("/osinfo");
				commands.Add("/uptime");
				commands.Add("/cpuinfo");
				commands.Add("/meminfo");
				commands.Add("/diskinfo");
				commands.Add("/bw");
				commands.Add("/audioinfo");
			}
			if (aliases)
			{
				// Script commands are compared and added exactly as stored, with no slash added,
				// unlike the plugin loops below. List.Contains uses case-sensitive string
				// equality.
				for (int num = 0; num < ZensaLix.IRC.Scripting.Scripting.ScriptCommands.Count; num++)
				{
					if (!commands.Contains(ZensaLix.IRC.Scripting.Scripting.ScriptCommands[num]))
					{
						commands.Add(ZensaLix.IRC.Scripting.Scripting.ScriptCommands[num]);
					}
				}
				for (int i = 0; i < Plugins.PluginControl.PluginHostv2.Commands.Count; i++)
				{
					// A plugin command "foo" becomes "/foo". If a built-in or script entry "/foo"
					// already exists, it keeps its earlier position and this one is skipped.
					string command = "/" + Plugins.PluginControl.PluginHostv2.Commands[i].Command;
					if (!commands.Contains(command))
					{
						commands.Add(command);
					}
				}
				// Plugin identifiers are also offered as slash names, de-duplicated against
				// everything added so far.
				for (int j = 0; j < Plugins.PluginControl.PluginHostv2.Identifiers.Count; j++)
				{
					string command = "/" + Plugins.PluginControl.PluginHostv2.Identifiers[j].Command;
					if (!commands.Contains(command))
					{
						commands.Add(command);
					}
				}
				// Older plugin-host commands come last, so on a name clash the entry from an
				// earlier source wins.
				for (int k = 0; k < Plugins.PluginControl.PluginHost.Commands.Count; k++)
				{
					string command = "/" + Plugins.PluginControl.PluginHost.Commands[k].Command;
					if (!commands.Contains(command))
					{
						commands.Add(command);
					}
				}
			}
		}

		/// <summary>
		/// Resets configuration to defaults. The order matters: the palettes extracted below read
		/// ColorOptions.Colors and the event colours, so InitColors and InitEventColors must run
		/// first.
		/// </summary>
		internal static void InitConfig()
		{
			SoundOptions.Init();
			ColorOptions.InitColors(ColorOptions.Colors);
			ColorOptions.InitEventColors(ColorOptions.EventColors, ColorOptions.UseRgbColors);
			// The nicklist palette is extracted against a background that depends on the
			// transparency setting: colour 54 when transparency is on, otherwise the Listbox event
			// colour.
			NicklistBox.NickListColors = Messages.ExtractMessageColors(ColorOptions.Colors, Backgrounds.UseNicklistTransparency ? ColorOptions.GetColor(54) : ColorOptions.GetRealEventColor(EventNameColors.Listbox, 27), ColorOptions.UseRgbColors);
			Messages.MessageColors = Messages.ExtractMessageColors(ColorOptions.Colors, ColorOptions.GetRealEventColor(EventNameColors.Background), ColorOptions.UseRgbColors);
			// Color.Empty is passed where a background colour would go, so this palette does not
			// depend on the Background event colour used for MessageColors.
			Messages.OrgMessageColors = Messages.ExtractMessageColors(ColorOptions.Colors, Color.Empty, ColorOptions.UseRgbColors);
			// Each event maps to 0 or 1, and GetOutputWin reads it. With 0, output may go to the
			// selected window of the same server. Any other value sends it to the server window.
			// Error, Private, Wallops, SNotice, PingPong, SCtcp and UserModes are set to 1 here.
			EventList.Clear();
			EventList.Add(EventName.Join, 0);
			EventList.Add(EventName.Mode, 0);
			EventList.Add(EventName.Part, 0);
			EventList.Add(EventName.Topic, 0);
			EventList.Add(EventName.Quit, 0);
			EventList.Add(EventName.Ctcp, 0);
			EventList.Add(EventName.Kick, 0);
			EventList.Add(EventName.Nick, 0);
			EventList.Add(EventName.Names, 0);
			EventList.Add(EventName.Away, 0);
			EventList.Add(EventName.Invite, 0);
			EventList.Add(EventName.Whois, 0);
			EventList.Add(EventName.Error, 1);
			EventList.Add(EventName.Private, 1);
			EventList.Add(EventName.Wallops, 1);
			EventList.Add(EventName.Notice, 0);
			EventList.Add(EventName.Motd, 0);
			EventList.Add(EventName.SNotice, 1);
			EventList.Add(EventName.PingPong, 1);
			EventList.Add(EventName.SCtcp, 1);
			EventList.Add(EventName.CNotice, 0);
			EventList.Add(EventName.CCtcp, 0);
			EventList.Add(EventName.UserModes, 1);
			TipsOptions.Reset();
			SysinfoTriggers.Clear();
			SysinfoTriggers.Add("/sysinfo", "\u0002OS:\u0002 $osbits bit $osversion $+ , \u0002CPU:\u0002 $cpucount x $cpuname @ $cpumhz MHz $cpucache KB Cache, \u0002MEM:\u0002 $memtotal MB, $memfreep $+ % ( $+ $memfree MB) free, \u0002DISKS:\u0002 total $disktotal - $diskfree free, \u0002GFX:\u0002 $gfx $gfxram MB, \u0002SCREEN:\u0002 $screen $+ , $screenw x $screenh @ $screenb bit, $screenhz Hz, \u0002AUDIO:\u0002 $audio $+ , \u0002UPTIME:\u0002 $updays d, $uphours h, $upmins m");
			SysinfoTriggers.Add("/gfxinfo", "\u0002GFX:\u0002 $gfx $gfxram Mb, \u0002SCREEN:\u0002 $screen $+ , $screenw x $screenh @ $screenb bit, $screenhz Hz");
			SysinfoTriggers.Add("/osinfo", "\u0002OS:\u0002 $osbits bit $osversion");
			SysinfoTriggers.Add("/uptime", "\u0002UPTIME:\u0002 $updays days, $uphours hours, $upmins minutes");
			SysinfoTriggers.Add("/cpuinfo", "\u0002CPU:\u0002 $cpucount x $cpuname @ $cpumhz MHZ ( $+ $cpuident $+ ), $cpucache KB Cache");
			SysinfoTriggers.Add("/meminfo", "\u0002MEM:\u0002 $memtotal MB - $memfreep $+ % ( $+ $memfree MB) free");
			SysinfoTriggers.Add("/diskinfo", "\u0002DISKS:\u0002 $disk total $disktotal - $diskfree free");
			SysinfoTriggers.Add("/bw", "\u0002BW:\u0002 $bwname ( $+ $bwspeed Mbit) $bwdown ( $+ $bwdownb bytes) down, $bwup ( $+ $bwupb bytes) up");
			SysinfoTriggers.Add("/audioinfo", "\u0002AUDIO:\u0002 $audio");
			AddDefaultHighlight();
			// Refills the list with 13 slots, each a zeroed three-int array. Indexes 0 to 12 are
			// then valid without null checks.
			LastEditScrollPos.Clear();
			for (int i = 0; i < 13; i++)
			{
				LastEditScrollPos.Add(new int[3]);
			}
		}

		/// <summary>
		/// Picks the raw quit text, then evaluates identifiers in it. A given server whose
		/// UseGlobalQuitMessage is false supplies its own QuitMessage. Otherwise, if random quit
		/// messages are on and the quit file exists, a random line is used. In every other case the
		/// global default stays.
		/// </summary>
		internal static string GetQuitMessage(Server server)
		{
			string text = ServerOptions.DefaultQuitMsg;
			if (server != null && !server.UseGlobalQuitMessage)
			{
				text = server.QuitMessage;
			}
			else if (ServerOptions.UseRandomQuitMessage && File.Exists(ZensaLix.IRC.Scripting.Scripting.QuitFile))
			{
				// If the file has no usable lines, the count check below keeps the default
				// message.
				List<string> list = Files.ReadFileNoComments(ZensaLix.IRC.Scripting.Scripting.QuitFile);
				if (list.Count > 0)
				{
					// The upper bound of Random.Next is exclusive. A three-line file gives index
					// 0, 1 or 2, so every line can be picked.
					int index = TextNumbers.Randgen.Next(0, list.Count);
					text = list[index];
				}
			}
			// Empty or whitespace-only text returns "" at once and skips script evaluation.
			if (string.IsNullOrEmpty(text.Trim()))
			{
				return text.Trim();
			}
			// The fresh Script gives identifiers a context. Window is set to the server name so
			// that window-dependent identifiers resolve there. With a null server, Window is left
			// unset and Server stays null.
			Script script = new Script(new CoreScript(string.Empty));
			if (server != null)
			{
				script.Window = server.Name;
			}
			script.Server = server;
			List<StringToken> tokens = MetaIdentifiers.ParseIdentifiers(text, false, false, script, 1, true);
			text = ZensaLix.IRC.Scripting.Scripting.ExecuteIdentifiersWrapper(script, 1, tokens);
			return text.Trim();
		}

		/// <summary>
		/// Unlike the quit message, this always starts from the global default part text, with no
		/// per-server override and no random file. The channel is passed to the script as context,
		/// and Window is not set.
		/// </summary>
		internal static string GetPartMessage(Server server, Channel channel)
		{
			string text = ServerOptions.DefaultPartMsg;
			if (string.IsNullOrEmpty(text.Trim()))
			{
				return text.Trim();
			}
			Script script = new Script(new CoreScript(string.Empty));
			script.Server = server;
			script.Channel = channel;
			List<StringToken> tokens = MetaIdentifiers.ParseIdentifiers(text, false, false, script, 1, true);
			text = ZensaLix.IRC.Scripting.Scripting.ExecuteIdentifiersWrapper(script, 1, tokens);
			return text.Trim();
		}

		/// <summary>
		/// Drops expired automatic ignores. Iterating over a copied array lets IgnoreList.Remove
		/// run without changing the collection being enumerated.
		/// </summary>
		internal static void AdjustIgnore()
		{
			IgnoreItem[] snapshot = new IgnoreItem[IgnoreList.Count];
			IgnoreList.CopyTo(snapshot, 0);
			foreach (IgnoreItem ignoreItem in snapshot)
			{
				// An item is removed only when AutoRemove is set and the local time is strictly
				// past UnsetAt. With UnsetAt at 10:00, a check at 10:01 removes it, while a check
				// at exactly 10:00 keeps it.
				if (IgnoreList.Contains(ignoreItem) && ignoreItem.AutoRemove && DateTime.Now > ignoreItem.UnsetAt)
				{
					IgnoreList.Remove(ignoreItem);
				}
			}
		}

		/// <summary>
		/// Applies the stored show flags to the toolbar, switchbar, menubar and statusbar. The
		/// grips of the first three are hidden while LockToolbars is on. The statusbar gets no grip
		/// setting. The dock header is refreshed last.
		/// </summary>
		internal static void ToggleToolbars()
		{
			MainForm.Toolbar.Visible = Toolbar.MetaShowToolbar;
			MainForm.Toolbar.GripStyle = ((!General.LockToolbars) ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden);
			MainForm.Switchbar.Visible = Switchbar.MetaShowSwitchbar;
			MainForm.Switchbar.GripStyle = ((!General.LockToolbars) ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden);
			MainForm.Menubar.Visible = Menubar.MetaShowMenubar;
			MainForm.Menubar.GripStyle = ((!General.LockToolbars) ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden);
			MainForm.Statusbar.Visible = Statusbar.MetaShowStatusbar;
			MainForm.DockManager.ToggleHeader();
		}

		/// <summary>
		/// Returns the selected window only when the event is mapped to 0 and the selected window's
		/// name splits on '¦' into exactly two parts whose second part matches server. For example,
		/// selected "#a¦srv" with server "srv" returns "#a¦srv". "#a¦other", or a name with no '¦',
		/// returns "srv".
		/// </summary>
		internal static string GetOutputWin(EventName eventName, string server)
		{
			if (EventList[eventName] == 0)
			{
				string[] parts = WindowControl.SelectedWindow.Split(new char[1] { '¦' });
				if (parts.Length == 2 && Strings.Compare(parts[1], server, true))
				{
					return WindowControl.SelectedWindow;
				}
			}
			return server;
		}

		/// <summary>
		/// Builds a new default highlight item on each call, so callers can change it freely. It
		/// matches the text "$me" as a message highlight with colour 19, beep 1, flash on and a tip
		/// shown three times.
		/// </summary>
		internal static HighlightItem DefaultHighlight()
		{
			return new HighlightItem
			{
				Beep = 1,
				CaseSensetive = false,
				Color = 19,
				Flash = true,
				FlashTimes = 0,
				HighlightMethod = HighlightMethod.Message,
				Regex = false,
				SoundFile = string.Empty,
				Text = "$me",
				Tip = true,
				TipTimes = 3,
				TipMessage = Language.HighlightedYouOn,
				Command = string.Empty,
				RgbColor = string.Empty,
				Network = string.Empty,
				Channel = string.Empty,
				BackColor = 0,
				RgbBackColor = string.Empty,
				FontStyle = FontStyle.Regular
			};
		}

		/// <summary>
		/// Rewrites only the Ignore section. It reads config.ini, removes the whole section, then
		/// writes one key per item, n0, n1 and so on, in list order. Stale keys from a longer
		/// earlier list disappear because the section is removed first.
		/// </summary>
		internal static void SaveIgnore()
		{
			string path = Files.Combine(Program.ConfDir, "config.ini");
			bool isTemp;
			List<string> list = Files.ReadFileInternal(path, out isTemp);
			Ini.RemIni(list, "Ignore");
			for (int i = 0; i < IgnoreList.Count; i++)
			{
				IgnoreItem ignoreItem = IgnoreList[i];
				// Fields are joined with '¦' in a fixed order, so loading must split them in the
				// same order. Booleans are written as "True" or "False", UnsetAt as a rounded Unix
				// time, and channels comma-joined. For example, flags 3 gives a value starting
				// "3¦" followed by the mask.
				string value = ((int)ignoreItem.IgnoreFlags).ToString() + '¦' + ignoreItem.Mask + "¦" + ignoreItem.Network + "¦" + ignoreItem.AutoRemove + "¦" + ignoreItem.UnsetAfter + "¦" + Math.Round(Date.DateToUnixTime(ignoreItem.UnsetAt)) + "¦" + string.Join(",", ignoreItem.Channels.ToArray()) + "¦" + ignoreItem.CaseSensetive + "¦" + ignoreItem.Regex + "¦" + ignoreItem.MatchText + "¦" + ignoreItem.Note;
				Ini.WriteIni(list, "Ignore", "n" + i, value);
			}
			// The isTemp flag returned by ReadFileInternal is passed back to SaveConfig unchanged,
			// along with the rejoined lines.
			Files.SaveConfig(string.Join(Environment.NewLine, list.ToArray()), isTemp);
		}

		/// <summary>
		/// The first call reads the nicklist file and caches its joined lines, compressed, in
		/// LoadedOtherBytes under the file path. Later calls decompress that cache instead of
		/// reading the file. If the result has no lines, the built-in defaults are used, but the
		/// cache is not updated with them.
		/// </summary>
		internal static void LoadNicklistButtons()
		{
			List<string> list = new List<string>();
			if (ZensaLix.IRC.Scripting.Scripting.LoadedOtherBytes.ContainsKey(ZensaLix.IRC.Scripting.Scripting.NicklistFile))
			{
				string text = Strings.DeCompressString(ZensaLix.IRC.Scripting.Scripting.LoadedOtherBytes[ZensaLix.IRC.Scripting.Scripting.NicklistFile]);
				if (!string.IsNullOrEmpty(text))
				{
					// The cached text is split keeping empty entries, whereas the defaults below
					// drop them, so blank lines in the file survive into the formatted button
					// list.
					list.AddRange(text.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None));
				}
			}
			else
			{
				list = Files.ReadFile(ZensaLix.IRC.Scripting.Scripting.NicklistFile);
				ZensaLix.IRC.Scripting.Scripting.LoadedOtherBytes.Add(ZensaLix.IRC.Scripting.Scripting.NicklistFile, Strings.CompressString(string.Join(Environment.NewLine, list.ToArray())));
			}
			if (list.Count == 0)
			{
				string[] collection = Resources.DefaultNicklistButtons.Split(new string[1] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				list.AddRange(collection);
			}
			NicklistBox.NicklistButtonsList = FormatNicklistButtons(list);
		}

		/// <summary>
		/// Uses the same read, replace-section, save sequence as SaveIgnore. The proxy protocol is
		/// stored as its integer enum value, and the other values are written with their ToString
		/// forms.
		/// </summary>
		internal static void SaveProxy()
		{
			string path = Files.Combine(Program.ConfDir, "config.ini");
			bool isTemp;
			List<string> list = Files.ReadFileInternal(path, out isTemp);
			Ini.RemIni(list, "Proxy");
			Ini.WriteIni(list, "Proxy", "UseProxy", IrcCore.UseProxy.ToString());
			Ini.WriteIni(list, "Proxy", "ProxyType", ((int)IrcCore.ProxyProtocol).ToString());
			Ini.WriteIni(list, "Proxy", "ProxyHostname", IrcCore.ProxyHostname);
			Ini.WriteIni(list, "Proxy", "ProxyUsername", IrcCore.ProxyUsername);
			Ini.WriteIni(list, "Proxy", "ProxyPassword", IrcCore.ProxyPassword);
			Ini.WriteIni(list, "Proxy", "ProxyPort", IrcCore.ProxyPort.ToString());
			Files.SaveConfig(string.Join(Environment.NewLine, list.ToArray()), isTemp);
		}

		internal static string BuildSaveShowDesktop()
		{
			string empty = string.Empty;
			// Starting from an empty string makes every + a string concatenation, so each '¦' is
			// appended as text. The 13 flags must be read back in this same order.
			return empty + ScriptsDesktop + '¦' + OptionsDesktop + '¦' + PluginsDesktop + '¦' + ThemesDesktop + '¦' + NetworklistDesktop + '¦' + ChannellistDesktop + '¦' + AbookDesktop + '¦' + HelpDesktop + '¦' + UpdateDesktop + '¦' + ViewlogDesktop + '¦' + LogsDesktop + '¦' + SearchDesktop + '¦' + QuickConnectDesktop;
		}

		/// <summary>
		/// Returns true on the first exclusion entry that matches the channel. Each entry is tried
		/// as written and also with "#" in front when it is not a channel name under the server's
		/// channel prefixes, or under "#" when server is null. For example, entry "foo" tests "foo"
		/// and "#foo", so an invite to "#foo" is excluded. An empty list returns false.
		/// </summary>
		internal static bool CheckInviteIgnore(string channel, Server server)
		{
			for (int i = 0; i < InviteExcludeList.Count; i++)
			{
				string entry = InviteExcludeList[i];
				string entryAsChannel = entry;
				if (!Tools.IsChan((server != null) ? server.ChannelPrefix : "#", entry))
				{
					entryAsChannel = "#" + entry;
				}
				if (Strings.IsMatch(entry, channel) || Strings.IsMatch(entryAsChannel, channel))
				{
					return true;
				}
			}
			return false;
		}
	}
}
