/*
 * A date picker that follows the dark theme. It answers the static-control colour message (0x138,
 * WM_CTLCOLORSTATIC) with a cached native brush, and it paints its own text and drop-down button
 * when user painting is on. Outside dark mode it defers to the standard control. Mouse wheel input
 * over an unfocused picker on the options form is forwarded to that form's scrolling panel.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls {

    internal class CustomDatePicker : DateTimePicker {
        private bool userPaint;
        /// <summary>
        /// A native GDI brush in BackColor. It is created on demand in WndProc and freed in Dispose
        /// or when the colour changes.
        /// </summary>
        private IntPtr bkBrush = IntPtr.Zero;
        private int bkBrushColor;

        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateSolidBrush( int color );
        [DllImport("gdi32.dll")]
        internal static extern int SetBkColor( IntPtr hdc, int color );

        internal CustomDatePicker()
            : base() {

        }

        /// <summary>
        /// The brush is an unmanaged handle, so it is deleted whether or not disposing is true.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( bkBrush != IntPtr.Zero ) {
                NativeMethods.DeleteObject( bkBrush );
                bkBrush = IntPtr.Zero;
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Turns the UserPaint style on or off, which decides whether OnPaint runs. The flag also
        /// makes WndProc draw over the edges after each WM_PAINT.
        /// </summary>
        internal bool UserPaint {
            set {
                SetStyle(ControlStyles.UserPaint, value);
                userPaint = value;
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            if (!ThemeColors.DarkModeEnabled) {
                base.OnPaint(e);
                return;
            }
            // Fills the client area, draws Text at (0,2), and draws a 17x16 drop-down button at
            // the right edge.
            using( System.Drawing.Graphics g = this.CreateGraphics( ) ) {
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle( this.ClientRectangle.Width - 17, 0, 17, 16 );
                using( System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush( BackColor ) ) {
                    g.FillRectangle( brush, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height );
                }
                using( System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush( ForeColor ) ) {
                    g.DrawString( Text, Font, brush, 0, 2 );
                }
                System.Windows.Forms.ComboBoxRenderer.DrawDropDownButton( g, rect, System.Windows.Forms.VisualStyles.ComboBoxState.Normal );
            }
        }

        protected override void WndProc( ref Message m ) {
            // An unfocused picker would otherwise swallow the wheel and change the date, so the
            // message goes to the options form's Panel2.
            if( m.Msg == WindowsMessages.WM_MOUSEWHEEL && !Focused && Options.Options.MainForm.OptionsForm != null && this.FindForm( ) == Options.Options.MainForm.OptionsForm ) {
                NativeMethods.SendMessage(Options.Options.MainForm.OptionsForm.Panel2.Handle, m.Msg, m.WParam, m.LParam);
            } else if (m.Msg == 0x138 && ThemeColors.DarkModeEnabled) {
                // In dark mode the device context in WParam gets BackColor as its background, and
                // a cached BackColor brush is returned as the result.
                SetBkColor(m.WParam, ColorTranslator.ToWin32( BackColor ) );
                int color = ColorTranslator.ToWin32( BackColor );
                // The brush is rebuilt only when BackColor has changed since it was created, and
                // the old handle is deleted first.
                if( bkBrush == IntPtr.Zero || bkBrushColor != color ) {
                    if( bkBrush != IntPtr.Zero ) {
                        NativeMethods.DeleteObject( bkBrush );
                    }
                    bkBrush = CreateSolidBrush( color );
                    bkBrushColor = color;
                }
                m.Result = bkBrush;
            } else {
                base.WndProc( ref m );
                // After the standard WM_PAINT (0x000F), 4px BackColor rectangles cover the edges,
                // including the area up to the button. A 1px ControlLightLight rectangle then
                // draws the outer border.
                if( m.Msg == 0x000F && userPaint ) {
                    using( Graphics graphics = System.Drawing.Graphics.FromHwnd( Handle ) ) {
                        using( Pen bi = new Pen( BackColor, 4 ) ) {
                            graphics.DrawRectangle( bi, 0, 0, Width, Height );
                        }
                        using( Pen bi = new Pen( BackColor, 4 ) ) {
                            graphics.DrawRectangle( bi, 0, 0, ClientRectangle.Width - SystemInformation.VerticalScrollBarWidth, ClientRectangle.Height );
                        }
                        using( Pen bi = new Pen( Options.ThemeColors.ControlLightLight ) ) {
                            graphics.DrawRectangle( bi, 0, 0, Width, Height );
                        }
                    }
                }
            }
        }
    }
}
