/*
 * Lets scripts and outside programs exchange commands and data with the client over Windows DDE,
 * using the DDEML functions wrapped by NativeMethods. On the client side, IsDde, DdeIdent and
 * DdeCmd each open a short-lived DDE instance, connect to a service and topic, run at most one
 * transaction and tear everything down again, with DdeUninitialize always last. On the server
 * side, RegisterDde registers DdeName under a long-lived instance kept in instanceId, and
 * OnDdeCallback answers incoming execute, poke and request transactions by passing text to the
 * input handler or by returning client state. DdeServerCmd and RestartDde switch the server on and
 * off, and DecimalPow raises a decimal to an unsigned integer power.
 */
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// All members are static, so the process holds at most one server registration at a time,
    /// shared by every caller.
    /// </summary>
    static class Dde
    {
        /// <summary>
        /// Service name registered by RegisterDde and shown by DdeServerCmd; a new value takes
        /// effect only on the next RegisterDde call.
        /// </summary>
        internal static string DdeName = "ZensaLix";
        internal static bool DdeCheckName = false;
        /// <summary>
        /// Whether the server should be registered; RestartDde reads it, and DdeServerCmd sets it
        /// and saves it to the configuration.
        /// </summary>
        internal static bool DdeServer = true;
        /// <summary>
        /// Timeout in milliseconds for every DdeClientTransaction in DdeCmd; IsDde makes no
        /// transaction, and DdeIdent uses its own timeout.
        /// </summary>
        internal static int DdeDelay = 300;
        /// <summary>
        /// Encoding for CF_TEXT payloads, both for bytes sent by DdeCmd and for text read or
        /// returned in OnDdeCallback; every other clipboard format uses Encoding.Unicode.
        /// </summary>
        internal static Encoding Enc = Encoding.UTF8;

        /// <summary>
        /// DDEML instance of the server, filled through ref by RegisterDde, used by OnDdeCallback
        /// for string queries and reply handles, and reset to 0 by UnRegisterDde; zero means no
        /// instance.
        /// </summary>
        private static int instanceId;
        /// <summary>
        /// String handle for DdeName, passed to DdeNameService both when registering and when
        /// unregistering.
        /// </summary>
        private static IntPtr ddeNameHandle;
        /// <summary>
        /// Set to true only after DdeNameService registration succeeds; RegisterDde and RestartDde
        /// check it so they unregister before registering again.
        /// </summary>
        internal static bool Registered;

        /// <summary>
        /// Probe that returns "$true" when a conversation with service parameters[0] can be opened
        /// and "$false" when the connect fails; an empty string means DDEML setup or string-handle
        /// creation failed. parameters must hold at least one element, or the indexing throws.
        /// </summary>
        internal static string IsDde(List<string> parameters)
        {
            int ddeInstance = 0;

            try
            {
                // Each call opens its own client instance, separate from the server's instanceId,
                // so probing never touches the registration; the client callback ignores every
                // notification.
                NativeMethods.DdeInitialize(ref ddeInstance, _pfnClientCallback, 0x00000010, 0);
            }
            catch (Exception ex)
            {
                Tools.SDebug("DdeInitialize: " + ex.Message);
                return string.Empty;
            }

            // DdeInitialize fills ddeInstance through ref; if the value is still zero, the
            // instance was not created.
            if (ddeInstance == 0)
            {
                Tools.SDebug("DdeInitialize: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                return string.Empty;
            }

            // The service name becomes a DDE string handle using code page value 1200, the same
            // value the file passes for every string handle.
            IntPtr service = NativeMethods.DdeCreateStringHandleW(ddeInstance, parameters[0], 1200);
            if (service == IntPtr.Zero)
            {
                NativeMethods.DdeUninitialize(ddeInstance);
                return string.Empty;
            }

            // The topic is a literal string of two double-quote characters, not a value taken from
            // parameters.
            IntPtr topic = NativeMethods.DdeCreateStringHandleW(ddeInstance, "\"\"", 1200);
            if (topic == IntPtr.Zero)
            {
                NativeMethods.DdeFreeStringHandle(ddeInstance, service);
                NativeMethods.DdeUninitialize(ddeInstance);
                return string.Empty;
            }

            // Connects with no context structure; a zero handle means no server answered for this
            // service and topic pair, and that is the only path that returns "$false".
            IntPtr hServer = NativeMethods.DdeConnect(ddeInstance, service, topic, IntPtr.Zero);
            if (hServer == IntPtr.Zero)
            {
                NativeMethods.DdeFreeStringHandle(ddeInstance, topic);
                NativeMethods.DdeFreeStringHandle(ddeInstance, service);
                NativeMethods.DdeUninitialize(ddeInstance);
                return "$false";
            }

            // The string handles are no longer needed once the conversation exists, so they are
            // freed before disconnecting.
            NativeMethods.DdeFreeStringHandle(ddeInstance, topic);
            NativeMethods.DdeFreeStringHandle(ddeInstance, service);

            NativeMethods.DdeDisconnect(hServer);
            // Pumps window messages between disconnecting and uninitializing, so the messages the
            // disconnect posts are processed on this thread first; every teardown path in the file
            // uses this same order.
            Application.DoEvents();
            NativeMethods.DdeUninitialize(ddeInstance);

            return "$true";
        }

        /// <summary>
        /// Requests one item from a server and returns its text. parameters holds the service at 0
        /// and the topic at 1, with an optional item at 2 and an optional timeout in seconds at 3.
        /// Any failure is logged and returns an empty string.
        /// </summary>
        internal static string DdeIdent(List<string> parameters)
        {
            // Converts seconds to milliseconds: a fourth parameter of "5" gives 5000, and without
            // one the timeout is 1 * 1000 = 1000.
            int timeout = (parameters.Count > 3 ? parameters[3].ToInt(1) : 1) * 1000;
            int ddeInstance = 0;

            try
            {
                NativeMethods.DdeInitialize(ref ddeInstance, _pfnClientCallback, 0x00000010, 0);
            }
            catch (Exception ex)
            {
                Tools.SDebug("DdeInitialize: " + ex.Message);
                return string.Empty;
            }

            if (ddeInstance == 0)
            {
                Tools.SDebug("DdeInitialize: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                return string.Empty;
            }

            IntPtr service = NativeMethods.DdeCreateStringHandleW(ddeInstance, parameters[0], 1200);
            if (service == IntPtr.Zero)
            {
                Tools.SDebug("DdeCreateStringHandle1: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                NativeMethods.DdeUninitialize(ddeInstance);
                return string.Empty;
            }

            IntPtr topic = NativeMethods.DdeCreateStringHandleW(ddeInstance, parameters[1], 1200);
            if (topic == IntPtr.Zero)
            {
                Tools.SDebug("DdeCreateStringHandle2: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                NativeMethods.DdeUninitialize(ddeInstance);
                return string.Empty;
            }

            IntPtr hServer = NativeMethods.DdeConnect(ddeInstance, service, topic, IntPtr.Zero);
            if (hServer == IntPtr.Zero)
            {
                Tools.SDebug("DdeConnect: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                NativeMethods.DdeFreeStringHandle(ddeInstance, topic);
                NativeMethods.DdeFreeStringHandle(ddeInstance, service);
                NativeMethods.DdeUninitialize(ddeInstance);
                return string.Empty;
            }

            NativeMethods.DdeFreeStringHandle(ddeInstance, topic);
            NativeMethods.DdeFreeStringHandle(ddeInstance, service);

            // With no third parameter, the item name is the same two-double-quote literal that
            // IsDde uses as its topic.
            string param = (parameters.Count > 2 ? parameters[2] : "\"\"");

            IntPtr item = NativeMethods.DdeCreateStringHandleW(ddeInstance, param, 1200);
            if (item == IntPtr.Zero)
            {
                Tools.SDebug("DdeCreateStringHandleW: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                NativeMethods.DdeDisconnect(hServer);
                Application.DoEvents();
                NativeMethods.DdeUninitialize(ddeInstance);
                return string.Empty;
            }

            int result = 0;
            // Runs a synchronous XTYP_REQUEST that waits up to timeout milliseconds, passing
            // format value 13 as it stands; a zero handle means no data came back.
            IntPtr hResult = NativeMethods.DdeClientTransaction(IntPtr.Zero, 0, hServer, item, 13, (int)NativeMethods.TransactionTypes.XTYP_REQUEST, timeout, ref result);

            string content = string.Empty;
            if (hResult == IntPtr.Zero)
            {
                Tools.SDebug("DdeClientTransaction: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
            }
            else
            {
                // Two-pass read: the first DdeGetData call with a null buffer returns the size,
                // and the second copies the bytes. These are decoded as UTF-16, then trailing
                // nulls and whitespace are trimmed, so the bytes of "abc\0" yield "abc".
                byte[] data = new byte[NativeMethods.DdeGetData(hResult, null, 0, 0)];
                NativeMethods.DdeGetData(hResult, data, data.Length, 0);
                content = Encoding.Unicode.GetString(data).Trim('\0').Trim();
            }

            // Runs whether or not the request returned data: the reply handle, then the item
            // handle, then disconnect, message pump and uninitialize.
            NativeMethods.DdeFreeDataHandle(hResult);
            NativeMethods.DdeFreeStringHandle(ddeInstance, item);
            NativeMethods.DdeDisconnect(hServer);
            Application.DoEvents();
            NativeMethods.DdeUninitialize(ddeInstance);

            return content;
        }

        /// <summary>
        /// Handles the server on/off command. param[1] "on", with an optional new name in param[2],
        /// or "off" changes the state; any other value only reports it. param[0] is never read, and
        /// quiet suppresses the status message to window.
        /// </summary>
        internal static void DdeServerCmd(string[] param, bool quiet, string window)
        {
            if (param.Length > 1)
            {
                if (Strings.Compare(param[1], "on", true))
                {
                    // A name given with "on" replaces DdeName before both settings are saved, and
                    // RegisterDde then drops any old registration and registers under the new
                    // name.
                    if (param.Length > 2)
                        DdeName = param[2];

                    DdeServer = true;

                    Files.SaveConfig("Dde", "DdeName", DdeName);
                    Files.SaveConfig("Dde", "DdeServer", DdeServer.ToString());
                    RegisterDde();
                }
                else if (Strings.Compare(param[1], "off", true))
                {
                    // "off" saves DdeName unchanged next to the flag, so the name is kept for the
                    // next "on".
                    DdeServer = false;

                    Files.SaveConfig("Dde", "DdeName", DdeName);
                    Files.SaveConfig("Dde", "DdeServer", DdeServer.ToString());
                    UnRegisterDde();
                }
            }

            if (!quiet)
            {
                if (!DdeServer)
                    Scripting.ClientMessage("DDE Server is off", window);
                else
                    Scripting.ClientMessage("DDE Server is on (" + DdeName + ")", window);
            }
        }

        /// <summary>
        /// Sends one DDE transaction from a script. The tokens are split again with quotes
        /// respected, and the first token is skipped. After an optional flag token come the
        /// service, the topic, an optional item and, for a poke, the remaining tokens as data. Only
        /// missing parameters produce a script error; DDEML failures are only logged through
        /// Tools.SDebug.
        /// </summary>
        internal static void DdeCmd(string[] param, Script script, int line)
        {
            List<string> parms = Strings.SplitQuotes(String.Join(" ", param), true);
            int start = 1;
            // Poke is the default when no flag token is given.
            int transType = (int)NativeMethods.TransactionTypes.XTYP_POKE;

            // Each letter of a flag token is scanned: 'r' selects request, 'e' selects execute,
            // and other letters are ignored. A later letter overrides an earlier one, so "-re"
            // means execute and "-er" means request.
            if (start < parms.Count && !string.IsNullOrEmpty(parms[start]) && parms[start][0] == '-')
            {
                for (int i=0;i<parms[start].Length;i++)
                {
                    switch (parms[start][i])
                    {
                        case 'r':
                            transType = (int)NativeMethods.TransactionTypes.XTYP_REQUEST;
                            break;
                        case 'e':
                            transType = (int)NativeMethods.TransactionTypes.XTYP_EXECUTE;
                            break;
                    }
                }
                start++;
            }

            // Service and topic are both required: for the tokens [cmd, "-r", svc], start is 2 and
            // 2 + 2 > 3, so the error is shown.
            if (start + 2 > parms.Count)
            {
                Scripting.ShowScriptError(script, "/dde: " + Language.InsufficientParameters, line);
                return;
            }

            string service = parms[start++];
            string topic = parms[start++];
            string item = string.Empty;
            if (start < parms.Count)
            {
                item = parms[start++];
            }

            // The remaining tokens are joined with spaces and trimmed, then a nul is appended:
            // [cmd, svc, topic, item, hello, world] gives "hello world\0". With nothing left, the
            // join is empty and data is just "\0".
            string data = String.Join(" ", parms.ToArray(), start, parms.Count - start).Trim() + '\0';
            // For request and execute the payload is the item token itself. An empty item leaves
            // data empty, and the method returns silently. A poke's data always ends in '\0', so
            // this check never stops a poke.
            if (transType != (int)NativeMethods.TransactionTypes.XTYP_POKE)
            {
                data = item;
            }

            if (string.IsNullOrEmpty(data))
                return;

            int ddeInstance = 0;
            try
            {
                // A private client instance, as in IsDde, so the server registration is not
                // involved.
                NativeMethods.DdeInitialize(ref ddeInstance, _pfnClientCallback, 0x00000010, 0);
            }
            catch (Exception ex)
            {
                Tools.SDebug("DdeInitialize: " + ex.Message);
                return;
            }

            if (ddeInstance == 0)
            {
                Tools.SDebug("DdeInitialize: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                return;
            }

            IntPtr ddeServer = NativeMethods.DdeCreateStringHandleW(ddeInstance, service, 1200);
            if (ddeServer == IntPtr.Zero)
            {
                Tools.SDebug("DdeCreateStringHandle1: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                NativeMethods.DdeUninitialize(ddeInstance);
                return;
            }

            IntPtr ddeTopic = NativeMethods.DdeCreateStringHandleW(ddeInstance, topic, 1200);
            if (ddeTopic == IntPtr.Zero)
            {
                Tools.SDebug("DdeCreateStringHandle2: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                NativeMethods.DdeUninitialize(ddeInstance);
                return;
            }

            IntPtr ddeConversation = NativeMethods.DdeConnect(ddeInstance, ddeServer, ddeTopic, IntPtr.Zero);
            if (ddeConversation == IntPtr.Zero)
            {
                Tools.SDebug("DdeConnect: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                NativeMethods.DdeUninitialize(ddeInstance);
                return;
            }

            // Both name handles are freed as soon as the conversation exists; the later branches
            // create their own item handle when needed.
            NativeMethods.DdeFreeStringHandle(ddeInstance, ddeTopic);
            NativeMethods.DdeFreeStringHandle(ddeInstance, ddeServer);

            switch (transType)
            {
                case (int)NativeMethods.TransactionTypes.XTYP_EXECUTE:
                    {
                        // Execute sends the item text as the command string with one more nul
                        // appended, encoded with Enc, and with no item handle.
                        byte[] ddeData = Enc.GetBytes(data + '\0');

                        int result = 0;
                        IntPtr status = NativeMethods.DdeClientTransaction(ddeData, ddeData.Length, ddeConversation, IntPtr.Zero, (int)NativeMethods.ClipboardFormats.CF_TEXT, (int)NativeMethods.TransactionTypes.XTYP_EXECUTE, DdeDelay, ref result);
                        if (status == IntPtr.Zero)
                        {
                            Tools.SDebug("DdeClientTransaction XTYP_EXECUTE: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                            NativeMethods.DdeDisconnect(ddeConversation);
                            Application.DoEvents();
                            NativeMethods.DdeUninitialize(ddeInstance);
                            return;
                        }

                        // A successful synchronous transaction returns a handle that is freed at
                        // once.
                        NativeMethods.DdeFreeDataHandle(status);
                        break;
                    }

                case (int)NativeMethods.TransactionTypes.XTYP_POKE:
                    {
                        IntPtr ddeItem = NativeMethods.DdeCreateStringHandleW(ddeInstance, item, 1200);
                        if (ddeItem == IntPtr.Zero)
                        {
                            Tools.SDebug("DdeCreateStringHandleW: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                            NativeMethods.DdeDisconnect(ddeConversation);
                            Application.DoEvents();
                            NativeMethods.DdeUninitialize(ddeInstance);
                            return;
                        }

                        byte[] ddeData = Enc.GetBytes(data);

                        // Wraps the poke bytes in a DDE data handle tied to the item and to
                        // CF_TEXT.
                        IntPtr ddeDataHandle = NativeMethods.DdeCreateDataHandle(ddeInstance, ddeData, ddeData.Length, 0, ddeItem, (int)NativeMethods.ClipboardFormats.CF_TEXT, 0);
                        if (ddeDataHandle == IntPtr.Zero)
                        {
                            Tools.SDebug("DdeCreateDataHandle: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                            NativeMethods.DdeFreeStringHandle(ddeInstance, ddeItem);
                            NativeMethods.DdeDisconnect(ddeConversation);
                            Application.DoEvents();
                            NativeMethods.DdeUninitialize(ddeInstance);
                            return;
                        }

                        int result = 0;
                        // A length of -1 tells DdeClientTransaction that the first argument is a
                        // data handle and not a byte buffer.
                        IntPtr status = NativeMethods.DdeClientTransaction(ddeDataHandle, -1, ddeConversation, ddeItem, (int)NativeMethods.ClipboardFormats.CF_TEXT, (int)NativeMethods.TransactionTypes.XTYP_POKE, DdeDelay, ref result);
                        if (status == IntPtr.Zero)
                        {
                            Tools.SDebug("DdeClientTransaction XTYP_POKE: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                            NativeMethods.DdeFreeDataHandle(ddeDataHandle);
                            NativeMethods.DdeFreeStringHandle(ddeInstance, ddeItem);
                            NativeMethods.DdeDisconnect(ddeConversation);
                            Application.DoEvents();
                            NativeMethods.DdeUninitialize(ddeInstance);
                            return;
                        }

                        // On success, the result handle, the poked data handle and the item handle
                        // are all freed before the common teardown.
                        NativeMethods.DdeFreeDataHandle(status);
                        NativeMethods.DdeFreeDataHandle(ddeDataHandle);
                        NativeMethods.DdeFreeStringHandle(ddeInstance, ddeItem);
                    }
                    break;

                case (int)NativeMethods.TransactionTypes.XTYP_REQUEST:
                    {
                        IntPtr ddeItem = NativeMethods.DdeCreateStringHandleW(ddeInstance, item, 1200);
                        if (ddeItem == IntPtr.Zero)
                        {
                            Tools.SDebug("DdeCreateStringHandleW: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                            NativeMethods.DdeDisconnect(ddeConversation);
                            Application.DoEvents();
                            NativeMethods.DdeUninitialize(ddeInstance);
                            return;
                        }

                        int result = 0;
                        IntPtr status = NativeMethods.DdeClientTransaction(IntPtr.Zero, 0, ddeConversation, ddeItem, (int)NativeMethods.ClipboardFormats.CF_TEXT, (int)NativeMethods.TransactionTypes.XTYP_REQUEST, DdeDelay, ref result);
                        if (status == IntPtr.Zero)
                        {
                            Tools.SDebug("DdeClientTransaction: " + NativeMethods.DdeGetLastError(ddeInstance).ToString());
                            NativeMethods.DdeFreeStringHandle(ddeInstance, ddeItem);
                            NativeMethods.DdeDisconnect(ddeConversation);
                            Application.DoEvents();
                            NativeMethods.DdeUninitialize(ddeInstance);
                            return;
                        }

                        // The reply is read with the same two-pass DdeGetData pattern as in
                        // DdeIdent.
                        byte[] returnData = new byte[NativeMethods.DdeGetData(status, null, 0, 0)];
                        NativeMethods.DdeGetData(status, returnData, returnData.Length, 0);

                        NativeMethods.DdeFreeDataHandle(status);
                        NativeMethods.DdeFreeStringHandle(ddeInstance, ddeItem);
                    }
                    break;
            }

            // Every earlier failure returns after its own cleanup, so both handles are non-zero
            // when control reaches this point.
            if (ddeConversation != IntPtr.Zero)
            {
                NativeMethods.DdeDisconnect(ddeConversation);
                Application.DoEvents();
            }

            if (ddeInstance != 0)
                NativeMethods.DdeUninitialize(ddeInstance);
        }

        /// <summary>
        /// The delegates live in static readonly fields so they stay reachable for as long as the
        /// class does. Native DDEML keeps only the function pointer, and a delegate collected by
        /// the garbage collector could not be called back. _pfnCallback serves the registered
        /// server, and _pfnClientCallback serves the short-lived client instances.
        /// </summary>
        private static readonly NativeMethods.DdeDelegate _pfnCallback = new NativeMethods.DdeDelegate(OnDdeCallback);
        private static readonly NativeMethods.DdeDelegate _pfnClientCallback = new NativeMethods.DdeDelegate(OnDdeClientCallback);

        /// <summary>
        /// Applies changed settings: drops the current registration, then registers again only when
        /// DdeServer is true.
        /// </summary>
        internal static void RestartDde()
        {
            if (Registered)
                UnRegisterDde();

            if (DdeServer)
                RegisterDde();
        }

        /// <summary>
        /// Unregisters the service, frees the name handle and uninitializes the server instance.
        /// Any exception is swallowed, and the fields are always reset, so a later RegisterDde
        /// starts from a clean state.
        /// </summary>
        internal static void UnRegisterDde()
        {
            try
            {
                NativeMethods.DdeNameService(instanceId, ddeNameHandle, IntPtr.Zero, (int)NativeMethods.ServiceTypes.DNS_UNREGISTER);
                NativeMethods.DdeFreeStringHandle(instanceId, ddeNameHandle);
                NativeMethods.DdeUninitialize(instanceId);
            }
            catch
            {
            }

            instanceId = 0;
            ddeNameHandle = IntPtr.Zero;
            Registered = false;
        }

        /// <summary>
        /// Registers DdeName as a DDE service, removing any existing registration first. Each
        /// failure is logged and returns early, and Registered becomes true only when every step
        /// succeeds.
        /// </summary>
        internal static void RegisterDde()
        {
            if (Registered)
                UnRegisterDde();

            try
            {
                // Unlike the client calls, this instance uses the server callback and flags value
                // 0; instanceId is filled through ref.
                NativeMethods.DdeInitialize(ref instanceId, _pfnCallback, 0, 0);
            }
            catch (Exception ex)
            {
                Tools.SDebug("DdeInitialize: " + ex.Message);
                return;
            }

            if (instanceId == 0)
            {
                // No instance exists yet, so the error comes from Marshal.GetLastWin32Error
                // instead of DdeGetLastError.
                Tools.SDebug("DdeInitialize: " + Marshal.GetLastWin32Error().ToString());
                return;
            }

            ddeNameHandle = NativeMethods.DdeCreateStringHandleW(instanceId, DdeName, 1200);
            if (ddeNameHandle == IntPtr.Zero)
            {
                Tools.SDebug("DdeCreateStringHandleW: " + NativeMethods.DdeGetLastError(instanceId).ToString());
                return;
            }

            // A zero return from DdeNameService means the name was not registered.
            if (NativeMethods.DdeNameService(instanceId, ddeNameHandle, IntPtr.Zero, (int)NativeMethods.ServiceTypes.DNS_REGISTER) == IntPtr.Zero)
            {
                Tools.SDebug("DdeNameService: " + NativeMethods.DdeGetLastError(instanceId).ToString());
                NativeMethods.DdeFreeStringHandle(instanceId, ddeNameHandle);
                return;
            }

            // The name handle is freed on success as well, right before the registration is marked
            // done.
            NativeMethods.DdeFreeStringHandle(instanceId, ddeNameHandle);
            Registered = true;
        }

        /// <summary>
        /// Server callback that DDEML calls for the instance created in RegisterDde. type is the
        /// transaction type, fmt the clipboard format, sz1 the topic handle, sz2 the item handle
        /// and data the incoming data handle. The returned value goes back to DDEML, and its
        /// meaning depends on type.
        /// </summary>
        private static IntPtr OnDdeCallback(int type, int fmt, IntPtr conv, IntPtr sz1, IntPtr sz2, IntPtr data, IntPtr data1, IntPtr data2)
        {
            IntPtr ddeReturn;

            switch (type)
            {
                case (int)NativeMethods.TransactionTypes.XTYP_CONNECT:
                    {
                        // Returning non-zero accepts every connection, whatever topic is asked
                        // for.
                        ddeReturn = new IntPtr(1);
                    }
                    break;

                case (int)NativeMethods.TransactionTypes.XTYP_CONNECT_CONFIRM:
                    {
                        // Reads the topic name into a buffer limited to 255 characters; the
                        // connection needs no reply, so the callback returns zero.
                        StringBuilder ssz = new StringBuilder(255);
                        NativeMethods.DdeQueryStringW(instanceId, sz1, ssz, ssz.Capacity, 1200);
                        ddeReturn = IntPtr.Zero;
                    }
                    break;

                case (int)NativeMethods.TransactionTypes.XTYP_DISCONNECT:
                    {
                        ddeReturn = IntPtr.Zero;
                    }
                    break;

                case (int)NativeMethods.TransactionTypes.XTYP_EXECUTE:
                case (int)NativeMethods.TransactionTypes.XTYP_POKE:
                    {
                        // Execute and poke share one path: the topic comes from sz1, and only its
                        // first 255 characters fit the buffer.
                        StringBuilder ssz = new StringBuilder(255);
                        NativeMethods.DdeQueryStringW(instanceId, sz1, ssz, ssz.Capacity, 1200);
                        string topic = ssz.ToString().Trim();

                        // get content
                        byte[] returnData = new byte[NativeMethods.DdeGetData(data, null, 0, 0)];
                        NativeMethods.DdeGetData(data, returnData, returnData.Length, 0);
                        // CF_TEXT data is decoded with Enc and any other format as UTF-16; leading
                        // and trailing CR, LF and nul characters are removed.
                        string content = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetString(returnData).Trim('\r', '\n', '\0');

                        // Topic "command": the text runs as if typed, in the server window of the
                        // selected window, or in the selected window itself when it has no server.
                        // The transaction is acknowledged with DDE_FACK.
                        if (Strings.Compare(topic, "command", true))
                        {
                            FormWindow window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                            if (window != null && window.Server != null)
                                window = WindowControl.GetFormWindow(window.Server.Name);

                            EventHandlers.InputEnter.Enter(window, content, new string[] { content }, false, false);
                            ddeReturn = new IntPtr((int)NativeMethods.DdeResult.DDE_FACK);
                        }
                        else if (Strings.Compare(topic, "connect", true) && !string.IsNullOrEmpty(content))
                        {
                            // Builds a server command from "host,port,channel": "host,6667,#room"
                            // becomes "/server -m host 6667 -j #room", and "host" alone becomes
                            // "/server -m host". Split always returns at least one element, so the
                            // guard always holds; fields past the third are ignored.
                            string[] split = content.Split(',');
                            if (split.Length > 0)
                            {
                                content = "/server -m " + split[0];
                                if (split.Length > 1)
                                {
                                    content += " " + split[1];
                                    if (split.Length > 2)
                                    {
                                        content += " -j " + split[2];
                                    }
                                }

                                FormWindow window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                                if (window != null && window.Server != null)
                                    window = WindowControl.GetFormWindow(window.Server.Name);

                                EventHandlers.InputEnter.Enter(window, content, new string[] { content }, false, false);
                            }
                            ddeReturn = new IntPtr((int)NativeMethods.DdeResult.DDE_FACK);
                        }
                        else
                            ddeReturn = new IntPtr(1);
                    }
                    break;

                case (int)NativeMethods.TransactionTypes.XTYP_REQUEST:
                    {
                        // Request handling: the sz1 topic selects what is reported, and the
                        // untrimmed sz2 item serves as the expression or channel name. Each answer
                        // is encoded for fmt with a trailing nul, then wrapped in a data handle on
                        // instanceId bound to sz2 and fmt, and that handle is returned to DDEML.
                        StringBuilder ssz1 = new StringBuilder(255);
                        NativeMethods.DdeQueryStringW(instanceId, sz1, ssz1, ssz1.Capacity, 1200);
                        string topic = ssz1.ToString().Trim();

                        StringBuilder ssz2 = new StringBuilder(255);
                        NativeMethods.DdeQueryStringW(instanceId, sz2, ssz2, ssz2.Capacity, 1200);
                        string item = ssz2.ToString();

                        FormWindow window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                        if (Strings.Compare(topic, "evaluate", true))
                        {
                            // Topic "evaluate": a throwaway Script with an empty core is bound to
                            // the selected window's name, server and channel, so identifiers in
                            // item resolve in that context; the result gets a trailing nul.
                            Script script = new Script(new CoreScript(string.Empty));
                            if (window != null)
                            {
                                script.Window = window.Name;
                                script.Server = window.Server;
                                script.Channel = WindowControl.GetChannel(window);
                            }

                            List<StringToken> tokens = MetaIdentifiers.ParseIdentifiers(item, false, false, null, 1, false);
                            string content = Scripting.ExecuteIdentifiersWrapper(script, 1, tokens) + '\0';
                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content);

                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "connected", true))
                        {
                            // Reports "not connected" unless the selected window has a server.
                            // IsConnected is checked before IsConnecting, so a connected server
                            // always reports "connected".
                            string content = "not connected";

                            if (window != null && window.Server != null)
                            {
                                if (window.Server.IsConnected)
                                    content = "connected";
                                else if (window.Server.IsConnecting)
                                    content = "connecting";
                            }

                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "exename", true))
                        {
                            string content = Application.ExecutablePath;
                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "version", true))
                        {
                            string content = "4.5";
                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "inifile", true))
                        {
                            string content = Files.Combine(Program.ConfDir, "config.ini");
                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "nickname", true))
                        {
                            string content = string.Empty;

                            if (window != null && window.Server != null)
                            {
                                content = window.Server.Nick;
                            }

                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "server", true))
                        {
                            // The host is reported only while the server is connected or
                            // connecting, but the port below is reported whenever a server exists.
                            string content = (window != null && window.Server != null && (window.Server.IsConnected || window.Server.IsConnecting) ? window.Server.HostFromServ : string.Empty);
                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "port", true))
                        {
                            string content = (window != null && window.Server != null ? window.Server.Port.ToString() : string.Empty);
                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "channels", true))
                        {
                            // Lists channel windows of every server, separated by spaces, with the
                            // selected one prefixed by '*', as in "#a *#b"; the Trim removes the
                            // last space.
                            StringBuilder sb = new StringBuilder();
                            foreach (FormWindow foundWindow in WindowControl.Windows)
                            {
                                if (foundWindow.WindowType == Enums.WindowType.Channel)
                                {
                                    if (Strings.Compare(foundWindow.Name, WindowControl.SelectedWindow, true))
                                        sb.Append('*');
                                    sb.Append(foundWindow.WindowName);
                                    sb.Append(' ');
                                }
                            }

                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(sb.ToString().Trim() + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else if (Strings.Compare(topic, "users", true))
                        {
                            string content = string.Empty;
                            // item names a channel key on the selected window's server, and its
                            // user keys are joined with spaces; an unknown channel or no server
                            // gives an empty string.
                            if (window != null && window.Server != null && window.Server.Channels.ContainsKey(item))
                            {
                                string[] users = new string[window.Server.Channels[item].Users.Count];
                                window.Server.Channels[item].Users.Keys.CopyTo(users, 0);
                                content = String.Join(" ", users);
                            }

                            byte[] returnData = (fmt == (int)NativeMethods.ClipboardFormats.CF_TEXT ? Enc : Encoding.Unicode).GetBytes(content + '\0');
                            ddeReturn = NativeMethods.DdeCreateDataHandle(instanceId, returnData, returnData.Length, 0, sz2, fmt, 0);
                        }
                        else
                        {
                            // An unknown request topic returns zero, so no data handle is created.
                            ddeReturn = IntPtr.Zero;
                        }
                    }
                    break;

                default:
                    // Every other transaction type gets zero.
                    ddeReturn = IntPtr.Zero;
                    break;
            }
            return ddeReturn;
        }

        /// <summary>
        /// Callback for the client instances; it returns zero for every notification, because those
        /// instances only run synchronous transactions.
        /// </summary>
        private static IntPtr OnDdeClientCallback(int type, int fmt, IntPtr conv, IntPtr sz1, IntPtr sz2, IntPtr data, IntPtr data1, IntPtr data2)
        {
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Computes integer powers of a decimal by square-and-multiply instead of converting to double.
    /// </summary>
    static class DecimalPow
    {
        private const uint _LOOPS = 10;
        public static decimal Pow(decimal x, uint y)
        {
            // Shortcut for y = 1; y = 0 falls through, no bit is set, and the method returns 1.
            if (y == 1) return x;

            decimal ret = 1;

            // The 32 bits of y come from its four bytes; on a little-endian machine, BitArray
            // index 31 is the most significant bit.
            System.Collections.BitArray bitArr = new System.Collections.BitArray(BitConverter.GetBytes(y));

            // Scans from the most significant bit down, squaring at each step and multiplying by x
            // when the bit is set. For y = 5 (101), the leading zeros keep ret at 1, bit 2 gives
            // x, bit 1 gives x², and bit 0 gives x⁴·x = x⁵. A decimal overflow throws
            // OverflowException.
            for (int a = (bitArr.Count - 1); a >= 0; a--)
            {
                ret *= ret;

                if (bitArr[a]) ret *= x;
            }

            return ret;
        }
    }
}
