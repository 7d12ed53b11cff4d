/*
 * Marshals delegates onto the thread that owns a Windows Forms control. Call and CallR wait for
 * the delegate to finish, and CallB only queues it. Any exception from the marshalling or from the
 * delegate is logged and swallowed, and CallR then returns null.
 */
using System;
using System.Windows.Forms;
using melvania.lib.Gen;

namespace melvania.lib.Winc
{
    public delegate void Thread2ThreadCall(params object[] list);
    public delegate object Thread2ThreadCallR(params object[] list);
    public static class InvHelper
    {
        public static void Call(Control c, Thread2ThreadCall fun, params object[] list)
        {
            try
            {
                // The params array is wrapped in a one-element array so that Invoke passes it as
                // the delegate's single list argument instead of spreading its items out as
                // separate arguments.
                c.Invoke(fun, new object[] { list });
            }
            catch (Exception ex)
            {
            	LogWin.TraceError(ex);
            }
        }

        public static void CallB(Control c, Thread2ThreadCall fun, params object[] list)
        {
            try
            {
                c.BeginInvoke(fun, new object[] { list });
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }


        public static object CallR(Control c, Thread2ThreadCallR fun, params object[] list)
        {
            object o;

            try
            {
                o=c.Invoke(fun, new object[] { list });
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
                return null;                
            }
            return o;
        }
    }
}
