/*
 * Subclasses the window of an MdiClient through NativeWindow, to change how it handles certain
 * messages and to remove its client edge. The constructor hooks BackColorChanged, attaches to the
 * current handle and clears WS_EX_CLIENTEDGE at once. HandleCreated clears the edge again for each
 * new handle, and HandleDestroyed releases the subclass. WndProc drops exceptions raised while
 * painting and stops WM_CALCSCROLL. It also reroutes MDI activation while the active child is not
 * in the normal window state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls {
    internal sealed class MdiWrapper : NativeWindow {
        private const int WM_PAINT = 0x000F;
        private const int WM_ERASEBKGND = 0x0014;
        private const int WM_CALCSCROLL = 0x003F;
        private const int WM_MDIACTIVATE = 0x0222;
        private const int WM_MDINEXT = 0x0224;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_CLIENTEDGE = 0x0200;

        /// <summary>
        /// The wrapped client: its Controls list supplies the MDI children, and its handle is the
        /// one subclassed.
        /// </summary>
        private readonly MdiClient mdiClient;

        internal MdiWrapper(MdiClient mdiClient) {
            this.mdiClient = mdiClient;
            this.mdiClient.BackColorChanged += MdiClientOnBackColorChanged;
            // The direct call applies the style to the handle that already exists, for which
            // HandleCreated will not fire again.
            SetHandle();
            MdiClientOnHandleCreated(this, EventArgs.Empty);
        }

        private void MdiClientHandleDestroyed(object sender, EventArgs e) {
            try {
                ReleaseHandle();
            }
            catch {
            }
        }

        private static void MdiClientOnBackColorChanged(object sender, EventArgs e) {
            Backgrounds.ResizeMainBackground();
        }

        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                case WM_PAINT:
                case WM_ERASEBKGND:
                    {
                        // Exceptions from default painting are dropped, and the message counts as
                        // handled.
                        try {
                            base.WndProc(ref m);
                        } catch (Exception) {
                        }
                        return;
                    }
                // Returning without calling base.WndProc keeps this message from the default
                // procedure.
                case WM_CALCSCROLL:
                    return;
                case WM_MDIACTIVATE: {
                        // Acts only when a child is already active and the activation targets a
                        // different window; otherwise default handling applies.
                        if (Options.Options.MainForm.ActiveMdiChild != null && Options.Options.MainForm.ActiveMdiChild.Handle != m.WParam) {
                            // A child in the normal state is activated the usual way, so the
                            // rerouting below runs only when the active child is maximized or
                            // minimized.
                            if (Options.Options.MainForm.ActiveMdiChild.WindowState == FormWindowState.Normal) {
                                base.WndProc(ref m);
                                return;
                            }

                            int nextWindow = -1;
                            List<IntPtr> children = new List<IntPtr>();

                            // Collects the handles of visible children that have a handle, in
                            // Controls order.
                            for (int i = 0; i < mdiClient.Controls.Count; i++) {
                                if (mdiClient.Controls[i].IsHandleCreated && mdiClient.Controls[i].Visible) {
                                    children.Add(mdiClient.Controls[i].Handle);
                                }
                            }

                            for (int i = 0; i < children.Count; i++) {
                                if (children[i] != m.WParam) {
                                    continue;
                                }

                                nextWindow = i;
                                break;
                            }

                            // If the target is not among the visible children, default activation
                            // applies.
                            if (nextWindow < 0) {
                                base.WndProc(ref m);
                                return;
                            }

                            // WM_MDINEXT activates the child after or before the window in wParam,
                            // chosen by lParam. For a target at index 2 this sends children[1]
                            // with 0; for index 0 it sends children[1] with 1.
                            var nextWParam = nextWindow == 0 ? children[1] : children[nextWindow - 1];
                            var nextLParam = new IntPtr(nextWindow == 0 ? 1 : 0);

                            NativeMethods.SendMessage(mdiClient.Handle, WM_MDINEXT, nextWParam, nextLParam);
                            // The original WM_MDIACTIVATE never reaches the default procedure, and
                            // its result is set to zero.
                            m.Result = IntPtr.Zero;

                            return;
                        }
                        break;
                    }
                default: break;
            }
            base.WndProc(ref m);
        }

        private void SetHandle() {
            try {
                // Any earlier handle is released before attaching, and errors from either call are
                // ignored.
                ReleaseHandle();
                AssignHandle(mdiClient.Handle);
            }
            catch {
            }

            // Subscribed after the attach attempt, so handle events are tracked even if attaching
            // failed.
            mdiClient.HandleDestroyed += MdiClientHandleDestroyed;
            mdiClient.HandleCreated += MdiClientOnHandleCreated;
        }

        private void MdiClientOnHandleCreated(object sender, EventArgs e) {
            var gwls = NativeMethods.GetWindowLong(mdiClient.Handle, GWL_EXSTYLE);
            // Clears only the WS_EX_CLIENTEDGE bit and leaves the other extended style bits as
            // they were.
            gwls &= ~WS_EX_CLIENTEDGE;
            NativeMethods.SetWindowLong(mdiClient.Handle, GWL_EXSTYLE, gwls);
        }
    }
}
