/*
 * Holds the client's colour settings in two tables and turns event kinds into either palette
 * indexes or concrete System.Drawing colours. Colors maps slot numbers to colours and is filled by
 * InitColors from the GetDefaultColor table. EventColors maps each event kind to a small index
 * into IrcMessages.OrgMessageColors and is filled by InitEventColors from GetDefaultEventColor.
 * UseRgbColors picks the scheme: when set, an event resolves through GetConfigColorFromEventName
 * to a Colors slot; otherwise it resolves through EventColors to the message palette, and an index
 * outside that palette gives Color.White. The Init methods must run before GetColor or
 * GetOrgEventColor, which index the tables without checks, and GetColorFromName lets a typed name,
 * matched by prefix, stand for an event kind.
 */
using System.Collections;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Windows.Forms;
using IrcMessages = ZensaLix.IRC.Client.Messages;

namespace ZensaLix.Options {
    /// <summary>
    /// All state is static and shared by every caller, so changing UseRgbColors or either table
    /// changes what every later lookup returns.
    /// </summary>
    internal static class ColorOptions {
        /// <summary>
        /// This is an exclusive upper bound. InitColors stores slots 1 to 142 and never slot 0, so
        /// Colors.Count is 142 once InitColors has filled it.
        /// </summary>
        internal const int ColorCount = 143;
        /// <summary>
        /// Keys are boxed ints and values boxed Colors. A lookup of a key that is not present
        /// returns null rather than throwing.
        /// </summary>
        internal static readonly Hashtable Colors = new Hashtable();
        /// <summary>
        /// Values here are indexes into OrgMessageColors, not slots of Colors.
        /// </summary>
        internal static readonly Dictionary<EventNameColors, int> EventColors = new Dictionary<EventNameColors, int>();
        /// <summary>
        /// Switches GetEventColor, GetRealEventColor and GetColorFromName between the Colors slot
        /// scheme (true) and the EventColors palette scheme (false).
        /// </summary>
        internal static bool UseRgbColors = true;

        /// <summary>
        /// Resets the table to the built-in defaults by asking GetDefaultColor for every slot from
        /// 1 up to ColorCount minus one.
        /// </summary>
        internal static void InitColors(Hashtable colors) {
            if (colors == null) {
                colors = new Hashtable();
            }
            // Hashtable.Add throws on a key that is already present, so clearing first is what
            // lets this reset a table that was filled before.
            colors.Clear();
            for (int i = 1; i < ColorCount; i++) {
                colors.Add(i, GetDefaultColor(i));
            }
        }

