/*
 * Extends RichTextBox into a chat display pane that can draw transparently, keeps itself scrolled
 * to the bottom and turns double-clicks on words into actions. WndProc filters window messages:
 * background erase and colour messages are suppressed for transparency, a window move or resize
 * marks the view for scrolling on the next paint, and a double-click classifies the clicked word
 * as a link, a channel or a nickname, handing it to MainForm helpers. PreProcessMessage intercepts
 * Return and Escape and reports them through the NoDing delegate instead of letting the control
 * handle them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ZensaLix
{
    public class ExRTB : RichTextBox
    {
        private const int WM_WINDOWPOSCHANGING = 0x46;
        private const int WM_CTLCOLOREDIT = 0x133;
        private const int WM_LBUTTONDBLCLK = 0x203;
        private const int WM_ERASEBKGND = 0x14;

        /// <summary>
        /// Used by the double-click handler as the click point; nothing in this class updates it,
        /// so callers must set MousePos before the double-click message arrives.
        /// </summary>
        private Point _MousePos = new Point();
        private MainForm mainForm;
        private bool _IsTrans;
        private bool _Type;

        public bool IsTrans
        {
            set { _IsTrans = value; }
            get { return _IsTrans; }
        }

        /// <summary>
        /// Both flags are stored before the styles are updated, because CreateParams reads them
        /// when the window handle is created.
        /// </summary>
        public ExRTB(MainForm _MainForm, bool istrans, bool type)
        {
            mainForm = _MainForm;
            _IsTrans = istrans;
            _Type = type;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();
        }

        public bool doscroll = false;

        public void ScrollBottom()
        {
            // WParam 7 is SB_BOTTOM; 0 and 1 below are SB_LINEUP and SB_LINEDOWN.
            Win32.SendMessage(this.Handle, Win32.WM_VSCROLL, 7, 0);
        }

        public void ScrollUp()
        {
            Win32.SendMessage(this.Handle, Win32.WM_VSCROLL, 0, 0);
        }

        public void ScrollDown()
        {
            Win32.SendMessage(this.Handle, Win32.WM_VSCROLL, 1, 0);
        }

        public Point MousePos
        {
            get { return _MousePos; }
            set { _MousePos = value; }
        }

        public bool dopaint = true;

        /// <summary>
        /// Left empty, so no background is painted and a transparent control shows what lies behind
        /// it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // LoadLibrary runs on every read, before the flags are checked; the newer
                // RICHEDIT50W class and the transparent extended style are used only when the
                // library loads and both flags are true.
                if (Win32.LoadLibrary("msftedit.dll") != IntPtr.Zero && _IsTrans == true && _Type == true)
                {
                    cp.ExStyle |= 0x20; // Enable transparency.
                    cp.ClassName = "RICHEDIT50W";
                }
                return cp;
            }
        }

        public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
        {
            // 0x0100 is WM_KEYDOWN; the low word of WParam carries the virtual key code.
            Keys k = (Keys)((int)msg.WParam & 0xFFFF);
            if (msg.Msg == 0x0100)
            {
                if (k == Keys.Return || k == Keys.Escape)
                {
                    // Zeroing the key and returning true marks the message as handled, so the
                    // control never processes Return or Escape; subscribers to NoDing receive the
                    // key instead.
                    msg.WParam = IntPtr.Zero;
                    if (NoDing != null)
                    {
                        NoDing(this, k);
                    }
                    return true;
                }
            }
            return base.PreProcessMessage(ref msg);
        }

        public EnterNoDing NoDing;

        public delegate void EnterNoDing(object Sender, Keys keyCode);

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_WINDOWPOSCHANGING:
                    // This message is not passed on to the base class; it only schedules a scroll
                    // to the bottom on the next WM_PAINT.
                    doscroll = true;
                    break;
                case WM_CTLCOLOREDIT:
                    // In transparent mode the default colour handling is skipped.
                    if (_IsTrans == false)
                    {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_PAINT:
                    // The flag flips on every paint, so only every other WM_PAINT reaches the base
                    // class; the rest return zero without painting.
                    dopaint = !dopaint;
                    if (doscroll == true)
                    {
                        doscroll = false;
                        ScrollBottom();
                    }
                    if (dopaint == true)
                    {
                        base.WndProc(ref m);
                    }
                    else
                    {
                        m.Result = IntPtr.Zero;
                    }
                    break;
                case WM_LBUTTONDBLCLK:
                    bool dotextbox = false;
                    int index = this.GetCharIndexFromPosition(_MousePos);
                    // The index must be past the first character and inside the text.
                    if (index > 0 && index <= (this.Text.Length - 1))
                    {
                        // The trailing space gives a word at the very end a terminator for
                        // IndexOfAny.
                        string text = this.Text + " ";
                        int findStart = text.LastIndexOfAny(new char[] { ' ', '\n', '\r' }, index - 1);
                        int findEnd = text.IndexOfAny(new char[] { ' ', '\n', '\r' }, index);

                        // A separator must exist before the word and not at position 0. Example:
                        // Text "hi bob", click at index 4 gives findStart 2 and findEnd 6, so
                        // Substring(2, 4) is " bob", trimmed to "bob".
                        if (findStart > 0 && findStart < text.Length)
                        {
                            if (findEnd > 0 && findEnd < text.Length && findEnd > findStart)
                            {
                                string formName = this.FindForm().Name;
                                // A form name with exactly two parts split on '¦' gives the
                                // network from its second part; otherwise the whole name is used.
                                string[] socketID = formName.Split('¦');
                                string net = socketID.Length == 2 ? socketID[1] : formName;

                                string clicktext = text.Substring(findStart, findEnd - findStart).Trim();
                                Regex rx = new Regex(mainForm.URLregex, RegexOptions.IgnoreCase);
                                MatchCollection matches = rx.Matches(clicktext);

                                if (matches.Count > 0)
                                {
                                    clicktext = matches[0].Value;
                                    if (!(Regex.IsMatch(clicktext, @"(^*\:\/\/*)", RegexOptions.IgnoreCase)))
                                    {
                                        clicktext = "http://" + clicktext;
                                    }
                                    mainForm.tools.OpenLink(clicktext);
                                }
                                else if(clicktext.StartsWith("#"))
                                {
                                    clicktext = mainForm.tools.FixMirc(clicktext, true, "");
                                    if (this.Cursor != Cursors.Hand) { this.Cursor = Cursors.Hand; }
                                    // After FixMirc, text starting with "#:" becomes a /wjump
                                    // command; any other channel name has its colons removed and
                                    // is joined on the derived network.
                                    if (clicktext.StartsWith("#:"))
                                    {
                                        mainForm.ParseOutput("/wjump " + clicktext, this.FindForm().Name);
                                    }
                                    else
                                    {
                                        clicktext = clicktext.Replace(":", "");
                                        mainForm.serverControl.SendRaw("JOIN " + clicktext, net);
                                    }
                                }
                                else
                                {
                                    // Angle brackets and the network's nickname prefix characters
                                    // are removed so that a displayed nick such as "<@bob>"
                                    // matches the lowercase key "bob" in the channel's user list.
                                    clicktext = clicktext.Replace("<", "").Replace(">", "");
                                    char[] pref = mainForm.serverControl.GetPrefix(net);
                                    for (int i = 0; i < pref.Length; i++)
                                    {
                                        clicktext = clicktext.Replace(pref[i].ToString(), "");
                                    }
                                    clicktext = mainForm.tools.FixMirc(clicktext, true, "");
                                    ChannelControl cc = mainForm.GetChannel(this.FindForm().Name);
                                    if (cc != null)
                                    {
                                        if (cc.Users.ContainsKey(clicktext.ToLower()) == true)
                                        {
                                            // Set only when a user tab opens, so that tab keeps
                                            // focus instead of the input box.
                                            dotextbox = true;
                                            mainForm.windowControl.OpenUserTab(formName, clicktext);
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // After any double-click that does not open a user tab, focus goes back to the
                    // window's input box.
                    if (dotextbox == false)
                    {
                        TextBox tb = mainForm.windowControl.GetInputTextBox(this.FindForm().Name);
                        if (tb != null)
                        {
                            tb.Focus();
                        }
                    }
                    break;
                case WM_ERASEBKGND:
                    // Swallowed so the base class never erases the background, which pairs with
                    // the empty OnPaintBackground.
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }


    }
}
