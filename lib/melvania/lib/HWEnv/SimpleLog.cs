/*
 * Writes timestamped log files and prunes older ones. Each constructor builds a name from the
 * current time and a postfix, deletes any file already under that name, removes older files with
 * the same postfix so that at most nf remain once the new file exists, then opens a synchronized
 * writer. WriteLine and Write flush after every call and, when Prefixed is set, stamp text with
 * the clock time.
 */
using System;
using System.IO;
using System.Reflection;

namespace melvania.lib.HWEnv
{
  public class SimpleLog
  {
    public string FileName = string.Empty;
    TextWriter m_wr;
    public bool Prefixed = false;
    /// <summary>
    /// Access to the log file
    /// </summary>
    public TextWriter Log
    {
      get
      {
        return m_wr;
      }
    }

    /// <summary>
    /// Orders by last access time, newest first, so after sorting the files past index nf are the
    /// least recently accessed.
    /// </summary>
    public static int timeComparer(string x, string y)
    {
      DateTime xttime = File.GetLastAccessTime(x);
      DateTime yttime = File.GetLastAccessTime(y);
      if (xttime > yttime)
        return -1;
      if (xttime < yttime)
        return 1;
      return 0;
    }

    public static string TimeStampedName(string postfix, string relative_dir = null, bool is_rel = true)
    {
      // With is_rel true the base is the entry assembly's folder and relative_dir is appended and
      // created if missing; with is_rel false relative_dir is used as given and not created.
      string targetDir = is_rel ? Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) : relative_dir;
      if (relative_dir != null)
      {
        if (is_rel)
        {
          targetDir = Path.Combine(targetDir, relative_dir);
          Console.WriteLine("targetDir={0}", targetDir);
          if (!Directory.Exists(targetDir))
            Directory.CreateDirectory(targetDir);
        }
      }
      DateTime tod = DateTime.Now;
      // The time prefix sorts names by creation minute and second; postfix "scan" at 14:05:09 ends
      // in "_1405_09_scan.log".
      return Path.Combine(targetDir, tod.ToString("yyMMdd_HHmm_ss_") + postfix + ".log");
    }

    public static void Clean(string targetDir, string postfix, int nf)
    {
      string[] files = Directory.GetFiles(targetDir, "*" + postfix + ".log", SearchOption.TopDirectoryOnly);

      // With nf 3 and five matching files, the two least recently accessed are deleted.
      if (files != null && files.Length > nf)
      {
        Array.Sort(files, timeComparer);
        for (int i = nf; i < files.Length; i++)
          File.Delete(files[i]);
      }
    }
    public static void CleanByExt(string targetDir, string _ext, int nf)
    {
      string[] files = Directory.GetFiles(targetDir, "*." + _ext, SearchOption.TopDirectoryOnly);

      if (files != null && files.Length > nf)
      {
        Array.Sort(files, timeComparer);
        for (int i = nf; i < files.Length; i++)
          File.Delete(files[i]);
      }
    }

    /// <summary>
    /// Use this to clean the logs kept in the local directory.
    /// </summary>
    /// <param name="postfix"></param>
    /// <param name="nf"></param>
    /// <param name="relative_dir"></param>
    public static void Clean(string postfix, int nf, string relative_dir = null)
    {
      string targetDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
      if (relative_dir != null)
      {
        targetDir = Path.Combine(targetDir, relative_dir);
        Console.WriteLine("targetDir={0}", targetDir);
        if (!Directory.Exists(targetDir))
          Directory.CreateDirectory(targetDir);
      }

      Clean(targetDir, postfix, nf);
    }

    public SimpleLog(int nf, string postfix, string rel_dir = null)
    {
      FileName = TimeStampedName(postfix, rel_dir);
      if (File.Exists(FileName))
        File.Delete(FileName);
      // Cleaning runs before the new file is opened, so nf - 1 old files survive and the new one
      // brings the count to nf.
      Clean(postfix, nf - 1, rel_dir);
      m_wr = TextWriter.Synchronized(new StreamWriter(FileName));
    }
    /// <summary>
    /// Create a file log under the same directory
    /// </summary>
    public SimpleLog(string dir, string postfix, int nf)
    {
      FileName = TimeStampedName(postfix, dir, false);
      if (File.Exists(FileName))
        File.Delete(FileName);
      Clean(dir, postfix, nf - 1);
      m_wr = TextWriter.Synchronized(new StreamWriter(FileName));
      // HWEnv.Log starts as TextWriter.Null rather than null, so this only takes effect if it was
      // set to null elsewhere.
      if (HWEnv.Log == null)
        HWEnv.Log = m_wr;
    }

    /// <summary>
    /// Write a decorated text line
    /// </summary>
    /// <param name="txt"></param>
    public void WriteLine(string txt)
    {
      if (Prefixed)
        WriteLinePrefixed(txt);
      else
        m_wr.WriteLine(txt);
      m_wr.Flush();
    }
    /// <summary>
    /// Write decorated text
    /// </summary>
    /// <param name="txt"></param>
    public void Write(string txt)
    {
      if (Prefixed)
        WritePrefixed(txt);
      else
        m_wr.Write(txt);
      m_wr.Flush();
    }
    public bool IsNull()
    {
      return m_wr == TextWriter.Null;
    }
    private void WriteLinePrefixed(string message)
    {
      m_wr.WriteLine(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message));
      m_wr.Flush();
    }
    private void WritePrefixed(string message)
    {
      // Text ending in a newline is stamped and written as is; other text goes through WriteLine,
      // which adds a newline. An empty message throws here because index -1 is out of range.
      if (message[message.Length - 1] == '\n')
        m_wr.Write(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message));
      else
        WriteLine(message);
      m_wr.Flush();
    }
  }
}