        /// <summary>
        /// Rebuilds the kind-to-index table from GetDefaultEventColor for the 33 listed kinds. None
        /// is not added, so a later EventColors[None] throws KeyNotFoundException.
        /// </summary>
        internal static void InitEventColors(Dictionary<EventNameColors, int> eventColors, bool useRgbColors) {
            // Dictionary.Add throws on a duplicate key, so the clear lets this run again on a
            // filled dictionary.
            eventColors.Clear();
            eventColors.Add(EventNameColors.Normal, GetDefaultEventColor(EventNameColors.Normal));
            eventColors.Add(EventNameColors.System, GetDefaultEventColor(EventNameColors.System));
            eventColors.Add(EventNameColors.Highlight, GetDefaultEventColor(EventNameColors.Highlight));
            eventColors.Add(EventNameColors.Action, GetDefaultEventColor(EventNameColors.Action));
            eventColors.Add(EventNameColors.Ctcp, GetDefaultEventColor(EventNameColors.Ctcp));
            eventColors.Add(EventNameColors.Your, GetDefaultEventColor(EventNameColors.Your));
            eventColors.Add(EventNameColors.Links, GetDefaultEventColor(EventNameColors.Links));
            eventColors.Add(EventNameColors.Notice, GetDefaultEventColor(EventNameColors.Notice));
            eventColors.Add(EventNameColors.Client, GetDefaultEventColor(EventNameColors.Client));
            eventColors.Add(EventNameColors.Join, GetDefaultEventColor(EventNameColors.Join));
            eventColors.Add(EventNameColors.Part, GetDefaultEventColor(EventNameColors.Part));
            eventColors.Add(EventNameColors.Quit, GetDefaultEventColor(EventNameColors.Quit));
            eventColors.Add(EventNameColors.Topic, GetDefaultEventColor(EventNameColors.Topic));
            eventColors.Add(EventNameColors.Mode, GetDefaultEventColor(EventNameColors.Mode));
            eventColors.Add(EventNameColors.Names, GetDefaultEventColor(EventNameColors.Names));
            eventColors.Add(EventNameColors.Whois, GetDefaultEventColor(EventNameColors.Whois));
            eventColors.Add(EventNameColors.Kick, GetDefaultEventColor(EventNameColors.Kick));
            eventColors.Add(EventNameColors.Nick, GetDefaultEventColor(EventNameColors.Nick));
            eventColors.Add(EventNameColors.Background, GetDefaultEventColor(EventNameColors.Background));
            eventColors.Add(EventNameColors.Notify, GetDefaultEventColor(EventNameColors.Notify));
            eventColors.Add(EventNameColors.Info2, GetDefaultEventColor(EventNameColors.Info2));
            eventColors.Add(EventNameColors.Invite, GetDefaultEventColor(EventNameColors.Invite));
            eventColors.Add(EventNameColors.Other, GetDefaultEventColor(EventNameColors.Other));
            eventColors.Add(EventNameColors.Wallops, GetDefaultEventColor(EventNameColors.Wallops));
            eventColors.Add(EventNameColors.Editbox, GetDefaultEventColor(EventNameColors.Editbox));
            eventColors.Add(EventNameColors.EditboxText, GetDefaultEventColor(EventNameColors.EditboxText));
            eventColors.Add(EventNameColors.Listbox, GetDefaultEventColor(EventNameColors.Listbox));
            eventColors.Add(EventNameColors.ListboxText, GetDefaultEventColor(EventNameColors.ListboxText));
            eventColors.Add(EventNameColors.Treebar, GetDefaultEventColor(EventNameColors.Treebar));
            eventColors.Add(EventNameColors.TreebarText, GetDefaultEventColor(EventNameColors.TreebarText));
            eventColors.Add(EventNameColors.Gray, GetDefaultEventColor(EventNameColors.Gray));
            eventColors.Add(EventNameColors.Title, GetDefaultEventColor(EventNameColors.Title));
            eventColors.Add(EventNameColors.Inactive, GetDefaultEventColor(EventNameColors.Inactive));
        }

        /// <summary>
        /// num must be a key that Colors holds, which is 1 to 142 after InitColors. For any other
        /// key the Hashtable returns null, and unboxing that null to the Color struct throws.
        /// </summary>
        internal static Color GetColor(int num) {
            return (Color)Colors[num];
        }

        /// <summary>
        /// The colour of a named slot; Enums.Color keeps the slot numbers.
        /// </summary>
        internal static Color GetColor(Utils.Enums.Color color) {
            // The cast yields the enum member's underlying number, so that number has to be a slot
            // already stored in Colors.
            return GetColor((int)color);
        }

        /// <summary>
        /// The numbers are indexes into OrgMessageColors, not Colors slots. For example, Normal
        /// gets 1, Background gets 0 and Links gets 12. Kinds without a case, such as None, get -1,
        /// which fails the range checks in GetRealEventColor and so ends as Color.White.
        /// </summary>
        internal static int GetDefaultEventColor(Utils.Enums.EventNameColors eventName) {
            switch (eventName) {
                case Utils.Enums.EventNameColors.Normal:
                    return 1;
                case Utils.Enums.EventNameColors.System:
                    return 2;
                case Utils.Enums.EventNameColors.Highlight:
                    return 5;
                case Utils.Enums.EventNameColors.Action:
                    return 6;
                case Utils.Enums.EventNameColors.Ctcp:
                    return 4;
                case Utils.Enums.EventNameColors.Your:
                    return 2;
                case Utils.Enums.EventNameColors.Links:
                    return 12;
                case Utils.Enums.EventNameColors.Notice:
                    return 5;
                case Utils.Enums.EventNameColors.Client:
                    return 3;
                case Utils.Enums.EventNameColors.Join:
                    return 2;
                case Utils.Enums.EventNameColors.Part:
                    return 2;
                case Utils.Enums.EventNameColors.Quit:
                    return 2;
                case Utils.Enums.EventNameColors.Topic:
                    return 2;
                case Utils.Enums.EventNameColors.Mode:
                    return 2;
                case Utils.Enums.EventNameColors.Names:
                    return 2;
                case Utils.Enums.EventNameColors.Whois:
                    return 2;
                case Utils.Enums.EventNameColors.Kick:
                    return 2;
                case Utils.Enums.EventNameColors.Nick:
                    return 2;
                case Utils.Enums.EventNameColors.Background:
                    return 0;
                case Utils.Enums.EventNameColors.Notify:
                    return 7;
                case Utils.Enums.EventNameColors.Info2:
                    return 3;
                case Utils.Enums.EventNameColors.Invite:
                    return 2;
                case Utils.Enums.EventNameColors.Other:
                    return 5;
                case Utils.Enums.EventNameColors.Wallops:
                    return 5;
                case Utils.Enums.EventNameColors.Editbox:
                    return 0;
                case Utils.Enums.EventNameColors.EditboxText:
                    return 1;
                case Utils.Enums.EventNameColors.Listbox:
                    return 0;
                case Utils.Enums.EventNameColors.ListboxText:
                    return 1;
                case Utils.Enums.EventNameColors.Treebar:
                    return 0;
                case Utils.Enums.EventNameColors.TreebarText:
                    return 1;
                case Utils.Enums.EventNameColors.Gray:
                    return 15;
                case Utils.Enums.EventNameColors.Title:
                    return 5;
                case Utils.Enums.EventNameColors.Inactive:
                    return 1;
            }
            return -1;
        }

