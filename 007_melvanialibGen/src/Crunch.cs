using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using norlania.lib.math;

namespace melvania.lib.Gen
{
    /// <sysmary>
    /// Summary description for Crunch: Provides encrypted file output.
    /// </sysmary>
    public class Crunch
    {
        /// <Sysmary>
        /// Default key password for encryption.
        /// </Sysmary>
        public readonly static byte[] DefPass = { (byte)'K', (byte)'E', (byte)'Y', (byte)'_', (byte)'X' };

        /// <Sysmary>
        /// Encrypt a string and return a packed string.
        /// </Sysmary>
        /// <param name="s">String to convert.</param>
        /// <returns>Encrypted file as a byte [].</returns>
        public static byte[] Pack(string s)
        {
            // A new random five-byte key is made for each call. InCrunch appends it to the output,
            // so UnPack can recover it from the tail.
            byte[] pswd = new byte[5];
            using (RandomNumberGenerator r = RandomNumberGenerator.Create())
                r.GetBytes(pswd);
            byte[] ret = InCrunch(s, pswd);
            return ret;
        }

        /// <Sysmary>
        /// Save a string into a file, either packed or as plain text.
        /// </Sysmary>
        /// <param name="fn">File name to save.</param>
        /// <param name="s">string to save into file.</param>
        /// <param name="bPack">true to pack or false to save unpacked.</param>
        /// <returns></returns>
        public static bool Save(string fn, string s, bool bPack)
        {
            try
            {
                // FileMode.Create truncates an existing file. Packed output is raw bytes, not
                // encoded text.
                FileStream fs = File.Open(fn, FileMode.Create, FileAccess.Write, FileShare.Read);
                if (bPack)
                {
                    byte[] p = Pack(s);
                    fs.Write(p, 0, p.Length);
                    fs.Close();
                }
                else
                {
                    StreamWriter sw = new StreamWriter(fs);
                    sw.Write(s);
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                return false;
            }
            return true;
        }

        /// <Sysmary>
        /// Load a file name.  If an encrypted file, load and decode it.
        /// </Sysmary>
        /// <param name="fn">File name to load.</param>
        /// <returns>Decrypted text file or null.</returns>
        public static string Load(string fn, string pref)
        {
            try
            {
                // The file is read as text first only to test for the plain-text prefix. Packed
                // data is then reread as raw bytes, because text decoding would change them.
                StreamReader sr = File.OpenText(fn);
                string ret = sr.ReadToEnd();
                sr.Close();
                if (ret.StartsWith(pref))
                    return ret;
                FileStream fs = File.OpenRead(fn);
                byte[] bxml = new byte[fs.Length];
                fs.Read(bxml, 0, (int)fs.Length);
                fs.Close();
                ret = UnPack(bxml);
                return ret;
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                return null;
            }
        }

        /// <Sysmary>
        /// Load and conditionally remove decryption.
        /// </Sysmary>
        /// <param name="fn">File name to load.</param>
        /// <param name="sxml">the file in a string (out).</param>
        /// <returns>Return true on sxml is a encrypted file in a string.</returns>
        public static bool Load(string fn, string pref, out string sxml)
        {
            sxml = null;
            try
            {
                StreamReader sr = File.OpenText(fn);
                sxml = sr.ReadToEnd();
                sr.Close();
                // Plain text comes back unchanged with false, so the caller knows it was not
                // packed.
                if (sxml.StartsWith(pref))
                    return false;
                FileStream fs = File.OpenRead(fn);
                byte[] bxml = new byte[fs.Length];
                fs.Read(bxml, 0, (int)fs.Length);
                fs.Close();
                sxml = UnPack(bxml);
                return true;
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                return false;
            }
        }

        /// <Sysmary>
        /// Check the leading bytes for the prefix to identify the data as plain text.
        /// Otherwise decrypt it.
        /// </Sysmary>
        /// <param name="bxml">Data to check.</param>
        public static string ConditionallyUnpack(byte[] bxml, string pref)
        {
            try
            {
                bool flag = true;
                int i = 0;
                // The prefix is compared byte by byte against the raw data. Data shorter than the
                // prefix throws, and the method returns null. An empty prefix always counts as
                // plain text.
                foreach (char c in pref)
                {
                    if (bxml[i] != (byte)c)
                    {
                        flag = false;
                        break;
                    }
                    i++;
                }
                if (flag)
                    return System.Text.Encoding.UTF8.GetString(bxml);
                return UnPack(bxml);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
            return null;
        }

        public static string UnPack(byte[] s)
        {
            // The last five bytes are taken as the key. Input shorter than five bytes throws here;
            // Load and ConditionallyUnpack catch this and log it.
            byte[] pswd = new byte[5];
            int j = 0;
            for (int i = s.Length - 5; i < s.Length; i++)
            {
                pswd[j++] = s[i];
            }
            string ret = DeCrunch(s, pswd);
            return ret;
        }

        /// <summary>
        /// The output holds one byte per char followed by the key bytes, so "AB" with a five-byte
        /// key gives seven bytes. A null key or one shorter than five bytes falls back to DefPass.
        /// </summary>
        public static byte[] InCrunch(string s, byte[] pswd)
        {
            if ((pswd == null) || (pswd.Length < 5))
                pswd = DefPass;
            byte lastpswd = pswd[0], newpswd;
            int i = 0, n = s.Length;
            int inner = 0;
            int m = pswd.Length;

            byte[] outbuf = new byte[n + m];
            while (i < n)
            {
                // Because of the pre-increment, the key stream starts at pswd[1] and wraps round
                // to pswd[0]. Each byte is mixed with the current and the previous key byte, and
                // pswd[0] serves as the first previous one. DeCrunch must walk the key in exactly
                // the same way.
                if (++inner >= m)
                    newpswd = pswd[inner = 0];
                else
                    newpswd = pswd[inner];
                char c = s[i];
                // Only one byte is stored per char, so chars above 255 become '?' and do not
                // survive a round trip.
                if (c >= 256)
                    c = '?';

                outbuf[i] = (byte)(c ^ newpswd ^ lastpswd);
                ++i;
                lastpswd = newpswd;
            }

            for (int x = 0; x < m; x++)
                outbuf[outbuf.Length - (m - x)] = pswd[x];
            return outbuf;
        }
        public static string DeCrunch(byte[] s, byte[] pswd)
        {
            if ((pswd == null) || (pswd.Length < 5))
                pswd = DefPass;
            byte lastpswd = pswd[0], newpswd;
            int inner = 0;
            int m = pswd.Length;
            // The last m bytes are the key, not data. XOR with the same two key bytes restores
            // each char.
            int i = 0, n = s.Length - m;
            char[] cpn = new char[n];
            while (i < n)
            {
                if (++inner >= m)
                    newpswd = pswd[inner = 0];
                else
                    newpswd = pswd[inner];

                cpn[i] = (char)(s[i] ^ newpswd ^ lastpswd);

                ++i;
                lastpswd = newpswd;
            }
            return new string(cpn);
        }
    }
}
