/*
 * Keeps a process-wide, case-insensitive table of COM objects opened by scripts and implements the
 * script commands and identifiers that register COM servers, open, list and close objects, and
 * call their members through late binding. ComOpen creates an instance from a ProgID and files it
 * under a script-chosen name. Com and ComVal read that table, while ComCall turns the script's
 * type/value parameters into a typed argument list and hands it to ExecuteCom, which invokes the
 * member and stores the converted return value and any error text on the object's ComClass entry.
 * A $comcall runs ExecuteCom on a background thread and returns at once; when the call succeeds it
 * then runs the given alias on the main form's thread. ComError and each entry's Result, Error,
 * ErrorText and bytearr are cleared before a call, so they describe the latest call.
 */
using System;

namespace ZensaLix.IRC.Scripting.Classes
{
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Options;
    using Utils;

    /// <summary>
    /// Every member is static, so all scripts share one object table and one ComError value for the
    /// whole process.
    /// </summary>
    internal static class ComObjects
    {

        /// <summary>
        /// Open objects keyed by script-chosen name, ignoring case. ExecuteCom also adds entries
        /// for a $comcall, through the UI thread.
        /// </summary>
        private static readonly Dictionary<string, ComClass> Objects = new Dictionary<string, ComClass>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// One table entry: the live object plus the outcome of the most recent call made through
        /// it. Entries created from a call's returned object set Dispatch or Unknown instead of
        /// ProgId, so ProgId stays null for them.
        /// </summary>
        private sealed class ComClass
        {
            /// <summary>
            /// The object returned by Activator.CreateInstance or by a member call; every
            /// InvokeMember in this class targets this reference.
            /// </summary>
            internal object ComObject;
            /// <summary>
            /// The ProgID given to /comopen, reported by the .progid property of $com.
            /// </summary>
            internal string ProgId;
            /// <summary>
            /// Text form of the last return value as built by ExecuteCom; it stays empty when the
            /// call returned null, returned a type not in ExecuteCom's list, or threw.
            /// </summary>
            internal string Result;
            /// <summary>
            /// COMException.ErrorCode as decimal text, "1" for any other exception, and empty after
            /// a call that did not throw.
            /// </summary>
            internal string Error;
            /// <summary>
            /// The exception message that goes with Error, read through the .errortext property.
            /// </summary>
            internal string ErrorText;
            /// <summary>
            /// True only for entries registered from a return value through a "dispatch*" argument.
            /// </summary>
            internal bool Dispatch;
            /// <summary>
            /// True only for entries registered from a return value through an "unknown*" argument.
            /// </summary>
            internal bool Unknown;
            /// <summary>
            /// Values of by-reference arguments, stored by ComCall under the name written after the
            /// type word. Each holds the value placed in the argument list before the call, and
            /// $com(name, varname) reads it back.
            /// </summary>
            internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Raw bytes of the last byte array result, reset to null before every call.
            /// </summary>
            internal byte[] bytearr;
        }

        /// <summary>
        /// Set to 0 at the start of ComOpen, ComVal and ComCall and to 1 when they or ExecuteCom
        /// catch an exception. It is shared by all objects, so it reflects whichever operation ran
        /// last.
        /// </summary>
        internal static int ComError;

