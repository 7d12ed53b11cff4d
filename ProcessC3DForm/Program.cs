/*
 * Starts the Windows Forms application by setting rendering defaults, giving ScannerHelper a
 * desktop environment descriptor, hooking an app-domain handler that logs unhandled exceptions,
 * and running the main form. If an exception escapes the message loop, it is shown in a message
 * box and logged. The finally block closes the log whether Run returns or throws.
 */
using System;
using System.Windows.Forms;
using melvania.ProcessC3DModel;
using melvania.c3d2ptx;

namespace ProcessC3DForm
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                // This must run before any window is created, or WinForms throws
                // InvalidOperationException.
                Application.SetCompatibleTextRenderingDefault(false);

                // This is assigned before the form is constructed, so the form's code sees it.
                ScannerHelper.sEnvironment = new melvania.lib.Gen.EnvironmentDescriptionTorsaraDesktop();
                AppDomain myDomain = AppDomain.CurrentDomain;
                myDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
                Application.Run(new ProcC3DForm());
            }
            catch (Exception ex)
            {
                string s = "Error!\r\n" + ex.Message + "\r\n" + ex.StackTrace;
                MessageBox.Show(s);
                ProcessC3DLog.WriteToLog(s);
            }
            finally
            {
                ProcessC3DLog.CloseLog();
            }
        }

        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            // Concatenating the exception calls its ToString, so the log gets its type, message
            // and stack trace.
            ProcessC3DLog.WriteToLog("Unhandled exception caught : " + e);
        }

    }
}