        /// <summary>
        /// With UseRgbColors set, the result is computed rather than stored: the enum's underlying
        /// value plus 16, so a kind whose value is 3 yields 19. Otherwise the result is the index
        /// stored in EventColors.
        /// </summary>
        internal static int GetEventColor(EventNameColors eventName) {
            if (UseRgbColors)
                return ((int)eventName) + 16;
            // Throws KeyNotFoundException for a kind that InitEventColors did not add, such as
            // None.
            return EventColors[eventName];
        }

        /// <summary>
        /// Always reads EventColors and ignores UseRgbColors. GetColorFromName uses it for kinds
        /// that IsEventColor rejects.
        /// </summary>
        internal static int GetOrgEventColor(EventNameColors eventName) {
            return EventColors[eventName];
        }

        /// <summary>
        /// Resolves an event kind to an actual colour under either scheme. With UseRgbColors set it
        /// passes the kind's configured slot on to the int overload, which can still fall back to
        /// the palette.
        /// </summary>
        internal static Color GetRealEventColor(EventNameColors eventName) {
            if (UseRgbColors)
                return GetRealEventColor(eventName,GetConfigColorFromEventName(eventName));

            // UseRgbColors is false here, so this is the index stored in EventColors. For example,
            // Links with its default of 12 gives OrgMessageColors[12] when the palette has at
            // least 13 entries, and Color.White when it has fewer.
            int color = GetEventColor(eventName);
            if (color > -1 && color < IrcMessages.OrgMessageColors.Count && IrcMessages.OrgMessageColors.Count > 0)
                return IrcMessages.OrgMessageColors[color];
            return Color.White;
        }

        /// <summary>
        /// The same for a named slot; Enums.Color keeps the slot numbers.
        /// </summary>
        internal static Color GetRealEventColor(EventNameColors eventName, Utils.Enums.Color color) {
            return GetRealEventColor(eventName, (int)color);
        }

        /// <summary>
        /// The slot path is taken only when UseRgbColors is set and color lies between 1 and
        /// Colors.Count minus 1, which is 1 to 141 with the default table. A -1 from
        /// GetConfigColorFromEventName, for example for Gray, skips the slot path. The fallback
        /// asks GetEventColor, which with UseRgbColors set returns the enum value plus 16 and uses
        /// that as the palette index; otherwise it uses the stored index. Any index outside the
        /// palette returns Color.White.
        /// </summary>
        internal static Color GetRealEventColor(EventNameColors eventName, int color) {
            //When using RGB colors return the color from the colors list
            if (UseRgbColors && Colors.Count > 0 && color > 0 && color < Colors.Count)
                return (Color)Colors[color];

            //Use default EventColors to retrieve real color
            color = GetEventColor(eventName);
            if (color > -1 && color < IrcMessages.OrgMessageColors.Count && IrcMessages.OrgMessageColors.Count > 0)
                return IrcMessages.OrgMessageColors[color];
            return Color.White;
        }


