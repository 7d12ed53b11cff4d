/*
 * P/Invoke declarations of the Windows kernel32 memory routines, each taking raw pointers and a
 * byte count. Unlike CopyMemory, MoveMemory allows the source and destination to overlap.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

namespace melvania.lib.Streaming {

public class MemUtils {
    [DllImport("kernel32.dll")]
    public static extern void ZeroMemory(IntPtr memptr, int size);

    [DllImport("kernel32.dll")]
    public static extern void CopyMemory(IntPtr dest, IntPtr src, int size);

    [DllImport("kernel32.dll")]
    public static extern void MoveMemory(IntPtr dest, IntPtr src, int size);
}}