        /// <summary>
        /// Loads a DLL and calls its DllRegisterServer export, or DllUnregisterServer when a
        /// leading switch contains 'u'. param[0] is the command word, so arguments start at index
        /// 1. For example "/comreg -u my.dll" gives unreg = true and component "my.dll". Failure is
        /// reported even when quiet is set.
        /// </summary>
        internal static void ComReg(string[] param, bool quiet, Script script, int line)
        {
            // x is the index of the first argument after the command word, and it moves past the
            // switch when one is present.
            var x = 1;
            var unreg = false;
            string component;

            // Only a first argument beginning with '-' is read as switches; letters other than 'u'
            // are accepted and have no effect.
            if ((x < param.Length) && !string.IsNullOrEmpty(param[x]) && param[x][0] == '-')
            {
                for (var y = 0; y < param[x].Length; y++)
                {
                    if (param[x][y] == 'u')
                        unreg = true;
                }
                x++;
            }

            // The remaining arguments are joined with single spaces, so a path split across
            // several params is rebuilt, e.g. {"/comreg", "C:\My", "Lib.dll"} gives "C:\My
            // Lib.dll". With only a switch given, the count is 0 and Join returns an empty string.
            component = string.Join(" ", param, x, param.Length - x);

            if (string.IsNullOrEmpty(component))
            {
                Scripting.ShowScriptError(script, "/comreg: " + Language.InsufficientParameters, line);
                return;
            }

            var success = false;
            var lib = IntPtr.Zero;

            try
            {
                // Files.FindPath resolves the name before loading. LoadLibrary returns IntPtr.Zero
                // when the module cannot be loaded, which leaves success false and leads to the
                // error message below.
                lib = NativeMethods.LoadLibrary(Files.FindPath(component));
                if (lib != IntPtr.Zero)
                {
                    // A missing export gives IntPtr.Zero, which also counts as failure.
                    var ptr = NativeMethods.GetProcAddress(lib, unreg ? "DllUnregisterServer" : "DllRegisterServer");

                    if (ptr != IntPtr.Zero)
                    {
                        // The export is wrapped in the DllRegUnRegAPI delegate and called. A
                        // return value of 0 counts as success, and any other value counts as
                        // failure.
                        var result = ((NativeMethods.DllRegUnRegAPI)Marshal.GetDelegateForFunctionPointer(ptr, typeof(NativeMethods.DllRegUnRegAPI))).Invoke();
                        success = (result == 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions go only to the debug log; the script sees the generic "unable to
                // register" message below.
                Tools.SDebug("/comreg: " + e.Message);
            }

            // This runs after the try block, which catches every Exception, so the module is
            // released on every path, including after an exception.
            NativeMethods.FreeLibrary(lib);
            
            // Failure ignores quiet, so a script always learns that registration did not happen.
            if (!success)
            {
                if (!unreg)
                    Scripting.ShowScriptError(script, "/comreg: " + string.Format(Language.UnableToRegisterCom0, component), line);
                else
                    Scripting.ShowScriptError(script, "/comreg: " + string.Format(Language.UnableToUnregisterCom0, component), line);
                return;
            }

            // The success message goes through ShowScriptError too, but only when quiet is false.
            if (!quiet)
            {
                if (!unreg)
                    Scripting.ShowScriptError(script, "/comreg: " + string.Format(Language.RegisteredCom0, component), line);
                else
                    Scripting.ShowScriptError(script, "/comreg: " + string.Format(Language.UnregisteredCom0, component), line);
            }
        }

        /// <summary>
        /// Prints a header and then every open name, in the dictionary's enumeration order; Com
        /// uses the same order when it resolves a numeric index to a name.
        /// </summary>
        internal static void ComList(string window)
        {
            if (Objects.Count == 0)
            {
                Scripting.ClientMessage(Language.NoOpenComs, window, false, false);
                return;
            }

            Scripting.ClientMessage(string.Format("{0}:", Language.OpenComs), window, false, false);

            foreach (var id in Objects.Keys)
            {
                Scripting.ClientMessage(id, window, false, false);
            }
        }

        /// <summary>
        /// param[1] is the name to open under and param[2] the ProgID. A creation failure logs a
        /// debug line and sets ComError, but shows no script error, so scripts see that failure
        /// only through ComError.
        /// </summary>
        internal static void ComOpen(string[] param, string window, bool quiet, Script script, int line)
        {
            if (param.Length < 3)
            {
                Scripting.ShowScriptError(script, "/comopen: " + Language.InsufficientParameters, line);
                return;
            }

            // The table ignores case, so "Word" and "word" count as the same open name.
            if (Objects.ContainsKey(param[1]))
            {
                Scripting.ShowScriptError(script, "/comopen: " + string.Format(Language.Com0Alreadyopen, param[1]), line);
                return;
            }

            // Cleared first so a successful open leaves 0 even after an earlier failure.
            ComError = 0;
            var comobject = new ComClass { ProgId = param[2] };

            try
            {
                // Type.GetTypeFromProgID returns null for an unregistered ProgID.
                // Activator.CreateInstance then throws ArgumentNullException, which lands in the
                // catch below.
                var obj = Activator.CreateInstance(Type.GetTypeFromProgID(param[2]));
                comobject.ComObject = obj;
                // The entry is added only after creation succeeds, so a failed open leaves the
                // name free.
                Objects.Add(param[1], comobject);
                Scripting.ClientMessage(string.Format(Language.OpenedCom01, param[1], param[2]), window, false, quiet);
            }
            catch (Exception e)
            {
                ComError = 1;
                Tools.SDebug("ComError: " + e.Message);
            }
        }

        /// <summary>
        /// Removes the entry so the name can be opened again. Entries registered from its return
        /// values live under their own names and stay open.
        /// </summary>
        internal static void ComClose(string[] param, string window, bool quiet, Script script, int line)
        {
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/comclose: " + Language.InsufficientParameters, line);
                return;
            }

            if (!Objects.ContainsKey(param[1]))
            {
                Scripting.ShowScriptError(script, "/comclose: " + string.Format(Language.NoSuchCom0Open, param[1]), line);
                return;
            }

            Objects.Remove(param[1]);
            Scripting.ClientMessage(string.Format(Language.ClosedCom0, param[1]), window, false, quiet);
        }

        /// <summary>
        /// parameters[0] is the open name, [1] an item index N, [2] a member name and [3] an
        /// optional &amp;binary variable. N = 0 returns the object's length or Count. N ≥ 1
        /// enumerates the object and reads the member from the Nth item, counting from 1, e.g.
        /// $comval(list,2,Name) reads Name from the second item.
        /// </summary>
        internal static string ComVal(List<string> parameters, Script script, int line, string property)
        {
            if (!Objects.ContainsKey(parameters[0]))
            {
                Scripting.ShowScriptError(script, "$comval: " + string.Format(Language.NoSuchCom0Open, parameters[0]), line);
                return string.Empty;
            }

            // Here result is the requested item index, not a return value.
            var result = Num.ToInt(parameters[1], 0);
            ComError = 0;
            // ComVal returns its value directly and never sets Result, so after it the .result
            // property reads empty; Error and ErrorText are cleared so they describe this call.
            Objects[parameters[0]].Result = string.Empty;
            Objects[parameters[0]].Error = string.Empty;
            Objects[parameters[0]].ErrorText = string.Empty;
            Objects[parameters[0]].bytearr = null;

            // Index 0 asks for the size of the object itself.
            if (result == 0)
            {
                try
                {
                    // A property named "length", matched in any case, is tried first; any failure
                    // moves on to "Count".
                    return Objects[parameters[0]].ComObject.GetType().InvokeMember("length",
                        BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, Objects[parameters[0]].ComObject, null).ToString();
                }
                catch
                {
                    // The first attempt's exception is discarded by the bare catch, so Error and
                    // ErrorText record only the failure of the Count attempt.
                    try
                    {
                        return Objects[parameters[0]].ComObject.GetType().InvokeMember("Count",
                        BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, Objects[parameters[0]].ComObject, null).ToString();
                    }
                    catch (COMException e)
                    {
                        Objects[parameters[0]].Error = e.ErrorCode.ToString();
                        Objects[parameters[0]].ErrorText = e.Message;
                        ComError = 1;
                        Tools.SDebug("$comval: " + e.Message);
                        // Returning "0" lets a script loop that is bounded by this count simply
                        // run zero times.
                        return "0";
                    }
                    catch (Exception e)
                    {
                        Objects[parameters[0]].Error = "1";
                        Objects[parameters[0]].ErrorText = e.Message;
                        ComError = 1;
                        Tools.SDebug("$comval: " + e.Message);
                        return "0";
                    }
                }
            }
            else
            {
                // An indexed read with no member name returns "0" without touching the object.
                if (parameters.Count < 3)
                    return "0";

                try
                {
                    var x = 0;
                    // The cast throws InvalidCastException when the object is not enumerable,
                    // which the generic catch records as Error "1". An index beyond the last item,
                    // or a negative one, ends the loop and reaches the empty-string return with no
                    // error set.
                    foreach (var obj2 in (System.Collections.IEnumerable)Objects[parameters[0]].ComObject)
                    {
                        x++;
                        if (x != result)
                            continue;

                        // InvokeMethod together with GetProperty lets the member be either an
                        // argument-less method or a property.
                        var val = obj2.GetType().InvokeMember(parameters[2],
                            BindingFlags.IgnoreCase | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, obj2, new object[] { });

                        // Bytes are copied only when a fourth argument starts with "&" and the
                        // caller asked for the .result property; otherwise the value's ToString is
                        // returned.
                        if ((parameters.Count > 3) && parameters[3].StartsWith("&", StringComparison.Ordinal) && Strings.Compare(property, ".result", true))
                        {
                            // Stays empty when val is null or of a type not listed below, which
                            // appends nothing and returns "0".
                            var array = new byte[0];

                            if (val != null)
                            {
                                // The same conversions as ExecuteCom. A double has ',' replaced by
                                // '.', so a culture that writes 3,5 yields "3.5"; bool becomes
                                // "$true" or "$false", and other numbers use the current culture's
                                // ToString.
                                if (val is double)
                                    array = System.Text.Encoding.UTF8.GetBytes(((double)val).ToString().Replace(',', '.'));
                                else if (val is UInt16)
                                    array = System.Text.Encoding.UTF8.GetBytes(((UInt16)val).ToString());
                                else if (val is Int16)
                                    array = System.Text.Encoding.UTF8.GetBytes(((Int16)val).ToString());
                                else if (val is UInt32)
                                    array = System.Text.Encoding.UTF8.GetBytes(((UInt32)val).ToString());
                                else if (val is Int32)
                                    array = System.Text.Encoding.UTF8.GetBytes(((Int32)val).ToString());
                                else if (val is bool)
                                    array = System.Text.Encoding.UTF8.GetBytes((bool)val ? "$true" : "$false");
                                else if (val is UInt64)
                                    array = System.Text.Encoding.UTF8.GetBytes(((UInt64)val).ToString());
                                else if (val is Int64)
                                    array = System.Text.Encoding.UTF8.GetBytes(((Int64)val).ToString());
                                else if (val is decimal)
                                    array = System.Text.Encoding.UTF8.GetBytes(((decimal)val).ToString());
                                else if (val is float)
                                    array = System.Text.Encoding.UTF8.GetBytes(((float)val).ToString());
                                else if (val is string)
                                    array = System.Text.Encoding.UTF8.GetBytes(val.ToString());
                                else if (val is IntPtr)
                                    array = System.Text.Encoding.UTF8.GetBytes(((IntPtr)val).ToString());
                                else if (val is char)
                                    array = System.Text.Encoding.UTF8.GetBytes(((Char)val).ToString());
                                else if (val is byte)
                                    array = System.Text.Encoding.UTF8.GetBytes(((Byte)val).ToString());
                                else if (val is Array)
                                    array = (byte[])val;
                            }

                            // Without a script there is nowhere to store the bytes, but the byte
                            // count is still returned.
                            if (script != null)
                            {
                                // The variable is created on first use. An existing variable is
                                // appended to, not replaced: one that holds 3 bytes and receives a
                                // 5-byte value ends up with 8 bytes, while this call returns "5".
                                if (!script.BinaryVariables.ContainsKey(parameters[3]))
                                {
                                    var bv = new UserVariable(parameters[3]);
                                    script.BinaryVariables.Add(parameters[3], bv);
                                }
                                script.BinaryVariables[parameters[3]].Bvalue.AddRange(array);
                            }
                            return array.Length.ToString();
                        }
                        return val.ToString();
                    }
                }
                catch (COMException e)
                {
                    // The HRESULT is kept as decimal text, separate from the generic "1" used for
                    // other exceptions.
                    Objects[parameters[0]].Error = e.ErrorCode.ToString();
                    Objects[parameters[0]].ErrorText = e.Message;
                    ComError = 1;
                    Tools.SDebug("$comval: " + e.Message);
                }
                catch (Exception e)
                {
                    Objects[parameters[0]].Error = "1";
                    Objects[parameters[0]].ErrorText = e.Message;
                    ComError = 1;
                    Tools.SDebug("$comval: " + e.Message);
                }
            }

            // Reached after an exception, or when the index passes the last item.
            return string.Empty;
        }

        /// <summary>
        /// Entry point for $com. Three or more parameters make a synchronous member call through
        /// ComCall. None returns the number of open objects. One names an object, directly or by
        /// 1-based index, and property picks a field. Two adds a second parameter that is either an
        /// &amp;binary variable to receive the property's text or the name of a by-reference
        /// variable recorded by ComCall.
        /// </summary>
        internal static string Com(List<string> parameters, Script script, int line, string property)
        {
            if (parameters.Count > 2)
                return ComCall(false, parameters, script, line);

            int result;
            // With no parameters the result is the count, the same as index 0 below.
            if (parameters.Count == 0)
            {
                result = Objects.Count;
                return result.ToString();
            }

            var com = string.Empty;
            if (parameters.Count == 1)
            {
                // A numeric argument of 0 gives the count, and N ≥ 1 picks the Nth name in
                // enumeration order; e.g. with "a" and "b" open, $com(2) resolves to "b".
                if (Num.IsIntNumeric(parameters[0]))
                {
                    var y = Num.ToInt(parameters[0]);
                    if (y == 0)
                    {
                        result = Objects.Count;
                        return result.ToString();
                    }

                    var x = 1;
                    foreach (var k in Objects.Keys)
                    {
                        if (x == y)
                        {
                            com = k;
                            break;
                        }
                        x++;
                    }
                }
                else
                {
                    com = parameters[0];
                }

                // An index past the end or a name that is not open returns empty, with no script
                // error in this one-parameter form.
                if (!Objects.ContainsKey(com))
                    return string.Empty;

                // Without a property the resolved name itself is returned, which is how a script
                // turns an index into a name.
                if (string.IsNullOrEmpty(property))
                    return com;

                // The property is matched after ToLower, so ".ProgID" and ".progid" are the same;
                // any other property returns empty.
                switch (property.ToLower())
                {
                    case ".progid":
                        return Objects[com].ProgId;
                    case ".dispatch":
                        return Objects[com].Dispatch ? "$true" : "$false";
                    case ".unknown":
                        return Objects[com].Unknown ? "$true" : "$false";
                    case ".result":
                        return Objects[com].Result;
                    case ".error":
                        return Objects[com].Error;
                    case ".errortext":
                        return Objects[com].ErrorText;
                    default:
                        return string.Empty;
                }
            }

            // Same index resolution as above. A non-numeric name that is not open shows a script
            // error here, unlike the one-parameter form.
            if (Num.IsIntNumeric(parameters[0]))
            {
                var y = Num.ToInt(parameters[0]);
                if (y == 0)
                {
                    result = Objects.Count;
                    return result.ToString();
                }

                var x = 1;
                foreach (var k in Objects.Keys)
                {
                    if (x == y)
                    {
                        com = k;
                        break;
                    }
                    x++;
                }
            }
            else
            {
                if (!Objects.ContainsKey(parameters[0]))
                {
                    Scripting.ShowScriptError(script, "$com: " + string.Format(Language.NoSuchCom0Open, parameters[0]), line);
                    return string.Empty;
                }
                com = parameters[0];
            }

            if (!Objects.ContainsKey(com))
                return string.Empty;

            // A second parameter starting with "&" names a binary variable that receives the
            // chosen property's bytes instead of a text result.
            if (parameters[1].StartsWith("&", StringComparison.Ordinal))
            {
                string val;
                switch (property.ToLower())
                {
                    case ".progid":
                        val = Objects[com].ProgId;
                        break;
                    case ".dispatch":
                        val = Objects[com].Dispatch ? "$true" : "$false";
                        break;
                    case ".unknown":
                        val = Objects[com].Unknown ? "$true" : "$false";
                        break;
                    case ".result":
                        val = Objects[com].Result;
                        break;
                    case ".error":
                        val = Objects[com].Error;
                        break;
                    case ".errortext":
                        val = Objects[com].ErrorText;
                        break;
                    default:
                        return string.Empty;
                }

                // bytearr is set only when the last call returned a byte array. When set, it takes
                // precedence over the property text.
                var array = Objects[com].bytearr ?? System.Text.Encoding.UTF8.GetBytes(val);

                // Bytes are appended to the variable as in ComVal, and the count is returned. For
                // example, after a call that returned {0x41, 0x42, 0x00, 0x43},
                // $com(obj,&bv).result appends 4 bytes and returns "4".
                if (script != null)
                {
                    if (!script.BinaryVariables.ContainsKey(parameters[1]))
                    {
                        var bv = new UserVariable(parameters[1]);
                        script.BinaryVariables.Add(parameters[1], bv);
                    }
                    script.BinaryVariables[parameters[1]].Bvalue.AddRange(array);
                }
                result = array.Length;
                return result.ToString();
            }

            if (!Objects.ContainsKey(com))
                return string.Empty;

            // Looks up a by-reference variable that ComCall recorded under this name, ignoring
            // case; an unknown name returns empty.
            if (!Objects[com].Variables.ContainsKey(parameters[1]))
                return string.Empty;

            // Values are stored as objects, so ToString gives .NET text: a bool recorded as true
            // reads back as "True", not "$true".
            return Objects[com].Variables[parameters[1]].ToString();
        }

        /// <summary>
        /// Builds and runs one member call. For $com the layout is [0] object, [1] member, [2] flag
        /// mask, then arguments. For $comcall it is [0] object, [1] alias, [2] member, [3] flag
        /// mask, then arguments. Each argument is a type word followed, in most cases, by its value
        /// in the next parameter.
        /// </summary>
        internal static string ComCall(bool comcall, List<string> parameters, Script script, int line)
        {
            if (!Objects.ContainsKey(parameters[0]))
            {
                if (comcall)
                    Scripting.ShowScriptError(script, "$comcall: " + string.Format(Language.NoSuchCom0Open, parameters[0]), line);
                else
                    Scripting.ShowScriptError(script, "$com: " + string.Format(Language.NoSuchCom0Open, parameters[0]), line);
                return string.Empty;
            }

            // Public, Static and Instance are combined with IgnoreCase so the member name matches
            // in any case; the call kind bits are added from the mask below.
            var bindingFlags = new BindingFlags();
            bindingFlags = bindingFlags | BindingFlags.IgnoreCase;
            bindingFlags = bindingFlags | BindingFlags.Public;
            bindingFlags = bindingFlags | BindingFlags.Static;
            bindingFlags = bindingFlags | BindingFlags.Instance;

            // Mask bits: 1 method, 2 property get, 4 property put, 8 put-by-reference. For example
            // 3 lets the name bind as either a method or a property get, and 5 combines method
            // with put.
            var x = Num.ToInt(comcall ? parameters[3] : parameters[2], 1);

            if ((x & 1) == 1)
                bindingFlags = bindingFlags | BindingFlags.InvokeMethod;
            if ((x & 2) == 2)
                bindingFlags = bindingFlags | BindingFlags.GetProperty;
            if ((x & 4) == 4)
                bindingFlags = bindingFlags | BindingFlags.PutDispProperty;
            if ((x & 8) == 8)
                bindingFlags = bindingFlags | BindingFlags.PutRefDispProperty;

            // list holds argument values in call order and refsum the by-reference flag for each
            // one at the same index. They must grow together, because ParameterModifier slot i
            // describes argument i.
            var list = new List<object>();
            var refsum = new List<bool>();
            // Names under which the call's returned object will be registered as a new table
            // entry, set by "dispatch*" or "unknown*" type words.
            var dispatch = string.Empty;
            var unknown = string.Empty;
            // Only $comcall carries an alias to run after the call.
            var alias = comcall ? parameters[1] : string.Empty;

            // The loop's own y++ steps over the type word, and each case steps y once more over
            // the value it consumes, so parameters alternate type, value, type, value. For example
            // "bstr* out", "hi" passes "hi" by reference and records Variables["out"] = "hi".
            for (var y = (comcall) ? 4 : 3; y < parameters.Count; y++)
            {
                var split = parameters[y].Split(' ');
                // A trailing '*' on the first word marks a by-reference argument; it is stripped
                // before the type is matched.
                var isref = split[0].EndsWith("*");

                if (isref)
                    split[0] = split[0].Substring(0, split[0].Length - 1);

                var type = split[0];
                var varname = (split.Length > 1) ? split[1] : string.Empty;

                // A "variant" or "array" prefix moves the type and variable name one word to the
                // right, e.g. "array ui1 buf" gives type ui1, varname buf and isarray = true.
                var isvariant = split[0].Equals("variant", StringComparison.OrdinalIgnoreCase);
                var isarray = split[0].Equals("array", StringComparison.OrdinalIgnoreCase);

                if (isvariant && split.Length > 1)
                {
                    type = split[1];
                    varname = (split.Length > 2) ? split[2] : string.Empty;
                }
                if (isarray && split.Length > 1)
                {
                    type = split[1];
                    varname = (split.Length > 2) ? split[2] : string.Empty;
                }

                var isbvar = false;
                // A '&' before the type means the value parameter names a binary variable whose
                // text is used instead of the literal, e.g. "&bstr" with value "&data" passes the
                // text held in &data.
                if (type.StartsWith("&", StringComparison.Ordinal))
                {
                    isbvar = true;
                    type = type.Substring(1);
                }

                // A type word not listed below adds no argument and consumes only itself, so the
                // parameter after it is then read as a type word.
                switch (type.ToLower())
                {
                    case "bool":
                    case "boolean":
                        {
                            // Every case checks that a value follows; a type word at the very end
                            // is dropped.
                            if (y + 1 < parameters.Count)
                            {
                                var p = GetParameter(script, isbvar, parameters[(y + 1)]);
                                // Only "true" and "$true", in any case, give true; every other
                                // text gives false.
                                var b = p.Equals("true", StringComparison.OrdinalIgnoreCase) || p.Equals("$true", StringComparison.OrdinalIgnoreCase);
                                list.Add(b);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, b);
                                }
                            }
                        }
                        break;
                    case "byte":
                    case "u1":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The int is cast to byte, which in the default unchecked context
                                // keeps the low 8 bits, e.g. 300 becomes 44.
                                var b = (byte)Num.ToInt(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(b);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, b);
                                }
                            }
                        }
                        break;
                    case "char":
                    case "u2":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The number is taken as a character code, e.g. 65 becomes 'A'.
                                var c = (char)Num.ToInt(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(c);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, c);
                                }
                            }
                        }
                        break;
                    case "int":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The value is read as a long and passed as an IntPtr.
                                var o = new IntPtr(Num.ToLong(GetParameter(script, isbvar, parameters[(y + 1)])));
                                list.Add(o);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, o);
                                }
                            }
                        }
                        break;
                    case "i1":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The array form passes the whole named binary variable byte for
                                // byte, zero bytes included, and ignores the '&' prefix because
                                // GetParameterBytes always reads a binary variable.
                                if (isarray)
                                {
                                    var blist = new List<byte>();
                                    blist.AddRange(GetParameterBytes(script, parameters[(y + 1)]));
                                    list.Add(blist.ToArray());
                                    refsum.Add(isref);
                                    y++;

                                    if (isref && !string.IsNullOrEmpty(varname))
                                    {
                                        if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                            Objects[parameters[0]].Variables.Remove(varname);
                                        Objects[parameters[0]].Variables.Add(varname, blist.ToArray());
                                    }
                                }
                                else
                                {
                                    // Without the array prefix the value is passed as an Int32.
                                    var i1 = Num.ToInt(GetParameter(script, isbvar, parameters[(y + 1)]));
                                    list.Add(i1);
                                    refsum.Add(isref);
                                    y++;

                                    if (isref && !string.IsNullOrEmpty(varname))
                                    {
                                        if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                            Objects[parameters[0]].Variables.Remove(varname);
                                        Objects[parameters[0]].Variables.Add(varname, i1);
                                    }
                                }
                            }
                        }
                        break;
                    case "short":
                    case "i2":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // Num.ToShort supplies the Int16 that is passed.
                                var s = Num.ToShort(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(s);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, s);
                                }
                            }
                        }
                        break;
                    case "integer":
                    case "i4":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // Passed as an Int32.
                                var i = Num.ToInt(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(i);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, i);
                                }
                            }
                        }
                        break;
                    case "long":
                    case "i8":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // Passed as an Int64.
                                var l = Num.ToLong(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(l);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, l);
                                }
                            }
                        }
                        break;
                    case "ui1":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                if (isarray)
                                {
                                    var blist = new List<byte>();
                                    blist.AddRange(GetParameterBytes(script, parameters[(y + 1)]));
                                    list.Add(blist.ToArray());
                                    refsum.Add(isref);
                                    y++;

                                    if (isref && !string.IsNullOrEmpty(varname))
                                    {
                                        if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                            Objects[parameters[0]].Variables.Remove(varname);
                                        Objects[parameters[0]].Variables.Add(varname, blist.ToArray());
                                    }
                                }
                                else
                                {
                                    // Without the array prefix the int is cast to UInt32, so -1
                                    // becomes 4294967295.
                                    var o = (uint)Num.ToInt(GetParameter(script, isbvar, parameters[(y + 1)]));
                                    list.Add(o);
                                    refsum.Add(isref);
                                    y++;

                                    if (isref && !string.IsNullOrEmpty(varname))
                                    {
                                        if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                            Objects[parameters[0]].Variables.Remove(varname);
                                        Objects[parameters[0]].Variables.Add(varname, o);
                                    }
                                }
                            }
                        }
                        break;
                    case "ui2":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The short is cast to UInt16, so -1 becomes 65535.
                                var us = (UInt16)Num.ToShort(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(us);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, us);
                                }
                            }
                        }
                        break;
                    case "uint":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The long is cast to ulong and passed as a UIntPtr.
                                var ui = new UIntPtr((ulong)(Num.ToLong(GetParameter(script, isbvar, parameters[(y + 1)]))));
                                list.Add(ui);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, ui);
                                }
                            }
                        }
                        break;
                    case "ui4":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The int is cast to UInt32.
                                var ui = (UInt32)Num.ToInt(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(ui);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, ui);
                                }
                            }
                        }
                        break;
                    case "ui8":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The long is cast to UInt64.
                                var ul = (UInt64)Num.ToLong(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(ul);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, ul);
                                }
                            }
                        }
                        break;
                    case "single":
                    case "float":
                    case "r4":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // Passed as a float.
                                var f = Num.ToFloat(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(f);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, f);
                                }
                            }
                        }
                        break;
                    case "double":
                    case "r8":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // Passed as a double.
                                var d = Num.ToDouble(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(d);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, d);
                                }
                            }
                        }
                        break;
                    case "curreny":
                    case "currency":
                    case "cy":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // With the variant prefix a plain decimal is passed; otherwise it
                                // is wrapped in CurrencyWrapper, which the interop marshaler sends
                                // as a COM currency value.
                                if (isvariant)
                                {
                                    var c = Num.ToDecimal(GetParameter(script, isbvar, parameters[(y + 1)]));
                                    list.Add(c);
                                    refsum.Add(isref);
                                    y++;

                                    if (isref && !string.IsNullOrEmpty(varname))
                                    {
                                        if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                            Objects[parameters[0]].Variables.Remove(varname);
                                        Objects[parameters[0]].Variables.Add(varname, c);
                                    }
                                }
                                else
                                {
                                    var c = new CurrencyWrapper(Num.ToDecimal(GetParameter(script, isbvar, parameters[(y + 1)])));
                                    list.Add(c);
                                    refsum.Add(isref);
                                    y++;

                                    if (isref && !string.IsNullOrEmpty(varname))
                                    {
                                        if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                            Objects[parameters[0]].Variables.Remove(varname);
                                        Objects[parameters[0]].Variables.Add(varname, c);
                                    }
                                }
                            }
                        }
                        break;
                    case "date":
                    case "decimal":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // Both "date" and "decimal" are passed as a double.
                                var d = Num.ToDouble(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(d);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, d);
                                }
                            }
                        }
                        break;
                    case "bstr":
                    case "string":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                // The text is passed unchanged, or read from the binary variable
                                // when the type carries '&'.
                                var str = GetParameter(script, isbvar, parameters[(y + 1)]);
                                list.Add(str);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, str);
                                }
                            }
                        }
                        break;
                    case "unknown":
                        {
                            // "unknown*" and "dispatch*" take no value: split[1] names the entry
                            // that will receive the returned object. The plain form consumes the
                            // next parameter as the name of an open object and passes that object
                            // as the argument; an unknown name consumes it and adds nothing.
                            if (isref)
                            {
                                if (split.Length > 1)
                                    unknown = split[1];
                            }
                            else
                            {
                                // continue here continues the for loop, so a missing value ends
                                // argument parsing.
                                if (y + 1 >= parameters.Count)
                                    continue;

                                y++;

                                if (!Objects.ContainsKey(parameters[y]))
                                    continue;

                                list.Add(Objects[parameters[y]].ComObject);
                                refsum.Add(false);
                            }
                        }
                        break;
                    case "dispatch":
                        {
                            // Same handling as "unknown" above, but the entry registered from the
                            // result is flagged Dispatch.
                            if (isref)
                            {
                                if (split.Length > 1)
                                    dispatch = split[1];
                            }
                            else
                            {
                                if (y + 1 >= parameters.Count)
                                    continue;

                                y++;

                                if (!Objects.ContainsKey(parameters[y]))
                                    continue;

                                list.Add(Objects[parameters[y]].ComObject);
                                refsum.Add(false);
                            }
                        }
                        break;
                    case "error":
                        {
                            if (y + 1 < parameters.Count)
                            {
                                var b = new ErrorWrapper(GetParameter(script, isbvar, parameters[(y + 1)]));
                                list.Add(b);
                                refsum.Add(isref);
                                y++;

                                if (isref && !string.IsNullOrEmpty(varname))
                                {
                                    if (Objects[parameters[0]].Variables.ContainsKey(varname))
                                        Objects[parameters[0]].Variables.Remove(varname);
                                    Objects[parameters[0]].Variables.Add(varname, b);
                                }
                            }
                        }
                        break;
                }

            }

            // One ParameterModifier covers all arguments. It stays null when there are none,
            // because the ParameterModifier constructor rejects a count of 0.
            ParameterModifier[] parameterModifiers = null;
            if (list.Count > 0)
            {
                parameterModifiers = new ParameterModifier[1];
                parameterModifiers[0] = new ParameterModifier(refsum.Count);

                for (var i = 0; i < refsum.Count; i++)
                    parameterModifiers[0][i] = refsum[i];
            }

            // Cleared on the calling thread before the call starts, so for $comcall the fields are
            // already empty while the background call runs.
            ComError = 0;
            Objects[parameters[0]].Result = string.Empty;
            Objects[parameters[0]].Error = string.Empty;
            Objects[parameters[0]].ErrorText = string.Empty;
            Objects[parameters[0]].bytearr = null;

            // $com runs the call synchronously and returns ExecuteCom's "1" or "0".
            if (!comcall)
                return ExecuteCom(parameters[0], parameters[1], bindingFlags, parameterModifiers, list, dispatch, unknown, string.Empty, comcall, script, line, Objects[parameters[0]]);

            // The entry is captured now, so the background call keeps using this object even if
            // the name is closed while it runs.
            var comclass = Objects[parameters[0]];
            // A background thread does not keep the process alive if the application exits during
            // a long call.
            var t = new System.Threading.Thread(() => ExecuteCom(parameters[0], parameters[2], bindingFlags, parameterModifiers, list, dispatch, unknown, alias, comcall, script, line, comclass))
            {
                IsBackground = true,
                Name = "ComCall"
            };
            t.Start();

            // "1" means only that the call was started; the outcome arrives through the alias and
            // the entry's Result and Error fields.
            return "1";
        }

        /// <summary>
        /// Performs the invoke, converts the return value to script text on comClass, registers any
        /// returned object under the dispatch or unknown names, and on success with an alias runs
        /// that alias. Returns "1" on success and "0" on an exception. For $comcall it runs on a
        /// worker thread, so table changes and the alias go through MainForm.Invoke.
        /// </summary>
        private static string ExecuteCom(string name, string method, BindingFlags bindingFlags, ParameterModifier[] parameterModifiers, List<object> list,
            string dispatch, string unknown, string alias, bool comcall, Script script, int line, ComClass comClass)
        {
            try
            {
                // The binder gets the flags built in ComCall plus the by-reference modifiers; no
                // culture or named parameters are used.
                var result = comClass.ComObject.GetType().InvokeMember(method, bindingFlags, null, comClass.ComObject,
                    list.ToArray(), parameterModifiers, null, null);

                // A null return leaves Result as the empty text the caller set.
                if (result != null)
                {
                    // Converts known value types to script text: bool becomes "$true" or "$false",
                    // a double uses '.' as the decimal mark, and other numbers use the current
                    // culture. Types not listed leave Result empty.
                    if (result is double)
                        comClass.Result = ((double)result).ToString().Replace(',', '.');
                    else if (result is UInt16)
                        comClass.Result = ((UInt16)result).ToString();
                    else if (result is Int16)
                        comClass.Result = ((Int16)result).ToString();
                    else if (result is UInt32)
                        comClass.Result = ((UInt32)result).ToString();
                    else if (result is int)
                        comClass.Result = ((Int32)result).ToString();
                    else if (result is bool)
                        comClass.Result = (bool)result ? "$true" : "$false";
                    else if (result is UInt64)
                        comClass.Result = ((UInt64)result).ToString();
                    else if (result is Int64)
                        comClass.Result = ((Int64)result).ToString();
                    else if (result is decimal)
                        comClass.Result = ((decimal)result).ToString();
                    else if (result is float)
                        comClass.Result = ((float)result).ToString();
                    else if (result is string)
                        comClass.Result = result.ToString();
                    else if (result is IntPtr)
                        comClass.Result = ((IntPtr)result).ToString();
                    else if (result is char)
                        comClass.Result = ((Char)result).ToString();
                    else if (result is byte)
                        comClass.Result = ((Byte)result).ToString();
                    else if (result is byte[])
                    {
                        // A byte array result is treated as bytes. Result keeps the text up to the
                        // first zero byte, while bytearr keeps the whole array. For example,
                        // {0x41, 0x42, 0x00, 0x43} gives Result "AB" and a bytearr of 4 bytes.
                        var array = (byte[])result;
                        int j = 0;
                        // j ends as the length of the text before the first zero byte, or the full
                        // length when there is none; an empty array gives "".
                        for (var i = 0; i < array.Length; i++)
                        {
                            if (array[i] == 0)
                                break;
                            j = i + 1;
                        }
                        comClass.Result = System.Text.Encoding.UTF8.GetString(array, 0, j);
                        comClass.bytearr = array;
                    }
                }

                // The returned object becomes a new open entry under the dispatch name.
                // Dictionary.Add throws for a name that is already open, and that exception is
                // caught below as Error "1".
                if (result != null && !string.IsNullOrEmpty(dispatch))
                {
                    var obj = new ComClass { Dispatch = true, ComObject = result };
                    AddObject(comcall, dispatch, obj);
                }
                // If both names were given, the same object is registered twice, once flagged
                // Unknown.
                if (result != null && !string.IsNullOrEmpty(unknown))
                {
                    var obj = new ComClass { Unknown = true, ComObject = result };
                    AddObject(comcall, unknown, obj);
                }
            }
            catch (COMException e)
            {
                // A COM failure keeps its HRESULT, so scripts can tell failures apart through the
                // .error property.
                comClass.Error = e.ErrorCode.ToString();
                comClass.ErrorText = e.Message;
                ComError = 1;
                Tools.SDebug((comcall ? "$comcall" : "$com") + ": " + e.Message);

                return "0";
            }
            catch (Exception e)
            {
                // Any other exception, including the duplicate-name case from AddObject, records
                // Error "1".
                comClass.ErrorText = e.Message;
                comClass.Error = "1";
                ComError = 1;
                Tools.SDebug((comcall ? "$comcall" : "$com") + ": " + e.Message);

                return "0";
            }

            // The alias runs only after a successful $comcall, since the catch blocks return
            // before this point and $com passes an empty alias.
            if (!string.IsNullOrEmpty(alias))
            {
                // Invoke blocks the worker thread until the main form's thread has finished
                // running the alias.
                Options.MainForm.Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    // Builds a one-line script from the alias followed by the object name, parsed
                    // against the calling script's file; e.g. alias "done" and name "obj" parse as
                    // "done obj".
                    var coreScript = new CoreScript(script.File);
                    Parser.Parse(coreScript, alias + " " + name, line, false);
                    var newscript = new Script(coreScript);
                    var eventname = string.Empty;
                    // EventId wraps back to 0 when it reaches long.MaxValue - 1 instead of
                    // overflowing.
                    var eventid = Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId;

                    // The alias gets the object name as its parameters and shares the calling
                    // script's variables and binary variables, so results stored there are visible
                    // to it.
                    Scripting.OnEvent(newscript, eventname, eventid, string.Empty, script.User, script.Channel, script.Server, script.Window, new[] { name }, script.RawMessage, new[] { name },
                            script.RawMessagex, script.RawBytes, script.ParmMessagex, script.Variables, script.UserVariables, script.BinaryVariables, new List<string>(), script.Calias, script.ModeStructs, script.Socket, script.Dns, script.BlockDebug, true, script.ErrorMsg, false, string.Empty);
                });
            }

            return "1";
        }

        /// <summary>
        /// Adds a returned object to the shared table. For $comcall the add is marshalled to the
        /// main form's thread, and an exception from a duplicate name comes back through Invoke to
        /// ExecuteCom's catch.
        /// </summary>
        private static void AddObject(bool comcall, string name, ComClass obj)
        {
            if (comcall)
                Options.MainForm.Invoke((System.Windows.Forms.MethodInvoker)delegate { Objects.Add(name, obj); });
            else
                Objects.Add(name, obj);
        }

        /// <summary>
        /// Returns the literal parameter unless bvar is set; otherwise it returns the named binary
        /// variable decoded as UTF-8, or empty when that variable does not exist.
        /// </summary>
        private static string GetParameter(Script script, bool bvar, string parameter)
        {
            if (!bvar)
                return parameter;

            if (!script.BinaryVariables.ContainsKey(parameter))
                return string.Empty;

            // This uses NoNullValue, unlike GetParameterBytes, which copies Bvalue with every byte.
            return System.Text.Encoding.UTF8.GetString(script.BinaryVariables[parameter].NoNullValue.ToArray());
        }

        /// <summary>
        /// Returns a copy of the named binary variable's bytes, or an empty array when it does not
        /// exist, so a missing variable passes a zero-length array.
        /// </summary>
        private static byte[] GetParameterBytes(Script script, string parameter)
        {
            if (script.BinaryVariables.ContainsKey(parameter))
                return script.BinaryVariables[parameter].Bvalue.ToArray();
            return new byte[0];
        }

    }
}
