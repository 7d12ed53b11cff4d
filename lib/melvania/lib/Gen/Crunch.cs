/*
 * Reversibly scrambles strings with a rolling XOR against a five-byte key stored at the tail of
 * the output, and saves or loads such data through files, passing content through unchanged when
 * it starts with a given prefix. Pack draws a random key and hands it to InCrunch; UnPack takes
 * the key back off the last five bytes and hands it to DeCrunch, so both sides must walk the key
 * the same way. Also provides a comparer ordering numeric strings by value, a wrapper that
 * reverses any comparer, and static logging to a shared TextWriter.
 */
using System;
using System.IO;

namespace melvania.lib.Gen
{
	public class Crunch
	{
		public static readonly byte[] DefPass = { 0x00,0x00,0x00,0x00,0x00 };
		public Crunch()
		{
		}
		public static byte [] Pack(string s)
		{
			byte [] pswd = new byte[5];	// пароль
        
			// A fresh random key on every call, so packing the same string twice gives different
			// bytes; the key travels inside the result.
			new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(pswd);
			byte [] abRes = InCrunch(s, pswd);

			return abRes;
		}
		public static bool Save(string fn, string s, bool bPack)
		{
			try
			{
				// FileMode.Create truncates an existing file; plain text goes through a
				// StreamWriter with its default encoding.
				FileStream fs= File.Open(fn, FileMode.Create, FileAccess.Write, FileShare.Read);
				
				if( bPack )
				{
					byte [] abRes = Pack(s);
					fs.Write(abRes, 0, abRes.Length);
					fs.Close();
				}
				else
				{
					StreamWriter file = new StreamWriter(fs);
					file.Write(s);
					file.Close();
				}
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
				return false;
			}
			return true;
		}
		public static string Load(string fn, string pref)
		{
			StreamReader fs;
			try
			{
				// The file is read as text only to test the prefix; if it does not match, it is
				// reread as raw bytes, since text decoding would alter the packed bytes.
				fs = File.OpenText(fn);
				string sRes = fs.ReadToEnd();
				fs.Close();
				if( sRes.StartsWith(pref) )
					return sRes;				
                
				FileStream fd = File.OpenRead(fn);
				byte [] p = new byte[fd.Length]; 
				fd.Read(p, 0, (int)fd.Length);
				fd.Close();
				sRes = UnPack(p);
				return sRes;
			}
			catch (Exception e)
			{
				LogWin.TraceError(e);
				return null;
			}
		}
		/// <summary>
		/// Prefixed text and errors both return false, so false alone does not mean the load
		/// failed; true means sxml holds unpacked content.
		/// </summary>
		public static bool Load(string fn, string pref, out string sxml)
		{
			sxml = null;
			StreamReader fs;
			try
			{
				fs = File.OpenText(fn);
				sxml = fs.ReadToEnd();
				fs.Close();
				if( sxml.StartsWith(pref) )
					return false;				
                
				FileStream fd = File.OpenRead(fn);
				byte [] p = new byte[fd.Length]; 
				fd.Read(p, 0, (int)fd.Length);
				fd.Close();
				sxml = UnPack(p);
				return true;
			}
			catch (Exception e)
			{
				LogWin.TraceError(e);
				return false;
			}
		}
    
		public static string ConditionallyUnpack(byte [] bxml, string pref)
		{
			try
			{
				bool bFound = true;
				int ai = 0;
				// Compares the low byte of each prefix char with the start of bxml; a bxml shorter
				// than pref throws on indexing and ends in the catch, returning null.
				foreach(char pch in pref)
				{
					if( bxml[ai] != (byte)pch )
					{
						bFound = false;
						break;
					}
					ai++;
				}
				if( bFound )
				{
					return System.Text.Encoding.UTF8.GetString(bxml); // no decrypt
				}
				return UnPack(bxml);
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
				return null;
			}
		}
    
		/// <summary>
		/// Input shorter than five bytes throws here; DeCrunch decodes only the bytes before the
		/// key.
		/// </summary>
		public static string UnPack(byte [] s)
		{
			byte [] pswd = new byte[5];

			int k = 0;
			for(int i = s.Length - 5; i < s.Length; i++)
				pswd[k++] = s[i];

			return DeCrunch(s, pswd) ;
		}
		public static byte[] InCrunch(string s, byte [] pswd)
		{
			if( pswd == null || pswd.Length < 5 )
				pswd = DefPass;

			// Each char is XORed with the current and previous key bytes, starting with previous =
			// key[0] and current = key[1]: for key k0..k4, char 0 uses k1^k0, char 1 uses k2^k1,
			// char 4 wraps to k0^k4, and the cycle repeats.
			byte last = pswd[0];
			int da = 0;					// string pointer, 
			int i = s.Length;			// string length =  запись
			int k = 0;					// пароль
			int c = pswd.Length;		// длинна пароля
			byte [] abRes = new byte[i+c];

			while( da < i)
			{
				byte n;
				if( ++k >= c)
				{
					k = 0;
					n = pswd[k];
				}
				else
					n = pswd[k];

				char ch = s[da];
				// Only one byte per char is stored, so chars above 255 become '?' and do not
				// round-trip.
				if( ch >= 256 )
					ch = '?';
				abRes[da] = (byte)(((byte)ch) ^ n ^ last);
				
				da++;
				last = n;
			}

            // кладем в конец пароль
			for(i = 0; i < c; i++)
			{
				abRes[abRes.Length - (c - i)] = pswd[i];
			}

			return (abRes);
		}
		public static string DeCrunch(byte [] s,byte [] pswd)
		{
			if( pswd == null || pswd.Length < 5 )
				pswd = DefPass;

			// Mirrors InCrunch's key walk step for step; since XOR undoes itself, each output char
			// is the original low byte. Output length is input length minus key length.
			byte last = pswd[0];
			int k = 0;					// string pointer
			int c = 0;					// password index, as in InCrunch
			int da = s.Length-pswd.Length;
			char [] chs = new char[da];

			while( k<da )
			{
				byte n;
				if( ++c >= pswd.Length )
				{
					n = pswd[c = 0];
				}
				else
					n = pswd[c];

				chs[k] = (char)(s[k] ^ n ^ last);

				k++;
				last = n;
			}
			return new String(chs);
		}
	}

