using System;
using System.IO;
using System.Text;

namespace norlania.lib.math.io
{
  public sealed class IO
  {
    private IO()
    {
    }
    /// <summary>
    /// the function generates different order-counter numbers 
    /// and appends them to filename file until it doesn't 
    /// become unique. 
    /// </summary>
    /// <param name="filename">file name with extension</param>
    /// <param name="dir">directory with trailing backslash</param>
    /// <param name="num">the counter number which is added to filename</param>
    /// <returns>filename plus a number which is uniques</returns>
    public static string MakeUniqueFilename(string filename, string dir, ref int num)
    {
      string ext = Path.GetExtension(filename);
      // Keeps the base name; each attempt cuts back to it and appends ".NNN" in at least three hex
      // digits before the extension. For example a.txt becomes a.000.txt, then a.001.txt.
      int maxfnlen = filename.Length - ext.Length;
      var uniqeFilename = new StringBuilder(filename);
      if (num < 0) num = 0;
      string localname;
      do
      {
        uniqeFilename.Length = maxfnlen;
        uniqeFilename.AppendFormat(".{0:x3}", num++);
        uniqeFilename.Append(ext);
        localname = Path.Combine(dir, uniqeFilename.ToString());
      } while (File.Exists(localname) || Directory.Exists(localname));
      return uniqeFilename.ToString();
    }
    public static string MakeUniqueFilename(string filename, string dir)
    {
      int num = 0;
      return MakeUniqueFilename(filename, dir, ref num);
    }
    public static string MakeUniqueFilename(string filename)
    {
      int num = 0;
      return MakeUniqueFilename(filename, 
        Directory.GetCurrentDirectory(), ref num);
    }
    /// <summary>
    /// Возвращает полное имя файла без расширения.
    /// Относительное имя дополняется текущим каталогом.
    /// </summary>
    /// <returns>Полное имя файла</returns>
    public static string GetFullNameWithoutExtension(string _filename)
    {
      _filename = Path.GetFullPath(_filename);
      return Path.Combine(Path.GetDirectoryName(_filename),
        Path.GetFileNameWithoutExtension(_filename));
    }
    /// <summary>
    /// проверяет наличие звездочки или вопросительного знака?<br/>
    /// Звездочка возвращает все файлы<br/>
    /// Вопросительный знак заменяет одну букву
    /// </summary>
    public static string[] FindFiles(string fn)
    {
      if (fn.IndexOf('*') < 0 && fn.IndexOf('?') < 0)
      {
        return new[] { fn };
      }
      string zn = System.IO.Path.GetFileName(fn);
      // A bare pattern with no directory is searched in the current directory.
      string path = fn.Length == zn.Length ? "." : System.IO.Path.GetDirectoryName(fn);
      return System.IO.Directory.GetFiles(path, zn);
    }

    public static bool FileExists(string fname)
    {
      if (fname == null || fname == "")
        return false;
      return File.Exists(fname);
    }

    /// <summary>Возвращает 4-х байтовое слово из четырёх первых букв строки</summary>
    public static int IOTag(string str)
    {
      // The first four characters, upper-cased, are packed little-endian, one low byte each. The
      // string needs at least four characters.
      int znak = (byte)Char.ToUpper(str[0]);
      znak |= (byte)Char.ToUpper(str[1]) << 8;
      znak |= (byte)Char.ToUpper(str[2]) << 16;
      znak |= (byte)Char.ToUpper(str[3]) << 24;
      return znak;
    }

    public static void DumpObj(object obj, TextWriter tw)
    {
      Type t = obj.GetType();
      tw.WriteLine("=== {0} #{1}", t.FullName, obj.GetHashCode());
      tw.Flush();
    }
  }
}
