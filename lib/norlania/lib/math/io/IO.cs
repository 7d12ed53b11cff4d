/*
 * Static helpers for file names and small I/O tasks. They choose a free numbered file name, strip
 * extensions, expand wildcard names, check whether a file exists, pack a four-letter tag into an
 * int and write a one-line object dump.
 */
using System;
using System.IO;
using System.Text;

namespace norlania.lib.math.io
{
    /// <summary>
    /// Static functions for read-write purposes
    /// </summary>
    public sealed class IO
    {

        private IO() { }

        #region Working with filenames 
        public static string MakeUniqueFilename(string filename, string dir, ref int num)
        {
            string ext = Path.GetExtension(filename);
            int i = filename.Length - ext.Length;
            StringBuilder sb = new StringBuilder(filename);
            if (num < 0)
                num = 0;
            string full;
            do
            {
                sb.Length = i;
                // Inserts a three-digit hex counter before the extension and retries while a file
                // or directory of that name exists in dir. For example, "scan.dat" gives
                // "scan.000.dat", then "scan.001.dat", and a counter of 10 gives "00a". Only the
                // name is returned, and num ends one past the number used.
                sb.AppendFormat(".{0:x3}", num++);
                sb.Append(ext);
                full = Path.Combine(dir, sb.ToString());
            } while (File.Exists(full) || Directory.Exists(full));
            return sb.ToString();
        }

        /// <summary>
        /// Make valid unique file name
        /// </summary>
        /// <param name="filename">trial file name (will be appended with uniquer number)</param>
        /// <param name="dir">path</param>
        /// <returns></returns>
        public static string MakeUniqueFilename(string filename, string dir)
        {
            int k = 0;
            return MakeUniqueFilename(filename, dir, ref k);
        }

        /// <summary>
        /// Equivalent to MakeUniqueFilename(filename,Directory.GetCurrentDirectory())
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string MakeUniqueFilename(string filename)
        {
            int k = 0;
            return MakeUniqueFilename(filename, Directory.GetCurrentDirectory(), ref k);
        }
        public static string GetFullNameWithoutExtension(string _filename)
        {
            _filename = Path.GetFullPath(_filename);
            return Path.Combine(Path.GetDirectoryName(_filename), Path.GetFileNameWithoutExtension(_filename));
        }
        /// <summary>
        /// Make list of filenames from (possibly) bash-mask names
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public static String[] FindFiles(string fn)
        {
            // Names without * or ? are returned as given, without a check. Otherwise only the
            // file-name part acts as a pattern, searched in the current directory when there is no
            // directory part, and the matching paths include that directory.
            if (fn.IndexOf('*') < 0 && fn.IndexOf('?') < 0)
                return new[] { fn };
            string name = Path.GetFileName(fn);
            string dir = (fn.Length == name.Length) ? "." : Path.GetDirectoryName(fn);
            return Directory.GetFiles(dir, name);
        }
        #endregion

        public static bool FileExists(string fname)
        {
            if (fname == null || fname == "")
                return false;
            return File.Exists(fname);
        }

        public static int IOTag(string str)
        {
            // Packs the first four characters, uppercased and cut to their low byte, with the
            // first one lowest: "abcd" gives 0x44434241. A string shorter than four characters
            // throws.
            int i = (byte)char.ToUpper(str[0]);
            i = i | ((int)(byte)char.ToUpper(str[1]) << 8);
            i = i | ((int)(byte)char.ToUpper(str[2]) << 16);
            i = i | ((int)(byte)char.ToUpper(str[3]) << 24);
            return i;
        }


        public static void DumpObj(object obj, TextWriter tw)
        {
            Type t = obj.GetType();
            tw.WriteLine("=== {0} #{1}", t.FullName, obj.GetHashCode());
            tw.Flush();
        }

    }
}
