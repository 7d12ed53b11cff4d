/*
 * Converts strings to and from a byte form in which each character is XORed with two consecutive
 * bytes of a repeating key, and the key itself is appended at the end. Pack draws five random key
 * bytes and calls InCrunch. UnPack takes the key back from the last five bytes and calls DeCrunch.
 * Save and Load write plain or packed files, and on reading they tell the two apart by a
 * caller-given prefix. Failures are logged through LogWin.TraceError and reported as false or
 * null.
 */
using System;
using System.IO;

using System.Text;
using melvania.lib.Gen;


namespace melvania.lib.Gen
{
   public class Crunch
   {
      // must be 5 long
      public static readonly byte[] DefPass = { (byte)'P', (byte)'L', (byte)'C', (byte)'H', (byte)'D' };

      /// <summary>
      /// A fresh key on each call means the same string packs to different bytes each time, but
      /// UnPack needs nothing beyond the output.
      /// </summary>
      public static byte[] Pack(string s)
      {
	 byte[] buf = new byte[5];
	 new Random().NextBytes(buf);
	 return InCrunch(s, buf);
      }
      public static bool Save(string fn, string s, bool bPack)
      {
	 try
	 {
	    FileStream fi = File.Open(fn, FileMode.Create, FileAccess.Write, FileShare.Read);
	    if (bPack)
	    {
	       byte[] crx = Pack(s);
	       fi.Write(crx, 0, crx.Length);
	       fi.Close();
	    }
	    else
	    {
	       StreamWriter sw = new StreamWriter(fi);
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
      public static string Load(string fn, string pref)
      {
	 try
	 {
	    // The file is read as text only to test the prefix. On a mismatch it is read again as raw
	    // bytes, because the packed form must be decoded from its exact bytes.
	    StreamReader sw = File.OpenText(fn);
	    string xml = sw.ReadToEnd();
	    sw.Close();
	    if (xml.StartsWith(pref))
		 return xml;
	    // Crunched — read binary file
	    FileStream fno = File.OpenRead(fn);
	    byte[] s = new byte[fno.Length];
	    fno.Read(s, 0, (int)fno.Length);
	    fno.Close();
	    // A file shorter than five bytes makes UnPack index before the start of the array. The
	    // exception is caught below and null is returned.
	    return UnPack(s);
	 }
	 catch (Exception e)
	 {
	    LogWin.TraceError(e);
	    return null;
	 }
      }
      /// <summary>
      /// Returns true only when the file was packed and has been unpacked into sxml. False means
      /// either plain text, which sxml holds as read, or a failure.
      /// </summary>
      public static bool Load(string fn, string pref, out string sxml)
      {
	 sxml = null;
	 try
	 {
	    StreamReader sw = File.OpenText(fn);
	    sxml = sw.ReadToEnd();
	    sw.Close();
	    if (sxml.StartsWith(pref))
		 return false;
	    // Crunched — read binary file
	    FileStream fno = File.OpenRead(fn);
	    byte[] s = new byte[fno.Length];
	    fno.Read(s, 0, (int)fno.Length);
	    fno.Close();
	    sxml = UnPack(s);
	    return true;
	 }
	 catch (Exception e)
	 {
	    LogWin.TraceError(e);
	    return false;
	 }
      }
      /// <summary>
      /// Each prefix character is cast to a byte and compared with the same position in bxml. A
      /// match decodes the bytes as UTF-8, and a mismatch treats them as packed. A bxml shorter
      /// than the prefix throws, so null is returned.
      /// </summary>
      public static string ConditionallyUnpack(byte[] bxml, string pref)
      {
	 try
	 {
	    bool bm = true;
	    int il = 0;
	    foreach (char c in pref)
	    {
	       if (bxml[il] != (byte)c)
	       {
		  bm = false;
		  break;
	       }
	       il++;
	    }
	    if (bm)
		 return Encoding.UTF8.GetString(bxml);
	    return UnPack(bxml);

	 }
	 catch (Exception e)
	 {
	    LogWin.TraceError(e);
	    return null;
	 }
      }

      public static string UnPack(byte[] s)
      {
	 byte[] crx = new byte[5];
	 int il = 0;
	 for (int i = s.Length - 5; i < s.Length; i++)
	    crx[il++] = s[i];
	 return DeCrunch(s, crx);
      }

      /// <summary>
      /// The output has s.Length plus key-length bytes. The key index is incremented before use and
      /// prev starts at pswd[0]. With a 5-byte key, character 0 is mixed with pswd[1]^pswd[0],
      /// character 3 with pswd[4]^pswd[3], and character 4 wraps to pswd[0]^pswd[4]. A null or
      /// short key is replaced by DefPass, which is then what gets appended.
      /// </summary>
      public static byte[] InCrunch(string s, byte[] pswd)
      {
	 if (pswd == null || pswd.Length < 5)
	    pswd = DefPass;
	 byte prev = pswd[0];
	 int ics = 0;
	 int ils = s.Length;
	 int ips = 0;
	 int ilp = pswd.Length;
	 byte[] xo = new byte[ils + ilp];
	 while (ics < ils)
	 {
	    byte px;
	    if (++ips >= ilp)
		 px = pswd[ips = 0];
	    else
		 px = pswd[ips];
	    char cs = s[ics];
		 // Only one byte is stored per character, so anything at or above 256 becomes '?' and
		 // cannot be restored.
		 if (cs >= 256) cs = '?';
	    xo[ics] = (byte)((byte)(cs) ^ (byte)px ^ (byte)prev);
	    ics++;
	    prev = px;
	 }
	 for (int i = 0; i < ilp; i++)
	    xo[xo.Length - (ilp - i)] = pswd[i];
	 return xo;
      }
      /// <summary>
      /// XOR with the same two key bytes cancels, so repeating InCrunch's sequence restores the
      /// text. The trailing ilp key bytes are excluded from the result.
      /// </summary>
      public static string DeCrunch(byte[] s, byte[] pswd)
      {
	 if (pswd == null || pswd.Length < 5)
	    pswd = DefPass;
	 byte prev = pswd[0];
	 int ips = 0;
	 int ilp = pswd.Length;
	 
	 int ils = s.Length - ilp;
	 char[] rv = new char[ils];
	 byte px;
	 // The increment clause decodes the current byte with the px chosen in the body, then shifts
	 // px into prev, matching the order in InCrunch.
	 for (int ics = 0; ics < ils;
          rv[ics] = (char)((byte)(s[ics++]) ^ (byte)px ^ (byte)prev),prev = px)
			if (++ips >= ilp)
			  px = pswd[ips = 0];
			else
			  px = pswd[ips];
	 return new string(rv);
      }
   }
}
