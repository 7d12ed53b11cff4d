/*
 * Uses the Win32 global atom table through Kernel32 to keep a pair of atoms: a base atom with a
 * fixed name, and a second atom whose name is built from the base atom's number and the current
 * day of the year. wlppkey_set creates both atoms when they are absent and returns the second one.
 * wlppkey_p rebuilds the name to look the second atom up and, on request, deletes both. Because
 * the day enters the name, a lookup on a later day computes a different name for the same base
 * atom.
 */
using System;
using System.Runtime.InteropServices;

namespace MelreVio
{
  public class MelreVio
  {
    [DllImport("Kernel32",
     EntryPoint = "GlobalFindAtomA",
     CharSet = CharSet.Ansi,
     CallingConvention = CallingConvention.StdCall)]
    public static extern UInt16 GlobalFindAtom(
     char[] b);

    [DllImport("Kernel32",
     EntryPoint = "GlobalAddAtomA",
     CharSet = CharSet.Ansi,
     CallingConvention = CallingConvention.StdCall)]
    public static extern UInt16 GlobalAddAtom(
     char[] b);


    [DllImport("Kernel32",
     EntryPoint = "GlobalDeleteAtom",
     CharSet = CharSet.Ansi,
     CallingConvention = CallingConvention.StdCall)]
    public static extern UInt16 GlobalDeleteAtom(
     UInt16 a);

    [DllImport("Kernel32",
     EntryPoint = "GlobalGetAtomNameA",
     CharSet = CharSet.Ansi,
     CallingConvention = CallingConvention.StdCall)]
    public static extern UInt16 GlobalGetAtomNameA(
     UInt16 nAtom,
     byte[] b,
     int nSize);

    public static UInt16 GlobalGetAtomName(
      UInt16 nAtom,
      char[] b,
      int nSize)
    {
      // The buffer holds at least nSize bytes. Each byte is widened to a char, and b must hold cnt chars.
      byte[] c00 = new byte[Math.Max(nSize, 32)];
      UInt16 cnt;

      cnt = GlobalGetAtomNameA(nAtom, c00, nSize);
      for (int i = 0; i < cnt; i++)
      {
        byte q = c00[i];
        char c = (char)q;
        b[i] = c;
      }
      return cnt;
    }

    /// <summary>
    /// Name of the base atom; the trailing NUL ends the ANSI string handed to the API.
    /// </summary>
    static char[] prekey = { 'K', 'E', 'Y', 'A', 'T', 'O', 'M', '\0' };


    /// <summary>
    /// Writes a NUL-terminated name of capital letters: a is XORed with the day of the year and the
    /// result is written in base 26, lowest digit first. Example: a=100 on day 5 gives 97; 97%26=19
    /// gives 'T', then 97/26=3 gives 'D', so keybuf holds "TD". A UInt32 needs at most seven
    /// letters, so 32 chars are enough, and a zero result leaves an empty name.
    /// </summary>
    public static void mkkey(
      UInt32 a,
      char[] keybuf)
    {
      UInt32 key1 = a;
      Int32 i;

      DateTime dt = System.DateTime.Now;
      dt = dt.ToLocalTime();
      UInt32 kk = (UInt32)dt.DayOfYear;
      key1 = key1 ^ kk;

      for (i = 0; key1 > 0; i++)
      {
        Byte b = (Byte)(key1 % 26);
        keybuf[i] = (char)(((int)'A') + b);
        key1 = key1 / 26;
      }
      keybuf[i] = (char)0;
    }

    /// <summary>
    /// Returns 0 if the base atom cannot be added. Otherwise the derived atom is looked up and is
    /// added only when absent, so a second call on the same day returns the same number without
    /// adding the atom again.
    /// </summary>
    public static UInt32 wlppkey_set()
    {
      char[] keybuf = new char[32];

      UInt32 l33 = GlobalFindAtom(MelreVio.prekey);
      if (l33 == 0)
      {
        l33 = GlobalAddAtom(MelreVio.prekey);
        if (l33 == 0)
          return 0;
      }

      mkkey(l33, keybuf);

      l33 = GlobalFindAtom(keybuf);
      if (l33 == 0)
      {
        l33 = GlobalAddAtom(keybuf);
      }
      return l33;
    }

    [DllImport("User32", EntryPoint = "MessageBeep")]
    public static extern int MessageBeep(
     UInt32 uType);

    /// <summary>
    /// Returns 0 on Unix or when the base atom is missing. When clear is nonzero, each atom is
    /// deleted repeatedly until lookups fail, which drops every reference the table holds. The
    /// value returned is the derived atom found before deletion. The name is rebuilt from hGlb2,
    /// which is still usable as a number after its atom is deleted.
    /// </summary>
    public static UInt16 wlppkey_p(
        Int32 clear)
    {
      UInt16 hGlb2, hGlb3;
      PlatformID plat = Environment.OSVersion.Platform;
      if (plat == PlatformID.Unix)
        return 0;
      char[] keybuf = new char[32];

      hGlb2 = GlobalFindAtom(prekey);
      if (hGlb2 == 0)
      {
        return 0;
      }
      if (clear != 0)
      {
        do
        {
          GlobalDeleteAtom(hGlb2);
        }
        while (GlobalFindAtom(prekey) != 0);

      }
      mkkey(hGlb2, keybuf);

      hGlb3 = GlobalFindAtom(keybuf);
      if (hGlb3 != 0)
      {
        if (clear != 0)
        {
          do
          {
            GlobalDeleteAtom(hGlb3);
          }
          while (GlobalFindAtom(keybuf) != 0);
        }
      }
      return hGlb3;
    }
  }
}
