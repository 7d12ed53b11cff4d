/*
 * Runs the system chkdsk tool on the given drive argument without a window, with its output
 * redirected, and waits for it to exit. Any failure to start or read it is written to a log
 * writer; that writer lives in a static field set by the constructor, so the static ChkDsk method
 * only logs after some instance has been constructed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;



namespace norlania.valsato.media
{
  class CheckDiskStatic
  {
    private static  TextWriter m_Log;

    public CheckDiskStatic(TextWriter tw)
    {
    m_Log=tw;
    }
    
    public static void ChkDsk(string dsk)
    {
      
      try
      {
       Process m_prc = new Process();

        m_prc.StartInfo.CreateNoWindow = true;
        m_prc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
        m_prc.StartInfo.FileName = "ChkDsk" + ".exe";
        // Concatenating with an empty string turns a null drive argument into an empty argument
        // list instead of a null.
        m_prc.StartInfo.Arguments = (dsk + "");
        m_prc.StartInfo.UseShellExecute = false;
        m_prc.StartInfo.RedirectStandardOutput = true;
        m_prc.StartInfo.RedirectStandardError = true;
        m_prc.Start();


        List<string> strings = new List<string>();
        // Standard error is read in the background while standard output is read to its end, so
        // neither pipe can fill up and block the child.
        m_prc.ErrorDataReceived += (s, ev) => { if (ev.Data != null) lock (strings) strings.Add(ev.Data); };
        m_prc.BeginErrorReadLine();
        string line;
        while ((line = m_prc.StandardOutput.ReadLine()) != null)
          lock (strings) strings.Add(line);
        
        // With the standard output already read to its end, this waits for exit and, because
        // asynchronous error reading was started, also for the remaining error lines to be
        // delivered.
        m_prc.WaitForExit();
      } catch(Exception e)
      {
       if (m_Log!=null)
        m_Log.WriteLine("Error {0}" ,e.Message);
      }
      
    }
  }
}