	public class ComparerReverser : System.Collections.IComparer
	{
		System.Collections.IComparer m_base;

		public ComparerReverser(System.Collections.IComparer cmr)
		{
			m_base = cmr;
		}

		/// <summary>
		/// Swapping the arguments inverts the sign of the base result, giving descending order.
		/// </summary>
		int System.Collections.IComparer.Compare(object x, object y)
		{
			return m_base.Compare(y,x);
		}

		public static System.Collections.IComparer Create(System.Collections.IComparer cmr)
		{
			return new ComparerReverser(cmr);
		}

	}
	public class StringNumComparer : System.Collections.IComparer
	{
		public static System.Collections.IComparer Default = new StringNumComparer();
		public static System.Collections.IComparer Reverse = ComparerReverser.Create(Default);

		private static readonly System.Globalization.CultureInfo ms_dci = System.Globalization.CultureInfo.InvariantCulture;
		private static readonly System.Text.RegularExpressions.Regex ms_rxi = new System.Text.RegularExpressions.Regex(@"^[+-]?\d+$");
		private static readonly System.Text.RegularExpressions.Regex ms_rxd = new System.Text.RegularExpressions.Regex(@"^[+-]?\d+\.\d*([eE][+-]\d+)?$");

		private bool m_bIgnoreCase = false;

		public StringNumComparer() : this(false) {}
		public StringNumComparer(bool bIgnoreCase)
		{
			m_bIgnoreCase = bIgnoreCase;
		}

		public static System.Collections.IComparer Create(bool bIgnoreCase)
		{
			return new StringNumComparer(bIgnoreCase);
		}

		int System.Collections.IComparer.Compare(object x, object y)
		{
			// Non-string arguments throw InvalidCastException here.
			string s1 = (string)x;
			string s2 = (string)y;

			// Empty strings sort before any non-empty string and equal each other.
			if( s1.Length == 0 ) // NaN
			{
				if( s2.Length != 0 )
					return -1;
				return 0;
			}

			if( s2.Length == 0 )
			{
				return 1;            // NaN < number
			}

			int cmp;

			// Integers compare as BigInteger, so any digit count works: "10" against "9" gives 1
			// where string order gives -1. The decimal pattern needs a dot, so "5" against "5.0"
			// matches neither pair and falls to string comparison.
			if( ms_rxi.IsMatch(s1) && ms_rxi.IsMatch(s2) )
			{
				cmp = System.Numerics.BigInteger.Parse(s1).CompareTo(System.Numerics.BigInteger.Parse(s2));
			}
			else if( ms_rxd.IsMatch(s1) && ms_rxd.IsMatch(s2) )
			{
				   // Invariant culture keeps the dot as the decimal separator.
				   cmp = Math.Sign(double.Parse(s1,ms_dci) - double.Parse(s2,ms_dci));
			}
			else
			{
				cmp = String.Compare(s1,s2,m_bIgnoreCase); 
			}
			return cmp;
		}
	}
	public class Env
	{
		public static ErrMessageCallBack ErrMessage = null;
		public static ProgressCallBack Progress = null;
		public static bool Trace = true;
		protected static TextWriter m_log = TextWriter.Null;

		public static void Log(string s,bool bnl)
		{
			// With no writer yet, HWEnv.HWEnv.Log is borrowed if set; otherwise the message is
			// dropped. Passing TextWriter.Null to SetStream makes the next call look it up again.
			if( m_log == null || m_log == TextWriter.Null )
			{
				if(HWEnv.HWEnv.Log != null)
					m_log = HWEnv.HWEnv.Log;
				else
					return;
			}
			// The "{0}" format keeps braces in s from being read as format items; the flush makes
			// each message visible at once.
			if( bnl )
				m_log.WriteLine("{0}",s);
			else
				m_log.Write("{0}",s);
			m_log.Flush();
		}
		public static void WriteLine(string fmt)
		{
			// Despite the name, fmt is logged as-is without formatting.
			Log(fmt,true);
		}
		public static void WriteLine(string fmt,object obj)
		{
			Log(String.Format(fmt,obj),true);
		}
		public static void WriteLine(string fmt,params object [] objs)
		{
			Log(String.Format(fmt,objs),true);
		}
		public static void Write(string fmt)
		{
			Log(fmt,false);
		}

		public static TextWriter log { get {return m_log;}}

		public static void SetStream(TextWriter w)
		{
			m_log = w;
		}

	}
}
