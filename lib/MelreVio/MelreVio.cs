using System;
using System.Runtime.InteropServices;  // needed for DllImport

namespace MelreVio
{
	public class MelreVio
	{
		static char [] prekey = {'P','L','A','C','E','H','O','L','D','E','R','\0'};

		/*
		 * six routines to share a key to registers with BasisMaintenance
		 * basic idea is that one or other program stores it in shared memory, and then
		 * uses it to build a rotating key. Start by someone storing it. 
		 * we add routines in this file to be methods of this class
		 */
		
		// please note that the first non-zero return code of a call to GlobalFindAtomA 
		// reserves this "process" for your use!!. Basis Maintenance holds the first,
		// BVerify holds the second, the PC Passport network license holds the third
		
		// also note the hack to deal with the overloading of GlobalGetAtomNameA()

		// find an integer handle for a string in shared memory
		[DllImport("Kernel32",EntryPoint="GlobalFindAtomA",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.StdCall)]
    	public static extern ushort GlobalFindAtom(char [] b); 
		// add a string to shared memory, return  integer handle for it
		[DllImport("Kernel32",EntryPoint="GlobalAddAtomA",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.StdCall)]
    	public static extern ushort GlobalAddAtom(char [] b);  
		// decrement the usage of an integer handle
		[DllImport("Kernel32",EntryPoint="GlobalDeleteAtom",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.StdCall)]
    	public static extern ushort GlobalDeleteAtom(ushort a);  
		
		// inject  a byte string version back.  Old C# did not handle byte strings
		[DllImport("Kernel32",EntryPoint="GlobalGetAtomNameA",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.StdCall)]
    	public static extern ushort GlobalGetAtomNameA(ushort nAtom, byte [] b, int nSize);  
		// Inlined version for compatibility
		public static ushort GlobalGetAtomName(ushort nAtom, char [] b, int nSize)  
		{
		   // The scratch buffer is at least 32 bytes, but only nSize is passed to the API, so the
		   // caller's b must hold as many chars as the returned length.
		   byte [] bb = new byte[Math.Max(nSize, 32)];
		   ushort i = 0;
		   
		   i = GlobalGetAtomNameA(nAtom, bb, nSize);
		   // Each ANSI byte is widened to a char one by one; no terminating zero is written into
		   // b.
		   for (int m=0; m<i; m++)  
		   {
		    char c = (char)bb[m];
		    b[m] = c;
		   }
		   return i;
		}
		
		// this beep comes in useful for this application
   		[DllImport("User32",EntryPoint="MessageBeep")]
		public static extern int MessageBeep(uint uType);
		
		
		/*
		 * make a key, which  will depend on today's date and the  
		 * number passed in
		 */
		public static void mkkey(uint a, char [] keybuf)
		{
		     uint d = a;
		     
		    // XOR with the local day of year makes the key change daily, so both programs must run
		    // on the same calendar day to agree on it.
		    d ^= (uint)DateTime.Now.ToLocalTime().DayOfYear;
			int c = 0;
			/* extract a letter (A=0, base 26) */
		    while(d > 0)  
		    {
				// Writes base-26 digits least significant first. For example, d = 27 gives "BB"
				// (27 % 26 = 1, then 1 % 26 = 1).
				byte m = (byte)(d % 26);
				keybuf[c] = (char)('A' + m);
				d /= 26;
				c++;
				} 
			
  	        // If d is zero, the loop does not run and the key is the empty string. keybuf must
  	        // hold the digits plus the terminator.
  	        keybuf[c]=(char)0; 
		}
		
		// perform the preamble to making a key one time only each time
		// called, then use as C pointer arithmetic 
		public static uint wlppkey_set()
		{  
		   char [] serial = new char[32];
		   uint atom;
		   
		   // The key is only as stable as this atom number: whichever program registers the
		   // preamble first decides the value both of them use.
		   atom = GlobalFindAtom(prekey);
		   if (atom == 0)
		   {
		     atom = GlobalAddAtom(prekey);
		     if (atom == 0)
		        return 0;
		   }
		   
		    // The daily key is derived from the preamble's atom number, so deleting and re-adding
		    // the preamble can change it.
		    mkkey(atom, serial);
		   atom = GlobalFindAtom(serial);
		   if (atom == 0)
		     atom = GlobalAddAtom(serial);
		   return atom;
		}
		
		// purge melrevio from shared objects
		public static ushort wlppkey_p(int clear)
		{  
		   // On Unix this returns before any Kernel32 call is made.
		   if (System.Environment.OSVersion.Platform == PlatformID.Unix)
		     return 0;   // do not think this is needed on unix
		   char [] serial = new char[32];
		   ushort atom;
		   
		    atom = GlobalFindAtom(prekey);
			if (atom == 0) 
			  return 0;	// not there, no need to clear
			// Global atoms are reference counted, so deletion repeats until the find fails, which
			// clears the references held by other programs too.
			if (clear != 0)
			   do
			     GlobalDeleteAtom(atom);
			   while (GlobalFindAtom(prekey) != 0);
		
		   // The preamble atom number found above is still used here, even after the preamble has
		   // been deleted, so the same daily key is rebuilt.
		   mkkey(atom,serial);
		   atom = GlobalFindAtom(serial);
		   if ((atom != 0)&&(clear != 0))
		   {
		   do
		      GlobalDeleteAtom(atom);
		   while (GlobalFindAtom(serial)!=0);
		   }
		   // Returns the key atom as it was before deletion, or 0 if it was absent.
		   return atom;
		}
	}
}