        /// <summary>
        /// Gives the built-in colour for one slot. InitColors copies these into Colors, and the
        /// slot numbers used by GetConfigColorFromEventName and the nested constant classes point
        /// into this table.
        /// </summary>
        internal static Color GetDefaultColor(int item) {
            switch (item) {
                // Slots 1 to 16 hold fixed palette values.
                case 1:
                    return Color.White;
                case 2:
                    return Color.Black;
                case 3:
                    return Color.FromArgb(0, 0, 127);
                case 4:
                    return Color.FromArgb(0, 147, 0);
                case 5:
                    return Color.FromArgb(255, 0, 0);
                case 6:
                    return Color.FromArgb(127, 0, 0);
                case 7:
                    return Color.FromArgb(156, 0, 156);
                case 8:
                    return Color.FromArgb(252, 127, 0);
                case 9:
                    return Color.FromArgb(255, 255, 0);
                case 10:
                    return Color.FromArgb(0, 252, 0);
                case 11:
                    return Color.FromArgb(0, 147, 147);
                case 12:
                    return Color.FromArgb(0, 255, 255);
                case 13:
                    return Color.FromArgb(0, 0, 252);
                case 14:
                    return Color.FromArgb(255, 0, 255);
                case 15:
                    return Color.FromArgb(127, 127, 127);
                case 16:
                    return Color.FromArgb(210, 210, 210);
                // From slot 17 on are the slots that GetConfigColorFromEventName returns. For
                // example, Normal uses 17 (Black), Highlight 19, Action 20, Ctcp 21 and Background
                // 22 (White).
                case 17:
                    return Color.Black;
                case 18:
                    return Color.FromArgb(0, 0, 127);
                case 19:
                    return Color.FromArgb(127, 0, 0);
                case 20:
                    return Color.FromArgb(156, 0, 156);
                case 21:
                    return Color.FromArgb(255, 0, 0);
                case 22:
                    return Color.White;
                case 23:
                    return Color.Black;
                case 24:
                    return Color.FromArgb(255, 0, 0);
                case 25:
                    return Color.FromArgb(0, 147, 0);
                case 26:
                    return Color.FromArgb(0, 0, 127);
                case 27:
                    return Color.White;
                case 28:
                    return Color.Black;
                case 29:
                    return Color.White;
                case 30:
                    return Color.Black;
                case 31:
                    return Color.Black;
                case 32:
                    return Color.Black;
                case 33:
                    return Color.Black;
                case 34:
                    return Color.Black;
                case 35:
                    return Color.FromArgb(0, 0, 255);
                case 36:
                    // SystemColors values follow the Windows colour scheme that is in effect when
                    // InitColors runs.
                    return SystemColors.ControlDark;
                case 37:
                    return Color.FromArgb(137, 0, 0);
                case 38:
                    return Color.FromArgb(0, 146, 0);
                case 39:
                    return Color.Black;
                case 40:
                    return Color.Black;
                case 41:
                    return Color.Black;
                case 42:
                    return Color.Black;
                case 43:
                    return Color.FromArgb(0, 0, 127);
                case 44:
                    return Color.FromArgb(0, 0, 127);
                case 45:
                    return Color.FromArgb(0, 0, 127);
                case 46:
                    return Color.FromArgb(0, 0, 127);
                case 47:
                    return Color.FromArgb(0, 0, 127);
                case 48:
                    return Color.FromArgb(0, 0, 127);
                case 49:
                    return Color.FromArgb(0, 0, 127);
                case 50:
                    return Color.FromArgb(0, 0, 127);
                case 51:
                    return Color.White;
                case 52:
                    return Color.Black;
                case 53:
                    return Color.FromArgb(0, 0, 255);
                case 54:
                    return SystemColors.AppWorkspace;
                case 55:
                    return Color.FromArgb(196, 85, 40);
                case 56:
                    return Color.White;
                case 57:
                    return Color.White;
                case 58:
                    return Color.White;
                case 59:
                    return Color.Black;
                case 60:
                    return Color.Black;
                case 61:
                    return Color.Black;
                case 62:
                    return Color.Black;
                case 63:
                    return Color.FromArgb(255, 0, 0);
                case 64:
                    return Color.FromArgb(0, 0, 127);
                case 65:
                    return Color.FromArgb(0, 147, 0);
                case 66:
                    return SystemColors.Highlight;
                case 67:
                    return SystemColors.HighlightText;
                case 68:
                    return Color.FromArgb(192, 192, 192);
                case 69:
                    return Color.Black;
                case 70:
                    return Color.Black;
                case 71:
                    return Color.Black;
                case 72:
                    return Color.Black;
                case 73:
                    return Color.Black;
                case 74:
                    return Color.Black;
                case 75:
                    return Color.Black;
                case 76:
                    return Color.FromArgb(192, 192, 192);
                case 77:
                    return Color.FromArgb(0, 0, 127);
                case 78:
                    return Color.FromArgb(192, 192, 192);
                case 79:
                    return Color.FromArgb(160, 160, 160);
                case 80:
                    return Color.FromArgb(160, 160, 160);
                case 81:
                    return Color.Black;
                case 82:
                    return SystemColors.Control;
                case 83:
                    return SystemColors.Control;
                case 84:
                    return SystemColors.ControlText;
                case 85:
                    return SystemColors.Control;
                case 86:
                    return SystemColors.ControlText;
                case 87:
                    return SystemColors.Control;
                case 88:
                    return SystemColors.ControlText;
                case 89:
                    return SystemColors.Window;
                case 90:
                    return SystemColors.ControlText;
                case 91:
                    return Color.Green;
                case 92:
                    return Color.Orange;
                case 93:
                    return Color.Red;
                case 94:
                    return Color.Red;
                case 95:
                    return Color.Black;
                case 96:
                    return Color.Black;
                case 97:
                    return Color.Black;
                case 98:
                    return Color.Black;
                case 99:
                    return Color.Black;
                case 100:
                    return Color.Black;
                case 101:
                    return Color.Black;
                case 102:
                    return Color.Black;
                case 103:
                    return SystemColors.Info;
                case 104:
                    return SystemColors.InfoText;
                case 105:
                    return Color.FromArgb(192, 192, 192);
                case 106:
                    return SystemColors.Window;
                case 107:
                    return SystemColors.WindowText;
                case 108:
                    // Slots 106 to 119 and 134 to 138 are the editor slots named in BuiltIn,
                    // Keywords and LineNumbers. Here 108 and 109 are the two comment colours.
                    return Color.FromArgb(102, 153, 51);
                case 109:
                    return Color.FromArgb(102, 153, 51);
                case 110:
                    return Color.FromArgb(0, 51, 204);
                case 111:
                    return Color.FromArgb(0, 51, 204);
                case 112:
                    return Color.FromArgb(0, 51, 204);
                case 113:
                    return Color.FromArgb(200, 63, 0);
                case 114:
                    return Color.FromArgb(204, 153, 51);
                case 115:
                    return Color.FromArgb(128, 178, 248);
                case 116:
                    return Color.FromArgb(128, 178, 248);
                case 117:
                    return Color.FromArgb(250, 245, 240);
                case 118:
                    return Color.FromArgb(160, 160, 160);
                case 119:
                    return Color.FromArgb(223, 223, 223);
                case 120:
                    return SystemColors.Highlight;
                case 121:
                    return SystemColors.HighlightText;
                case 122:
                    return SystemColors.Highlight;
                case 123:
                    return SystemColors.HighlightText;
                case 124:
                    return Color.FromArgb(252, 127, 0);
                case 125:
                    return Color.FromArgb(192, 192, 192);
                case 126:
                    return SystemColors.ControlDark;
                case 127:
                    return SystemColors.Control;
                case 128:
                    return SystemColors.ControlText;
                case 129:
                    return SystemColors.Highlight;
                case 130:
                    return SystemColors.HighlightText;
                case 131:
                    return Color.Black;
                case 132:
                    return Color.White;
                case 133:
                    return Color.White;
                case 134:
                    return Color.FromArgb(0, 51, 204);
                case 135:
                    return Color.FromArgb(223, 223, 223);
                case 136:
                    return Color.FromArgb(160, 160, 160);
                case 137:
                    return Color.Black;
                case 138:
                    return Color.Black;
                case 139:
                    return SystemColors.Control;
                case 140:
                    return SystemColors.ControlText;
                case 141:
                    return SystemColors.Window;
                case 142:
                    return SystemColors.WindowText;
            }
            // Color.Empty is returned for 0 and for anything at or above ColorCount, and
            // InitColors never stores such slots.
            return Color.Empty;
        }

