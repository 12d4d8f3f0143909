/*
 * Decides whether an incoming IRC line matches a configured highlight item and, on the first match
 * that survives all checks, rewrites the text with formatting codes and fires the item's effects.
 * Those effects are a beep or sound, taskbar flashing, whole-line colors returned through ref
 * parameters, a tip and a script command. All sounds here share the single "highlight" channel in
 * Sounds, so Beep, PlaySound and PlayEventSound each defer to or stop whatever already plays
 * there. GetFormat reconstructs the formatting active at a match so the closing codes can restore
 * it. The static fields hold user settings read on every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Runtime.InteropServices;
using ZensaLix.GUI;
using System.Text.RegularExpressions;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;

namespace ZensaLix.Utils
{
	internal static class Highlights {
		#region "Fields"
		/// <summary>
		/// Kind of event whose sound PlaySound last started, so a Highlight sound may cut in on
		/// another event's sound but not on another highlight.
		/// </summary>
		private static Enums.SoundEvent lastEvent = Enums.SoundEvent.Preview;
		internal static bool FlashChannel = false;
		internal static bool FlashText = false;
		/// <summary>
		/// With IgnoreMultiHighlightMax above zero, a match is dropped when the message holds more
		/// channel nicknames than the maximum. For example, with a maximum of 5, a line naming six
		/// users is not treated as a highlight.
		/// </summary>
		internal static bool IgnoreMultiHighlight = false;
		internal static bool FocusedSound = false;
		internal static bool UseHighlightSounds = true;
		internal static bool UseHighlightTips = true;
		internal static bool Flash = true;
		internal static bool UseHighlight = true;
		internal static bool FlashEntireLine = true;
		internal static bool FlashPrivate = true;
		internal static int IgnoreMultiHighlightMax = 5;
		internal static bool PlayActiveSound = true;
		internal static bool HighShowActive = false;
		#endregion

		#region "Methods"
		/// <summary>
		/// With a custom beep, a sound already playing on the highlight channel is left alone and
		/// this call is silent. A missing custom file also gives silence rather than falling back
		/// to the system beep.
		/// </summary>
		internal static void Beep() {
			if (Options.SoundOptions.UseCustomBeep) {
				if (Sounds.Players.Count > 0) {
					if (Sounds.IsPlaying("highlight")) {
						return;
					}
				}
				StopHighlightSound();

				if (!System.IO.File.Exists(Options.SoundOptions.CustomBeepFile)) {
					return;
				}
				Sounds.Play(Options.SoundOptions.CustomBeepFile, Sounds.GetMediaType(Options.SoundOptions.CustomBeepFile), -1, "highlight", true);
				return;
			}
			SystemSounds.Beep.Play();
		}

		internal static bool CheckHighlightIgnore(string mask) {
			return Options.Options.HighlightExcludeList.Contains(mask);
		}

		internal static void StopHighlightSound() {
			Sounds.Stop("highlight");
		}

		internal static bool IsPlaying() {
			return Sounds.IsPlaying("highlight");
		}

		/// <summary>
		/// Preview events skip the mute check so settings previews still play while muted; notify
		/// events also need sounds enabled.
		/// </summary>
		internal static void PlaySound(string file, Enums.SoundEvent soundEvent) {
			if (soundEvent != Enums.SoundEvent.Preview) {
				if (Options.SoundOptions.MuteSound) {
					return;
				}
			}
			if (soundEvent == Enums.SoundEvent.NotifyOnline || soundEvent == Enums.SoundEvent.NotifyOffline) {
				if (!Options.SoundOptions.UseSounds || Options.SoundOptions.MuteSound) {
					return;
				}
			}
			// A busy channel drops the new sound unless this is a Highlight and the current one is
			// not. A channel-message sound is cut by a highlight, but a second highlight is
			// dropped.
			if (Sounds.Players.Count > 0) {
				if (IsPlaying()) {
					if (soundEvent != Enums.SoundEvent.Highlight || lastEvent == Enums.SoundEvent.Highlight) {
						return;
					}
				}
			}
			// lastEvent is recorded and the current sound stopped before the file check, so a
			// missing file still silences whatever was playing.
			lastEvent = soundEvent;
			StopHighlightSound();

			if (!System.IO.File.Exists(file)) {
				return;
			}
			Sounds.Play(file, Sounds.GetMediaType(file), -1, "highlight", true);
		}

		/// <summary>
		/// targetWindow is compared with the selected window, ignoring case, and only while the
		/// main form has focus. target is the key looked up in the beeping include and exclude
		/// lists.
		/// </summary>
		internal static void PlayEventSound(Enums.SoundEvent soundEvent, string target = "", string targetWindow = "") {
			if (Options.Options.MainForm.IsActive) {
				//If the main window is active and the target is the currently selected window and we shouldn't play sound in active windows return
				if (!Options.SoundOptions.PlayActiveWindows && String.Compare(WindowControl.SelectedWindow, targetWindow, StringComparison.OrdinalIgnoreCase) == 0) {
					return;
				}
			}
			if (!Options.SoundOptions.UseSounds || Options.SoundOptions.MuteSound || (Options.SoundOptions.FocusedSound && Options.Options.MainForm.IsActive)) {
				return;
			}
			// For message events the lists refine the configured play type. Exclude suppresses an
			// event that would play, and include turns a NoPlay event into a beep.
			if (soundEvent == Enums.SoundEvent.ChanMsg || soundEvent == Enums.SoundEvent.DccChatMsg || soundEvent == Enums.SoundEvent.PrivMsg) {
				if ((Enums.PlayType)Options.SoundOptions.SoundEvents[soundEvent].Play != Enums.PlayType.NoPlay && Options.SoundOptions.BeepingExcludeList.Contains(target)) {
					// Excluded for this event but not for beeping
					return;
				}
				if ((Enums.PlayType)Options.SoundOptions.SoundEvents[soundEvent].Play == Enums.PlayType.NoPlay && Options.SoundOptions.BeepingIncludeList.Contains(target)) {
					// Not included for this event but is used for beeping
					Beep();
					return;
				}
			}
			// Message events use the custom-beep path; other events go through the Beep command
			// with a one-element argument array.
			switch ((Enums.PlayType)Options.SoundOptions.SoundEvents[soundEvent].Play) {
				case Enums.PlayType.Beep:
					if (soundEvent == Enums.SoundEvent.ChanMsg || soundEvent == Enums.SoundEvent.DccChatMsg || soundEvent == Enums.SoundEvent.PrivMsg) {
						Beep();
					} else {
						ZensaLix.IRC.Commands.Commands.Beep(new string[1]);
					}
					break;
				case Enums.PlayType.SoundFile:
					PlaySound(Options.SoundOptions.SoundEvents[soundEvent].File, soundEvent);
					break;
				default:
					// No need to do anything, we don't want to play at all.
					break;
			}
		}

		/// <summary>
		/// Private and chat windows follow FlashPrivate, and channels follow FlashChannel. When the
		/// option is on, every window flashes except those in the exclude list; when off, only
		/// windows in the include list flash. An MDI child flashes the main form, and only while
		/// that form is inactive. A standalone window flashes itself unless it is the selected
		/// window. Count 0 keeps flashing until the window is brought forward. Windows of other
		/// types never flash here.
		/// </summary>
		internal static void FlashWindow(FormWindow formWindow) {
			if (formWindow == null) {
				return;
			}
			bool selected = string.Compare(formWindow.Name, WindowControl.SelectedWindow, StringComparison.OrdinalIgnoreCase) == 0;
			if (FlashPrivate) {
				if (formWindow.WindowType == Enums.WindowType.Private || formWindow.WindowType == Enums.WindowType.Chat) {
					if ((formWindow.IsMdiChild && !Options.Options.MainForm.IsActive) || (!formWindow.IsMdiChild && !selected)) {
						if (!Options.Options.FlashingExcludeList.Contains(formWindow.WindowName)) {
							FlashWindow(formWindow.IsMdiChild ? null : formWindow, 0);
						}
					}
				}
			}
			if (!FlashPrivate) {
				if (formWindow.WindowType == Enums.WindowType.Private || formWindow.WindowType == Enums.WindowType.Chat) {
					if ((formWindow.IsMdiChild && !Options.Options.MainForm.IsActive) || (!formWindow.IsMdiChild && !selected)) {
						if (Options.Options.FlashingIncludeList.Contains(formWindow.WindowName)) {
							FlashWindow(formWindow.IsMdiChild ? null : formWindow, 0);
						}
					}
				}
			}
			if (FlashChannel && formWindow.WindowType == Enums.WindowType.Channel) {
				if ((formWindow.IsMdiChild && !Options.Options.MainForm.IsActive) || (!formWindow.IsMdiChild && !selected)) {
					if (!Options.Options.FlashingExcludeList.Contains(formWindow.WindowName)) {
						FlashWindow(formWindow.IsMdiChild ? null : formWindow, 0);
					}
				}
			}
			if (!FlashChannel && formWindow.WindowType == Enums.WindowType.Channel) {
				if ((formWindow.IsMdiChild && !Options.Options.MainForm.IsActive) || (!formWindow.IsMdiChild && !selected)) {
					if (Options.Options.FlashingIncludeList.Contains(formWindow.WindowName)) {
						FlashWindow(formWindow.IsMdiChild ? null : formWindow, 0);
					}
				}
			}
		}

		/// <summary>
		/// FlashWindowEx with dwFlags 0 (FLASHW_STOP) stops flashing and restores the window's
		/// normal state.
		/// </summary>
		internal static void StopFlashWindow(IntPtr handle) {
			NativeMethods.Flashwinfo flashWindowInfo = new NativeMethods.Flashwinfo {
				cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(NativeMethods.Flashwinfo))),
				hwnd = handle,
				dwFlags = 0,
			};
			NativeMethods.FlashWindowEx(ref flashWindowInfo);
		}

		/// <summary>
		/// A null formWindow means the main form. IsTaskBarFlashing is set for any count except 1.
		/// </summary>
		internal static void FlashWindow(FormWindow formWindow, int count) {
			if (count != 1) {
				if (formWindow != null) {
					formWindow.IsTaskBarFlashing = true;
				} else {
					Options.Options.MainForm.IsTaskBarFlashing = true;
				}
			}
			NativeMethods.Flashwinfo flashWindowInfo = new NativeMethods.Flashwinfo {
				cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(NativeMethods.Flashwinfo))),
				hwnd = formWindow != null ? formWindow.Handle : Options.Options.MainForm.Handle,
				dwFlags = (count == 0) ? 15u : 3u,
				uCount = Convert.ToUInt32(count),
				dwTimeout = 0
			};
			NativeMethods.FlashWindowEx(ref flashWindowInfo);
		}

		/// <summary>
		/// Items are tried in list order, and the first one that matches and passes the ignore and
		/// multi-highlight checks wins. That item's rewritten text goes back through text, its
		/// effects run, and the method returns true. Later items are never evaluated. Returns false
		/// with text untouched when nothing matches.
		/// </summary>
		internal static bool IsHighlight(string sourceNick, ref string text,
			string stripped, FormWindow target,
			bool beep, bool flash, Server server,
			Channel channel, User user, ref int color,
			ref string rgbColor, ref int backColor, ref FontStyle fontStyle) {

			if (String.IsNullOrEmpty(text)) {
				//Nothing to check
				return false;
			}
			string userMask = user != null ? user.Mask : String.Empty;
			// Words split on single spaces serve as the script's message tokens and as the
			// candidates counted against channel nicknames.
			var split = text.Split(' ');
			bool high = false;
			for (int i = 0; i < Options.Options.HighlightItems.Count; i++) {
				HighlightItem highlightItem = Options.Options.HighlightItems[i];
				// A fresh script per item lets identifiers in the item's text, tip and command
				// evaluate against this message's user, channel and server.
				Script script = new Script(new CoreScript(String.Empty)) {
					User = user,
					Channel = channel,
					Server = server,
					Message = split,
					Messagex = split,
					ParmMessagex = split,
					Window = target.Name
				};
				// An empty network, channel or nick list in an item means it applies everywhere. A
				// non-empty one needs the matching server, channel or user mask to be present.
				if (String.IsNullOrEmpty(highlightItem.Network) || (server != null && highlightItem.ContainsNetwork(server.Network))) {
					if (String.IsNullOrEmpty(highlightItem.Channel) || (channel != null && highlightItem.ContainsChannel(channel.Name))) {
						if (highlightItem.Nicks.Count <= 0 || (!String.IsNullOrEmpty(userMask) && highlightItem.ContainsMask(userMask))) {
							if (user != null && IrcClient.CheckIgnore(user.Mask,
								Enums.IgnoreFlags.Highlight, server,
								target != null && target.WindowType == Enums.WindowType.Channel ? target.WindowName : String.Empty, text)) {
								continue;
							}
							String regexString = string.Empty;
							RegexExt.MetaRegexExt regexHighlight;
							// "$me", in any case, stands for the current nickname. Any other text
							// is expanded as identifiers, and an empty result skips the item.
							if (string.Compare(highlightItem.Text, "$me", StringComparison.OrdinalIgnoreCase) == 0) {
								if (server != null) {
									regexString = server.Nick;
								}
							} else {
								List<StringToken> tokens = MetaIdentifiers.ParseIdentifiers(highlightItem.Text, false, false, script, 1, true);
								regexString = Scripting.ExecuteIdentifiersWrapper(script, 1, tokens);
							}

							if (!string.IsNullOrEmpty(regexString)) {
								regexHighlight = null;
								// The nickname method matches the sender, not the message. Without
								// regex, the escaped text may match anywhere in the nick, so "bob"
								// matches "bobby".
								if ((highlightItem.HighlightMethod & HighlightMethod.Nickname) == HighlightMethod.Nickname) {
									if (highlightItem.Regex) {
										regexHighlight = new RegexExt.MetaRegexExt(
											highlightItem.CaseSensetive
												? RegexExt.MetaRegexExt.StripSep(regexString)
												: '/' + RegexExt.MetaRegexExt.StripSep(regexString) + "/i");
										if (regexHighlight.ValidRegex) {
											if (regexHighlight.IsMatch(sourceNick)) {
												high = true;
											}
										}
									} else {
										regexHighlight = new RegexExt.MetaRegexExt("/(*UTF8)(" + Regex.Escape(regexString) + ")/" + (highlightItem.CaseSensetive ? string.Empty : "i"));
										if (regexHighlight.IsMatch(sourceNick)) {
											high = true;
										}
									}
								}
								string rval = text;
								// The message method is tried only when the nickname did not
								// already match.
								if (!high && (highlightItem.HighlightMethod & HighlightMethod.Message) == HighlightMethod.Message) {
									if (highlightItem.Regex) {
										regexHighlight = new RegexExt.MetaRegexExt(
											highlightItem.CaseSensetive
												? RegexExt.MetaRegexExt.StripSep(regexString)
												: '/' + RegexExt.MetaRegexExt.StripSep(regexString) + "/gi");
									} else {
										// The lookarounds require a non-word character or a line
										// edge on both sides, so "bob" matches in "hi bob!" but
										// not in "bobby". Groups 1 and 3 hold only zero-width
										// lookarounds, so pre and aft capture nothing and
										// neighbouring characters stay where they are. The g flag
										// rewrites every occurrence.
										regexHighlight = new RegexExt.MetaRegexExt("/(*UTF8)((?<=\\W|^))(" + Regex.Escape(regexString) + ")((?=\\W|$))/g" + (highlightItem.CaseSensetive ? string.Empty : "i"));
									}

									// An invalid pattern moves on to the next item.
									if (!regexHighlight.ValidRegex) continue;
									if (highlightItem.Regex) {
										string replaceText = regexHighlight.Replace(rval,
											match => {
												var originalString = match.Groups[0].GetDecodedValue;
												// An empty match is returned unchanged and does not
												// count, which covers patterns that can match zero
												// characters.
												if (string.IsNullOrEmpty(originalString)) return originalString;
												high = true;
												int fcolor = -1;
												int bcolor = -1;
												bool bold = false;
												bool italic = false;
												bool strikeOut = false;
												bool underline = false;
												// GetFormat scans the text before the match to learn
												// the color and styles active there. endFormat
												// re-emits that color after the highlighted part so
												// the rest of the line keeps it. Indexes above 99
												// are cached RGB colors and are re-emitted as a hex
												// color code.
												GetFormat(rval, match.Index, ref fcolor, ref bcolor, ref bold, ref italic, ref underline, ref strikeOut);
												var endFormat = fcolor > -1 ? Strings.ColorPad(fcolor) : string.Empty;
												if (fcolor > 99) {
													endFormat = "\u0004" + Strings.ToHtmlColor(Messages.MessageColors[fcolor]).Substring(1);
													if (bcolor > 99) {
														endFormat += "," + Strings.ToHtmlColor(Messages.MessageColors[bcolor]).Substring(1);
													}
												} else {
													endFormat += bcolor > -1 ? "," + Strings.ColorPad(bcolor) : string.Empty;
												}

												// Inline codes are used only when the whole line is
												// not being colored and control codes are shown.
												if (!FlashEntireLine && !Messages.StripControlCodes) {
													string format = String.Empty;
													// These codes toggle, so a style is wrapped only
													// when it is not already on. Wrapping already-bold
													// text with the bold code would switch bold off
													// inside the match.
													if (!bold) {
														if (Messages.BoldiFy || (highlightItem.FontStyle & FontStyle.Bold) == FontStyle.Bold) {
															format += "\u0002";
														}
													}
													if (!italic && (highlightItem.FontStyle & FontStyle.Italic) == FontStyle.Italic) {
														format += "\u001D";
													}
													if (!underline && (highlightItem.FontStyle & FontStyle.Underline) == FontStyle.Underline) {
														format += "\u001F";
													}
													if (!strikeOut && (highlightItem.FontStyle & FontStyle.Strikeout) == FontStyle.Strikeout) {
														format += "\u001E";
													}
													var t = format + originalString + format;
													// Item colors are stored one-based, with 0 meaning
													// none, hence the minus one. Without RGB colors the
													// highlight event color is used instead.
													if (!string.IsNullOrEmpty(highlightItem.RgbColor) || highlightItem.Color > 0) {
														int color2 = Options.ColorOptions.UseRgbColors
															? highlightItem.Color - 1
															: Options.ColorOptions.EventColors[Enums.EventNameColors.Highlight];
														return Messages.FormatColors(t, color2, highlightItem.RgbColor, highlightItem.BackColor, highlightItem.RgbBackColor) + endFormat;
													}
												}
												// Without item formatting the match is only bolded
												// through BoldiFyText, and not at all when bold is
												// already active.
												return !bold ? Options.Options.BoldiFyText(originalString) : originalString;
											}, false
										);
										rval = replaceText;
									} else {
										var replaceText = regexHighlight.Replace(rval,
											match => {
												high = true;
												var pre = match.Groups[1].GetDecodedValue;
												var value = match.Groups[2].GetDecodedValue;
												var aft = match.Groups[3].GetDecodedValue;

												int fcolor = -1;
												int bcolor = -1;
												bool bold = false;
												bool italic = false;
												bool strikeOut = false;
												bool underline = false;
												GetFormat(rval, match.Index, ref fcolor, ref bcolor, ref bold, ref italic, ref underline, ref strikeOut);

												var endFormat = fcolor > -1 ? Strings.ColorPad(fcolor) : string.Empty;
												if (fcolor > 99) {
													endFormat = "\u0004" + Strings.ToHtmlColor(Messages.MessageColors[fcolor]).Substring(1);
													if (bcolor > 99) {
														endFormat += "," + Strings.ToHtmlColor(Messages.MessageColors[bcolor]).Substring(1);
													}
												} else {
													endFormat += bcolor > -1 ? "," + Strings.ColorPad(bcolor) : string.Empty;
												}
												if (!FlashEntireLine && !Messages.StripControlCodes) {
													string format = string.Empty;
													if (!bold) {
														if (Messages.BoldiFy || (highlightItem.FontStyle & FontStyle.Bold) == FontStyle.Bold) {
															format += "\u0002";
														}
													}
													if (!italic && (highlightItem.FontStyle & FontStyle.Italic) == FontStyle.Italic) {
														format += "\u001D";
													}
													if (!underline && (highlightItem.FontStyle & FontStyle.Underline) == FontStyle.Underline) {
														format += "\u001F";
													}
													if (!strikeOut && (highlightItem.FontStyle & FontStyle.Strikeout) == FontStyle.Strikeout) {
														format += "\u001E";
													}
													var t = format + value + format;
													if (!string.IsNullOrEmpty(highlightItem.RgbColor) || highlightItem.Color > 0) {
														int color2 = Options.ColorOptions.UseRgbColors
																? highlightItem.Color - 1
																: Options.ColorOptions.EventColors[Enums.EventNameColors.Highlight];
														return (pre + Messages.FormatColors(t, color2, highlightItem.RgbColor, highlightItem.BackColor, highlightItem.RgbBackColor) + endFormat + aft);
													}
												}
												return (pre + (!bold ? Options.Options.BoldiFyText(value) : value) + aft);
											}, false
										);
										rval = replaceText;
									}
									// No match in the formatted text may still match the stripped
									// parameter, which catches words split by control codes. The
									// line is then flagged without its text changing.
									if (!high) {
										if (regexHighlight.Match(stripped).Success) {
											high = true;
										}
									}
								}
								if (high) {
									if (IgnoreMultiHighlight) {
										if (IgnoreMultiHighlightMax > 0) {
											if (channel != null) {
												// The user list is locked while words are looked up
												// as nick keys. Counting stops as soon as it passes
												// the maximum.
												lock (channel.Users.SyncRoot) {
													int count = 0;
													for (int j = 0; j < split.Length; j++) {
														if (channel.Users.ContainsKey(split[j])) {
															count++;
														}
														if (count > IgnoreMultiHighlightMax) {
															high = false;
															break;
														}
													}
												}
											}
										}
									}
								}
								if (high) {
									text = rval;
									// Beep 1 plays the beep. Beep 2 plays the item's file as a
									// Highlight event, which may interrupt another event's sound.
									if (beep && highlightItem.Beep == 1) {
										Beep();
									} else if (beep && highlightItem.Beep == 2) {
										PlaySound(highlightItem.SoundFile, Enums.SoundEvent.Highlight);
									}
									if (flash) {
										if (highlightItem.Flash) {
											// A window without a parent is top-level and flashes
											// itself when inactive. A child flashes the main form
											// instead. FlashTimes 0 flashes until the window is
											// focused.
											if (target.Parent == null) {
												if (!target.IsActive) {
													FlashWindow(target, highlightItem.FlashTimes);
												}
											} else {
												if (!Options.Options.MainForm.IsActive) {
													FlashWindow(null, highlightItem.FlashTimes);
												}
											}
										}
									}
									// Whole-line styling goes back through the ref parameters
									// rather than inline codes. rgbColor is cleared first, while
									// color and backColor change only when the item sets them.
									if (FlashEntireLine) {
										rgbColor = string.Empty;
										if (!String.IsNullOrEmpty(highlightItem.RgbColor)) {
											rgbColor = highlightItem.RgbColor;
										} else if (highlightItem.Color > 0) {
											color = Options.ColorOptions.UseRgbColors ? highlightItem.Color - 1 : Options.ColorOptions.EventColors[Enums.EventNameColors.Highlight];
										}
										if (!string.IsNullOrEmpty(highlightItem.RgbBackColor)) {
											backColor = Messages.CacheColor(highlightItem.RgbBackColor);
										} else if (highlightItem.BackColor > 0) {
											backColor = highlightItem.BackColor - 1;
										}
										fontStyle = highlightItem.FontStyle;
									}
									if (highlightItem.Tip) {
										if (UseHighlightTips) {
											// The tip appears only while the application is
											// unfocused, unless focused-only tips are turned off.
											if (!Options.Options.MainForm.AppActive || !Options.TipsOptions.FocusedTips) {
												var tipTokens = MetaIdentifiers.ParseIdentifiers(highlightItem.TipMessage, false, false, null, 1, false);
												Options.Options.MainForm.ShowTip(highlightItem.TipTimes, Language.Highlight + (server != null ? Environment.NewLine + server.Network : String.Empty)
													, Scripting.ExecuteIdentifiersWrapper(script, 1, tipTokens), target.Name, Enums.TipsItem.Highlight, user != null ? user.Mask : String.Empty, server
													);
											}
										}
									}
									// The command runs as an event script. For regex items the
									// shared RegularExp.MetaRegexExt is temporarily set to this
									// item's regex so the command can read its captures, then
									// restored.
									if (!String.IsNullOrEmpty(highlightItem.Command.Trim(' '))) {
										CoreScript execScript = new CoreScript(String.Empty);
										Parser.Parse(execScript, highlightItem.Command, 0, false);
										var oldMatch = RegularExp.MetaRegexExt;
										if (Options.Options.HighlightItems[i].Regex) {
											RegularExp.MetaRegexExt = regexHighlight;
										}
										Scripting.OnEvent(new Script(execScript), String.Empty, 0, String.Empty, user, channel, server, target.Name
													, split, new string[0], split, new string[0], new string[0], split, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
													, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>()
													, new List<Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, String.Empty, false, String.Empty
											);
										RegularExp.MetaRegexExt = oldMatch;
									}
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		internal static void GetFormat(string text, int length,
			ref int fcolor, ref int bcolor, ref bool bold, ref bool italic, ref bool underline, ref bool strikeOut) {

			for (int i = 0; i < length; i++) {
				switch (text[i]) {
					case Constants.ColorChar3:
					case Constants.ColorChar2:
						// Either hex color char resets both colors. A following six-digit hex
						// triplet sets the foreground through CacheColor, and an optional
						// ",rrggbb" sets the background. A char without a triplet leaves both
						// colors at -1.
						fcolor = -1;
						bcolor = -1;
						short hfcolor = -1; //Hex foreground color
						short hbcolor = -1; //Hex background color
						// i + 6 < text.Length guarantees the six characters after the code exist;
						// the ",rrggbb" test needs seven more past the last digit.
						if (i + 6 < text.Length) {
							var str = text.Substring(i + 1, 6);
							//First we should check if this is a Hex triplet
							if (Strings.IsHex(str)) {
								i++;
								hfcolor = Messages.CacheColor(str);
								i += 5; //Add 5 more to skip the remaining Hex chars

								if (i + 7 < text.Length && text[i + 1] == ',') {
									str = text.Substring(i + 2, 6);
									//First we should check if this is a Hex triplet
									if (Strings.IsHex(str)) {
										hbcolor = Messages.CacheColor(str);
										i += 7; //We can skip the ,rrggbb
									}
								}
							}
						}
						if (hfcolor > -1) {
							fcolor = hfcolor;
							if (hbcolor > -1) {
								bcolor = hbcolor;
							}
						}
						break;
					case Constants.ColorChar:
						if (i + 1 < text.Length && char.IsNumber(text[i + 1])) {
							i++;
							if (i + 1 < text.Length && char.IsNumber(text[i + 1])) {
								// char.IsNumber also accepts non-ASCII digits that int.TryParse
								// can reject, so a failed parse falls back to -1.
								if (!int.TryParse(text[i].ToString() + text[i + 1], out fcolor)) {
									fcolor = -1;
								}
								i++;
							} else {
								if (!int.TryParse(text[i].ToString(), out fcolor)) {
									fcolor = -1;
								}
							}
							if (i + 1 < text.Length && text[i + 1] == ',') {
								if (i + 2 < text.Length && char.IsNumber(text[i + 2])) {
									i++;
									i++;
									if (i + 1 < text.Length && char.IsNumber(text[i + 1])) {
										if (!int.TryParse(text[i].ToString() + text[i + 1], out bcolor)) {
											bcolor = -1;
										}
										i++;
									} else {
										if (!int.TryParse(text[i].ToString(), out bcolor)) {
											bcolor = -1;
										}
									}
								}
							}
						} else {
							fcolor = -1;
							bcolor = -1;
						}
						break;
					// The stop code clears colors and every style toggle.
					case Constants.StopTags:
						fcolor = -1;
						bcolor = -1;
						bold = false;
						italic = false;
						underline = false;
						strikeOut = false;
						break;
					case Constants.BoldChar: //Bold
						bold = !bold;
						break;
					case Constants.ItalicChar: //Italic
						italic = !italic;
						break;
					case Constants.UnderLineChar: //Underline
						underline = !underline;
						break;
					case Constants.StrikeChar: //Strike-out
						strikeOut = !strikeOut;
						break;
				}
			}
		}
		#endregion
	}
}
