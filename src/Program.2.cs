/*
 * Starts the application by hooking assembly resolution and both unhandled-exception paths before
 * the main form is created, so failures while it is built are handled too. Assemblies the runtime
 * cannot find are looked up as a .dll named after the simple assembly name in the startup folder.
 * One referenced library is written from embedded resources into the temp folder when it is not
 * beside the executable. Unhandled exceptions open a bug report dialog, and cancelling it marks
 * the main form as closing and exits.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;

using ZensaLix.GUI;

namespace ZensaLix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomainAssemblyResolve);

            Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
            // CatchException sends Windows Forms thread exceptions to ApplicationThreadException
            // instead of ending the process; CurrentDomainUnhandledException covers exceptions on
            // other threads.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            var thisAssemblyReferencedAssemblies = thisAssembly.GetReferencedAssemblies();
            var path = Application.StartupPath;

            foreach (var assemblyName in thisAssemblyReferencedAssemblies)
            {
                // this executable references this resource, so we need to write 
                // this out so it can be "resolved"
                if (assemblyName.FullName.Substring(0, assemblyName.FullName.IndexOf(",")) == args.Name.Substring(0, args.Name.IndexOf(",")))
                {
                    if (args.Name.Substring(0, args.Name.IndexOf(",")) == "AdiIRCAPI")
                    {
                        // incase the library is not next to the executable
                        if (!File.Exists(Application.StartupPath + "\\AdiIRCAPI.dll"))
                        {
                            // The resource bytes are written only when no copy exists in the temp
                            // folder; an existing copy is reused as it is.
                            if (!File.Exists(Environment.GetEnvironmentVariable("Temp") + "\\AdiIRCAPI.dll"))
                            {
                                using (var writer = new BinaryWriter(new FileStream(Environment.GetEnvironmentVariable("Temp") + "\\AdiIRCAPI.dll", FileMode.Create, FileAccess.Write)))
                                {
                                    writer.Write(Properties.Resources.AdiIRCAPI);
                                    writer.Close();
                                }
                            }
                            // From here on the lookup below uses the temp folder instead of the
                            // startup folder.
                            path = Environment.GetEnvironmentVariable("Temp");
                        }
                    }
                }
            }

            var dir = path + "\\";
            if (dir.EndsWith("\\"))
                dir += "\\";
            // For a request named "Lib, Version=…" this builds dir followed by "Lib.dll".
            var filePath = dir + args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll";
            if (!File.Exists(filePath))
                return null;
            return Assembly.LoadFrom(filePath);
        }

        private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Tools.SDebug("Main: " + e.Exception.Message);

            // Starts at the inner exception, so message joins only the inner messages, outermost
            // first, with no separator between them.
            var exception = e.Exception.InnerException;
            string message = string.Empty;
            while (exception != null)
            {
                message += exception.Message;
                exception = exception.InnerException;
            }

            var bugReport = new BugReports(e.Exception.TargetSite.ToString(), e.Exception.Message, e.Exception.StackTrace, string.Empty + message, string.Empty + e.Exception.Data);
            // Any result other than Cancel keeps the application running. Cancel sets
            // MainForm.Isclosing before Application.Exit.
            if (bugReport.ShowDialog() != DialogResult.Cancel)
                bugReport.Dispose();
            else
            {
                bugReport.Dispose();
                MainForm.Isclosing = true;
                Application.Exit();
            }
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is cast to Exception, and the report then follows the same flow as
            // the UI-thread handler above.
            var exception = (Exception)e.ExceptionObject;
            Tools.SDebug("Main: " + exception.Message);
            var exception2 = exception.InnerException;
            string message = string.Empty;
            while (exception2 != null)
            {
                message += exception2.Message;
                exception2 = exception2.InnerException;
            }

            var bugReport = new BugReports(exception.TargetSite.ToString(), exception.Message, exception.StackTrace, string.Empty + message, string.Empty + exception.Data);
            if (bugReport.ShowDialog() != DialogResult.Cancel)
                bugReport.Dispose();
            else
            {
                bugReport.Dispose();
                MainForm.Isclosing = true;
                Application.Exit();
            }
        }
    }
}