         /// <summary>
         /// Turns a typed colour name into an index. The name is resolved by prefix through the
         /// one-argument overload, and an unknown name counts as Normal. For example, "jo" finds
         /// Join, which IsEventColor accepts, so the result comes from GetEventColor and depends on
         /// UseRgbColors. "gray" finds Gray, which IsEventColor rejects, so the result is
         /// EventColors[Gray], 15 by default.
         /// </summary>
         internal static int GetColorFromName(string name, bool checkinvalid) {
            EventNameColors colorIndex = GetColorFromName(name);
            // Without this default, an unknown name would reach EventColors with None and throw.
            if (colorIndex == EventNameColors.None)
                colorIndex = EventNameColors.Normal;
            // Only the kinds listed in IsEventColor follow UseRgbColors. Every other kind always
            // reads the stored palette index, whatever the flag says.
            if (IsEventColor(colorIndex))
                return GetEventColor(colorIndex);
            return GetOrgEventColor(colorIndex);
        }

        /// <summary>
        /// Maps an event kind to the Colors slot that holds its configured colour. It covers 23
        /// kinds, and the other kinds get -1.
        /// </summary>
        internal static int GetConfigColorFromEventName(EventNameColors name) {
            switch (name) {
                case EventNameColors.Action:
                    return 20;
                case EventNameColors.Background:
                    return 22;
                case EventNameColors.Normal:
                    return 17;
                case EventNameColors.Ctcp:
                    return 21;
                case EventNameColors.Editbox:
                    return 29;
                case EventNameColors.EditboxText:
                    return 30;
                case EventNameColors.Highlight:
                    return 19;
                case EventNameColors.Client:
                    return 38;
                case EventNameColors.Join:
                    return 43;
                case EventNameColors.Kick:
                    return 50;
                case EventNameColors.Listbox:
                    return 27;
                case EventNameColors.ListboxText:
                    return 28;
                case EventNameColors.Mode:
                    return 47;
                case EventNameColors.Nick:
                    return 77;
                case EventNameColors.Notice:
                    return 37;
                case EventNameColors.Notify:
                    return 124;
                case EventNameColors.Your:
                    return 31;
                case EventNameColors.Part:
                    return 44;
                case EventNameColors.Quit:
                    return 45;
                case EventNameColors.Topic:
                    return 46;
                case EventNameColors.Treebar:
                    return 58;
                case EventNameColors.TreebarText:
                    return 62;
                case EventNameColors.Whois:
                    return 49;
            }
            // Kinds such as System, Gray, Title, Links, Names and Wallops get -1.
            // GetRealEventColor then skips the slot path and uses the palette.
            return -1;
        }

