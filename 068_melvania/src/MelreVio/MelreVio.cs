/*
 * Keeps two names in the Windows global atom table: a fixed prefix name and a key name built from
 * the prefix atom's number and the local day of the year. wlppkey_set creates whichever is missing
 * and returns the key atom. wlppkey_p looks both up, can delete them, and returns the key atom or
 * 0.
 */
using System;
using System.Runtime.InteropServices;

namespace MelreVio
{
    public class MelreVio
    {
        [DllImport("kernel32", EntryPoint = "GlobalFindAtomA", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
        public static extern UInt16 GlobalFindAtom(char[] b);
        [DllImport("kernel32", EntryPoint = "GlobalAddAtomA", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 GlobalAddAtom(char[] b);
        [DllImport("kernel32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 GlobalDeleteAtom(UInt16 a);
        [DllImport("kernel32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 GlobalGetAtomNameA(UInt16 nAtom, byte[] b, Int32 nSize);
        /// <summary>
        /// Reads the ANSI name into a 32-byte buffer and widens each returned byte to a char in b;
        /// returns the character count, 0 when the call fails.
        /// </summary>
        public static UInt16 GlobalGetAtomName(UInt16 nAtom, char[] b, Int32 nSize)
        {
            byte[] bb = new byte[32]; UInt16 nn = 0;
            nn = GlobalGetAtomNameA(nAtom, bb, nSize);
            for (int i = 0; i < nn; i++)
            {
                char c = (char)bb[i];
                b[i] = c;
            }
            return nn;
        }
        [DllImport("User32", EntryPoint = "MessageBeep")]
        public static extern int MessageBeep(UInt32 uType);
        static char[] prekey = { 'B', 'A', 'S', 'I', 'S', 'S', 'O', 'F', 'T', '\0' };

        /// <summary>
        /// XORs a with the day of year and writes the result as base-26 letters, least significant
        /// first, then '\0'. Example: a = 30 on day 1 gives 31, which writes 'F' (31 % 26 = 5) and
        /// then 'B' (1), so "FB".
        /// </summary>
        public static void mkkey(UInt32 a, char[] keybuf)
        {
            UInt32 k = a;
            DateTime ct = DateTime.Now; DateTime ctm = ct.ToLocalTime();
            UInt32 dy = (UInt32)ctm.DayOfYear;
            k = k ^ dy;
            int kk = 0;

            while (k > 0)
            {
                byte lt = (byte)(k % 26);
                keybuf[kk] = (char)('A' + lt);
                k = k / 26; kk++;
            }
            keybuf[kk] = '\0';
        }
        /// <summary>
        /// Returns 0 only if the prefix atom can neither be found nor added.
        /// </summary>
        public static UInt32 wlppkey_set()
        {
            char[] key = new char[32];
            UInt32 rs = GlobalFindAtom(prekey);

            if (rs == 0)
            {
                rs = GlobalAddAtom(prekey);
                if (rs == 0) return 0;
            }
            mkkey(rs, key);
            rs = GlobalFindAtom(key);
            if (rs == 0) rs = GlobalAddAtom(key);

            return rs;
        }
        public static UInt16 wlppkey_p(int clear)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix) 
                return 0;

            char[] key = new char[32];
            UInt16 rs = GlobalFindAtom(prekey);

            if (rs == 0) return 0;
            // GlobalDeleteAtom lowers a reference count, so deletion repeats until the name is
            // gone.
            if (clear != 0)
                do { GlobalDeleteAtom(rs); }
                while (GlobalFindAtom(prekey) != 0);

            // The key is derived from the prefix atom number read before deletion.
            mkkey(rs, key);
            rs = GlobalFindAtom(key);
            if (rs != 0 && clear != 0)
                do { GlobalDeleteAtom(rs); } while (GlobalFindAtom(key) != 0);
            
            return rs;
        }
    }
}
