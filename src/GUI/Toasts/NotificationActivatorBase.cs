/*
 * Bridges Windows toast activation over COM to a managed callback. RegisterComType registers the
 * given type as a multiple-use local COM server, keeps the returned cookie and stores the callback
 * in static fields that every instance shares. When a toast is activated, Activate copies the
 * user's input entries into a dictionary and passes it, with the invoked arguments, to that
 * callback. UnregisterComType revokes the registration and clears both fields so registration can
 * run again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Windows.UI.Notifications;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace ZensaLix.GUI.Toasts
{
    /// <summary>
    ///
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("A1F50D8D-F209-4F1B-9D4F-291E3F2118DF")]
    [ComSourceInterfaces(typeof(INotificationActivationCallback))]
    public class NotificationActivatorBase : INotificationActivationCallback
    {
        /// <summary>
        ///
        /// </summary>
        private static int? cookie = null;

        /// <summary>
        /// Shared by all instances; while it is null, Activate returns without reading the input
        /// data.
        /// </summary>
        private static Action<string, Dictionary<string,string>> triggerAction = null;

        /// <summary>
        ///
        /// </summary>
        /// <param name="appUserModelId"></param>
        /// <param name="invokedArgs"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        public void Activate(string appUserModelId, string invokedArgs, NOTIFICATION_USER_INPUT_DATA[] data, uint count)
        {
            if (triggerAction == null)
            {
                return;
            }

            Dictionary<string, string> results = new Dictionary<string, string>();
            if (data != null)
            {
                // Loop through all the inputs
                int l = count > data.Length ? data.Length : (int)count;
                // The loop bound is the smaller of count and data.Length, so count 5 with 3
                // entries reads 3 and never indexes past the array.
                for (int i = 0; i < l; i++)
                {
                    // When a key repeats, the first value is kept and later ones are dropped.
                    if (!results.ContainsKey(data[i].Key))
                    {
                        results.Add(data[i].Key, data[i].Value);
                    }
                }
            }
            triggerAction(invokedArgs, results);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="activatorType"></param>
        /// <param name="action"></param>
        public static void RegisterComType(Type activatorType, Action<string, Dictionary<string, string>> action)
        {
            // A second call while registered returns early, so the earlier callback stays in place
            // and the new action is not stored.
            if (cookie != null)
            {
                return;
            }

            RegistrationServices regService = new RegistrationServices();
            // The returned cookie is what UnregisterComType passes back to revoke this
            // registration.
            cookie = regService.RegisterTypeForComClients(
                activatorType, RegistrationClassContext.LocalServer, RegistrationConnectionType.MultipleUse);
            triggerAction = action;
        }

        public static void UnregisterComType()
        {
            if (cookie == null)
            {
                return;
            }

            RegistrationServices regService = new RegistrationServices();
            regService.UnregisterTypeForComClients((int)cookie);
            // Resetting the cookie lets a later RegisterComType call register again, and clearing
            // the callback makes further activations no-ops.
            cookie = null;
            triggerAction = null;
        }
    }
}
