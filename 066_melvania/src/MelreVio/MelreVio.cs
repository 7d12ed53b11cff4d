/*
 * Marks and checks a per-day key in the Windows global atom table. A fixed prekey atom is found or
 * added, and mkkey turns its atom number XORed with today's day of year into a letter string. That
 * string is registered as a second atom. wlppkey_set creates both atoms, and wlppkey_p looks them
 * up and can delete them. Both must run on the same local day for the key strings to match.
 */
using System; 
using System.Runtime.InteropServices;
using MelreVio;

namespace MelreVio
{
	public class MelreVio
	{
		static char[] prekey =  { 'P', 'R', 'E', 'K', 'E', 'Y', '\0' };
		[DllImport("Kernel32", EntryPoint = "GlobalFindAtomA", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			extern public static ushort GlobalFindAtom( char[] b);

		[DllImport("Kernel32", EntryPoint = "GlobalAddAtomA", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			extern public static ushort GlobalAddAtom( char[] b);

		[DllImport("Kernel32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			extern public static ushort GlobalDeleteAtom(ushort a);
 
		[DllImport("Kernel32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			extern public static ushort GlobalGetAtomNameA(ushort nAtom,byte [] b, int nSize);

		[DllImport("User32.Dll")]
			public static extern int MessageBeep(uint uType); 

		/// <summary>
		/// Reads the ANSI name into a byte buffer, then widens each of the ret returned bytes into
		/// b; b gets no terminating NUL.
		/// </summary>
		public static ushort GlobalGetAtomName(ushort nAtom,char [] b, int nSize)
        {
			byte [] c=new byte[32];
			ushort ret=0;
			ret=GlobalGetAtomNameA(nAtom,c,nSize);   
			for(int i=0;i<ret;i++)
            {
				 char d=(char)c[i];
				 b[i]=d;
            }
	        return ret;
        }
        /// <summary>
        /// Writes seed in base 26 as letters, lowest digit first, then a NUL; e.g. 49200 XOR day 5
        /// = 49205 = 13 + 20·26 + 20·676 + 2·17576 gives "NUUC". A zero seed writes only the NUL.
        /// </summary>
        public static void mkkey(uint locktype, char [] keybuf)
		{
			uint seed = locktype;
			uint dayno;
			byte sum;
			int  i;

			DateTime dt=DateTime.Now;
			DateTime dt2 = dt.ToLocalTime();

			dayno =(uint)dt2.DayOfYear;
			seed ^= dayno;
			for (i = 0; seed > 0; i++) 
			{
				sum = (byte) (seed % 26);
				keybuf[i] = (char) ('A' + sum);
				seed /= 26;
			}
			keybuf[i] = '\0';
		}
		/// <summary>
		/// Returns 0 only when the prekey atom can be neither found nor added; otherwise it returns
		/// the key atom, which is 0 if adding the key string fails.
		/// </summary>
		public static uint wlppkey_set ()
		{
			char [] keybuf=new char[32] ;
			uint locktype = 0;

			locktype = GlobalFindAtom (prekey);
			if (locktype == 0)
			{
				locktype = GlobalAddAtom (prekey);
				if (locktype == 0)
					return 0;    /* fell on deaf ears */
			}

			mkkey (locktype, keybuf);

			locktype = GlobalFindAtom (keybuf);
			if (locktype == 0) {
				locktype = GlobalAddAtom (keybuf);
			}
			
			return locktype;
		}
		public static ushort wlppkey_p(int clear)
		{
			char [] keybuf=new char[32] ;
			ushort locktype = 0;
			
			//Only Win32
			if(Environment.OSVersion.Platform==PlatformID.Unix)
				return 0;

			/* Check for presence of prekey */
			locktype = GlobalFindAtom(prekey);
			if (locktype == 0)
				return 0;        /* not found */

			/* if needed, clear all copies of prekey */
			if (clear != 0)
			{
				/* prekey found at least once, delete all copies of it */
				do
				{
					GlobalDeleteAtom(locktype);
				}while(GlobalFindAtom (prekey) != 0);
			}

			// The key is built from the prekey atom number read before deletion, so it matches the
			// string wlppkey_set produced.
			mkkey (locktype, keybuf);

			locktype = GlobalFindAtom (keybuf);
			if (locktype != 0 && clear != 0)
			{
				do
				{
					/* Found at least one, delete them all */
					GlobalDeleteAtom(locktype);
				}while(GlobalFindAtom(keybuf) != 0);
			}
			// This is the atom number found before clearing, so it stays nonzero after a
			// successful clear.
			return locktype;
			}
			
		} /* End of class MelreVio */

} /* End of namespace MelreVio */
