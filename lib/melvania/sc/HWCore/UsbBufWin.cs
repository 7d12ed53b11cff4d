/*
 * Wraps one overlapped USB read. StartRead marks the buffer busy and begins a transfer into
 * caller-supplied memory, and GetReadResult waits for it to end, clears the busy flag and returns
 * the byte count. The event and the native overlapped structure are made once in the constructor
 * and reused for every transfer. Calls must alternate, because a second StartRead before
 * GetReadResult throws.
 */
using System;

using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
  {
  public class UsbBufWin: IUsbBuf, IDisposable
    {
    UsbComWin device;
    nint mem;
    int buflen;
    System.Threading.Overlapped ovbase;
    unsafe System.Threading.NativeOverlapped* ovp;
    System.Threading.ManualResetEvent ev;
    bool Busy;

    int id;

    public unsafe UsbBufWin(UsbComWin dev, int len, int id = 0)
      {
      device= dev;
      buflen= len;
      this.id= id;
      // The event starts signaled, and its handle goes into the overlapped structure that each
      // transfer uses.
      ev= new System.Threading.ManualResetEvent(true);
      ovbase= new System.Threading.Overlapped();
      ovbase.EventHandleIntPtr= ev.SafeWaitHandle.DangerousGetHandle();
      ovp= NativeOver.Alloc(ovbase);
      }

    public System.Threading.WaitHandle GetWaitHandle()
        {
        return ev;
        }

    public int Id => id;

    ~UsbBufWin()
      {
      Dispose(false);
      }

    public void Dispose()
      {
      Dispose(true);
      GC.SuppressFinalize(this);
      }

    protected virtual unsafe void Dispose(Boolean disposing)
      {
      // A busy buffer keeps its overlapped structure allocated, since the pending transfer may
      // still use it.
      if (Busy)
        {
        HWEnv.WriteErrorLine("UsbBufWin[{0}]: disposing busy buffer. Memory leak", Id);
        return;
        }
      NativeOver.Free(ovp);
      return;
      }

    public unsafe void StartRead(nint newmem)
      {
      if (Busy)
        {
        HWEnv.WriteErrorLine("UsbBufWin[{0}]: can't start transfer for busy buffer", Id);
        throw new ApplicationException("UsbBufWin: internal error: attempt to start transfer for busy buffer");
        }
      mem = newmem;
      Busy= true;
      if (!device.BeginDataXfer(0x82, mem, buflen, ovp))
        {
        // Clearing the flag on failure lets the buffer be started again.
        Busy= false;
        HWEnv.WriteErrorLine("UsbBufWin[{0}]: transfer start failed", Id);
        throw new ApplicationException("UsbBufWin Start failed");
        }
      return;
      }

    public unsafe int GetReadResult()
      {
      int rb= 0;
      if (!device.WaitAndFinishDataXfer(ref rb, ovp))
        {
        int err= System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        // Error 995 is not reported, and Busy is cleared on every path.
        if (err != 995)
          {
          device.WinError(String.Format("UsbBufWin[{0}] WaitAndFinishDataXfer", Id));
          }
        }
      Busy= false;
      return rb;
      }

    public void Abort()
      {
      return;
      }

    public void Free()
      {
      return;
      }
    }
  }