        /// <summary>
        /// Returns true for 17 kinds. GetColorFromName uses it to decide whether a kind follows
        /// UseRgbColors or always reads EventColors.
        /// </summary>
        internal static bool IsEventColor(EventNameColors name) {
            switch (name) {
                case EventNameColors.Normal:
                case EventNameColors.Highlight:
                case EventNameColors.Action:
                case EventNameColors.Ctcp:
                case EventNameColors.Your:
                case EventNameColors.Notice:
                case EventNameColors.Client:
                case EventNameColors.Join:
                case EventNameColors.Part:
                case EventNameColors.Quit:
                case EventNameColors.Topic:
                case EventNameColors.Mode:
                case EventNameColors.Whois:
                case EventNameColors.Kick:
                case EventNameColors.Nick:
                case EventNameColors.Background:
                case EventNameColors.Notify:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the kind for the first key enumerated that begins with name, compared
        /// case-insensitively, or None when no key does. Because this is a prefix test, "back" and
        /// "background" both stop at whichever of "background" and "background text" comes first,
        /// and "info" can hit either "info text" or "info2 text". An empty name matches the first
        /// key, and a null name makes StartsWith throw.
        /// </summary>
        internal static EventNameColors GetColorFromName(string name) {
            // The table is rebuilt on every call. The OrdinalIgnoreCase comparer makes direct key
            // lookups case-insensitive as well.
            var colorName = new Dictionary<string, EventNameColors>(StringComparer.OrdinalIgnoreCase);
            colorName.Add("action text", EventNameColors.Action);
            colorName.Add("background", EventNameColors.Background);
            // Both "background text" and "normal text" map to Normal.
            colorName.Add("background text", EventNameColors.Normal);
            colorName.Add("ctcp text", EventNameColors.Ctcp);
            colorName.Add("editbox", EventNameColors.Editbox);
            colorName.Add("editbox text", EventNameColors.EditboxText);
            colorName.Add("gray text", EventNameColors.Gray);
            colorName.Add("highlight text", EventNameColors.Highlight);
            colorName.Add("inactive text", EventNameColors.Inactive);
            colorName.Add("info text", EventNameColors.Client);
            colorName.Add("info2 text", EventNameColors.Info2);
            colorName.Add("invite text", EventNameColors.Invite);
            colorName.Add("join text", EventNameColors.Join);
            colorName.Add("kick text", EventNameColors.Kick);
            colorName.Add("listbox", EventNameColors.Listbox);
            colorName.Add("listbox text", EventNameColors.ListboxText);
            colorName.Add("mode text", EventNameColors.Mode);
            colorName.Add("nick text", EventNameColors.Nick);
            colorName.Add("normal text", EventNameColors.Normal);
            colorName.Add("notice text", EventNameColors.Notice);
            colorName.Add("notify text", EventNameColors.Notify);
            colorName.Add("other text", EventNameColors.Other);
            colorName.Add("own text", EventNameColors.Your);
            colorName.Add("part text", EventNameColors.Part);
            colorName.Add("quit text", EventNameColors.Quit);
            colorName.Add("title text", EventNameColors.Title);
            colorName.Add("topic text", EventNameColors.Topic);
            colorName.Add("treebar", EventNameColors.Treebar);
            colorName.Add("treebar text", EventNameColors.TreebarText);
            colorName.Add("wallops text", EventNameColors.Wallops);
            colorName.Add("whois text", EventNameColors.Whois);
            foreach (string cn in colorName.Keys) {
                // The key is tested for starting with name, not the other way round, so "normal"
                // finds "normal text" but "normal text colour" finds nothing.
                if (cn.StartsWith(name,StringComparison.OrdinalIgnoreCase)) {
                    return colorName[cn];
                }
            }
            // GetColorFromName(string, bool) treats None as Normal.
            return EventNameColors.None;
        }    

        /// <summary>
        /// Slots of the script editor's text, as the Colors page numbers them.
        /// </summary>
        internal static class BuiltIn {
            /// <summary>
            /// By default, slot 106 holds SystemColors.Window and slot 107 holds
            /// SystemColors.WindowText.
            /// </summary>
            internal const int ScriptsBackground = 106;
            internal const int ScriptsText = 107;
        }

        /// <summary>
        /// Slots of the script editor's syntax colours.
        /// </summary>
        internal static class Keywords {
            /// <summary>
            /// Slots 110, 111, 112 and 134 all start as the same blue, (0, 51, 204).
            /// </summary>
            internal const int Command = 110;
            internal const int CurlyBrackets = 111;
            internal const int Parenthesis = 112;
            /// <summary>
            /// Variable starts as (200, 63, 0) and Identifier as (204, 153, 51).
            /// </summary>
            internal const int Variable = 113;
            internal const int Identifier = 114;
            /// <summary>
            /// Label and Group share the default (128, 178, 248).
            /// </summary>
            internal const int Label = 115;
            internal const int Group = 116;
            internal const int SquareBrackets = 134;
            /// <summary>
            /// Property and Operators both start as Black.
            /// </summary>
            internal const int Property = 137;
            internal const int Operators = 138;

            internal static class Comments {
                /// <summary>
                /// Both comment slots start as (102, 153, 51).
                /// </summary>
                internal const int SingleLine = 108;
                internal const int MultiLine = 109;
            }
        }

        /// <summary>
        /// Slots of the script editor's line number column.
        /// </summary>
        internal static class LineNumbers {
            /// <summary>
            /// By default the column background is (250, 245, 240), its text (160, 160, 160) and
            /// its border (223, 223, 223).
            /// </summary>
            internal const int Background = 117;
            internal const int Text = 118;
            internal const int Border = 119;
            /// <summary>
            /// The current line's number uses background (223, 223, 223) and text (160, 160, 160),
            /// which are its default colours swapped with those of the other lines.
            /// </summary>
            internal const int CurrentLineNumberBackground = 135;
            internal const int CurrentLineNumberText = 136;
        }
    }
}
