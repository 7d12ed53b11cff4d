using System;

namespace norlania.lib.system
{
  // parse the output of the dmesg command
  // currently, it can tell:
  // - if an SD card was built in, and if it was mounted
  public class DmesgParser
  {
    // run dmesg and get its output in a string
    static string Query(string q)
    {
      string outStr = string.Empty;
      RunApplication.StartCommand("dmesg", q, ref outStr);
      return outStr;
    }

    // parse a dmesg output, keeping what matches a string
    static string Parse(String q, string what)
    {
      string outstr = "";
      int n = 0;
      for (; ; )
      {
        // Each match pulls in its whole line, and the search resumes after that line, so a line
        // with several matches is added once.
        int nn = q.IndexOf(what,n);
        if (nn < 0) break;
        int mm = q.LastIndexOf("\n", nn);
        // mm becomes the first character of the line; a match on the first line starts at 0.
        if (mm < 0) mm = 0; else mm++;
        int kk = q.IndexOf("\n", nn);
        // kk includes the trailing newline, or runs to the end when the last line has none.
        if (kk < 0) kk = q.Length; else kk++;
        string str = q.Substring(mm, kk - mm);
        outstr += str;
        n = kk;
      }
      Console.WriteLine(outstr);
      return outstr;
    }

    // parse an sd info string
    public static String SDInfo()
    {
      // With "-c" dmesg clears the ring buffer after reading, so each call reports only messages
      // since the previous one.
      string query = Query("-c");
      string inf1 = Parse(query, "mmc1:");
      string inf2 = Parse(query, "error -110 whilst initialising SD card");
      return inf1 + inf2;
    }
  }
}
