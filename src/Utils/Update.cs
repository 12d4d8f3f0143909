/*
 * Checks a remote endpoint for a newer build and drives the update window on the UI thread.
 * CheckUpdateThread runs CheckUpdate on a background thread. CheckUpdate picks the beta or the
 * stable check from AutoBetaUpdate, and runs either one only when an interval is set or force is
 * true. Each check reads a '|'-separated reply and compares its first field with BuildDate. If the
 * reply is newer, the check creates or refreshes MainForm.UpdateForm through Invoke. When no check
 * reports a newer build, or an exception is caught, an open update window is switched to its
 * no-update state.
 */
using ZensaLix.GUI;
using ZensaLix.Options;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ZensaLix.Utils
{
    internal static class Update
    {
        /// <summary>
        /// Build stamp sent to the server in the v parameter and compared with the first field of
        /// each reply; only a strictly greater value counts as an update.
        /// </summary>
        private const long BuildDate = 1698614330L;

        internal static void CheckUpdateThread(bool force)
        {
            // IsBackground lets the process exit without waiting for a pending web read; passing
            // thread=true makes a found update open as a non-modal window.
            var t = new Thread(delegate () { CheckUpdate(true, force); })
            {
                IsBackground = true,
                Name = "CheckUpdate"
            };
            t.Start();
        }

        internal static void CheckUpdate(bool thread, bool force)
        {
            try
            {
                // With the interval at 0 and force false, neither check runs and control falls
                // through to the no-update cleanup. When beta is enabled but no beta update is
                // found, the stable check is also skipped, because its condition requires
                // AutoBetaUpdate to be false.
                if ((Options.General.AutoUpdateInterval > 0 | force) && Options.General.AutoBetaUpdate)
                {
                    if (CheckBetaUpdate(thread)) return;
                }

                if ((Options.General.AutoUpdateInterval > 0 | force) && !Options.General.AutoBetaUpdate)
                {
                    if (CheckStableUpdate(thread)) return;
                }

                // cleanup to state it has no udpates
                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                {
                    // Invoke runs this on the UI thread and blocks until it finishes; a null
                    // UpdateForm is left as it is, and only a window still in update mode is
                    // reset.
                    if (Options.Options.MainForm.UpdateForm != null && Options.Options.MainForm.UpdateForm.IsUpdate)
                    {
                        Options.Options.MainForm.UpdateForm.ShowNoUpdate();
                    }
                }));
            }
            catch (Exception e)
            {
                // Exceptions raised inside the try, including those from the checks' Invoke calls,
                // are logged on the UI thread and end in the same no-update state.
                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                {
                    Tools.SDebug($"CheckUpdate: {e.Message}");
                    if (Options.Options.MainForm.UpdateForm != null && Options.Options.MainForm.UpdateForm.IsUpdate)
                    {
                        Options.Options.MainForm.UpdateForm.ShowNoUpdate();
                    }
                }));
            }
        }

        private static bool CheckStableUpdate(bool thread)
        {
            bool isUpdate = false;
            // The query carries the runtime version from RuntimeEnvironment and BuildDate; the
            // reply is used only when it is not empty.
            string update = Web.Read("https://updates.example/NEW.php?b=64&f=4.8" +
                                     "&n=" + RuntimeEnvironment.GetSystemVersion() + "&v=" + BuildDate.ToString());
            if (!string.IsNullOrEmpty(update))
            {
                string[] param = update.Split('|');
                // At least four fields are needed because param[1] to param[3] are read. For
                // example, "7|a|b" splits into 3 fields and is ignored; any fields after the
                // fourth are not used.
                if (param.Length > 3)
                {
                    long latest = Num.ToLong(param[0]);
                    // isUpdate becomes true here even when the version is skipped or an existing
                    // window is not in update mode, which keeps CheckUpdate from falling through
                    // to ShowNoUpdate.
                    if (latest > BuildDate)
                    {
                        isUpdate = true;
                        // UpdateForm is a UI object, so every access to it is marshalled onto the
                        // main form's thread; the delegate captures latest and param.
                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                        {
                            if (Options.Options.MainForm.UpdateForm == null)
                            {
                                // if user chose to skip the version, don't re-prompt
                                if (latest != Options.Options.SkipThisVersion)
                                {
                                    // The reply fields are passed in the order 1, 3, 2; the second
                                    // argument is false here and true in the beta check.
                                    Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.Update,
                                        false, true, param[1], param[3], param[2], new List<string>(), latest);
                                    // From the background thread, the window opens non-modally and
                                    // asks for focus. A direct call shows it modally over the
                                    // top-most form and blocks until it closes.
                                    if (thread)
                                    {
                                        Options.Options.MainForm.UpdateForm.SetFocus = true;
                                        Options.Options.MainForm.UpdateForm.Show();
                                    }
                                    else
                                    {
                                        Options.Options.MainForm.UpdateForm.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm));
                                    }
                                }
                            }
                            else if (Options.Options.MainForm.UpdateForm.IsUpdate)
                            {
                                // An already open window in update mode is refreshed with the new
                                // data, so no second window is created.
                                Options.Options.MainForm.UpdateForm.ShowUpdate(false, param[1], param[3], param[2], latest);
                            }
                        }));
                    }
                }
            }
            return isUpdate;
        }

        /// <summary>
        /// Follows the same flow as CheckStableUpdate but against the beta endpoint, passing true
        /// to the UpdateForm constructor and to ShowUpdate.
        /// </summary>
        private static bool CheckBetaUpdate(bool thread)
        {
            bool isUpdate = false;
            string update = Web.Read("https://updates.example/NEWBETA.php?b=64&f=4.8" +
                                     "&n=" + RuntimeEnvironment.GetSystemVersion() + "&v=" + BuildDate.ToString());
            if (!string.IsNullOrEmpty(update))
            {
                string[] param = update.Split('|');
                if (param.Length > 3)
                {
                    long latest = Num.ToLong(param[0]);
                    if (latest > BuildDate)
                    {
                        isUpdate = true;
                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                        {
                            if (Options.Options.MainForm.UpdateForm == null)
                            {
                                // if user chose to skip the version, don't re-prompt
                                if (latest != Options.Options.SkipThisVersion)
                                {
                                    Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.Update,
                                        true, true, param[1], param[3], param[2], new List<string>(), latest);
                                    if (thread)
                                    {
                                        Options.Options.MainForm.UpdateForm.SetFocus = true;
                                        Options.Options.MainForm.UpdateForm.Show();
                                    }
                                    else
                                    {
                                        Options.Options.MainForm.UpdateForm.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm));
                                    }
                                }
                            }
                            else if (Options.Options.MainForm.UpdateForm.IsUpdate)
                            {
                                Options.Options.MainForm.UpdateForm.ShowUpdate(true, param[1], param[3], param[2], latest);
                            }
                        }));
                    }
                }
            }
            return isUpdate;
        }
    }
}
