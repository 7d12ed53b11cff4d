/*
 * Bitmap and bit-mask helpers: pixel structs, overloads that pass a default argument on, smoothing
 * of a BitMask by Closing then Opening, and two walks along a contour. Both walks begin at
 * FindBit(true) and step with Contour8Next(current, previous), so each step needs the point before
 * it. ObjMaskDo also tests each border point against a data mask, clears object-mask bits that
 * fall outside it, and queues the points where the border leaves and re-enters the data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.lib.Layers
{
  // bitmap utiliies..

  public sealed partial class Bitlib
  {
    #region ---- RGB-ARGB struct ----
    /// <summary>
    /// Fields run B, G, R, which is the byte order of a 24-bit GDI+ pixel.
    /// </summary>
    private struct RGB
    {
      public byte B;
      public byte G;
      public byte R;

      public RGB(Color c)
      {
        R = c.R;
        G = c.G;
        B = c.B;
      }

      public static bool operator ==(RGB a, RGB b)
      {
        return a.B == b.B && a.G == b.G && a.R == b.R;
      }

      public static bool operator !=(RGB a, RGB b)
      {
        return a.B != b.B || a.G != b.G || a.R != b.R;
      }

      public override bool Equals(object x)
      {
        if (x is RGB)
        {
          RGB crgb = (RGB)x;
          return (this == crgb);
        }
        return false;
      }

      /// <summary>
      /// XOR of the channels gives the same hash when values are permuted, e.g. B1 G2 R3 and B3 G2
      /// R1.
      /// </summary>
      public override int GetHashCode()
      {
        return B.GetHashCode() ^ G.GetHashCode() ^ R.GetHashCode();
      }



    }// struct RGB

    private struct ARGB
    {
      public byte B;
      public byte G;
      public byte R;
      public byte A;

      public ARGB(Color c)
      {
        A = c.A;
        R = c.R;
        G = c.G;
        B = c.B;
      }

    }// struct ARGB

    #endregion


    #region --- Import from noncommon types --

    public static BitMask Bitmap2BitMask(Bitmap bm)
    {
      return Bitmap2BitMask(bm, Color.Black);
    }


    public unsafe static Bitmap RSPadM2Bitmap(RSPadM rp, string bedName, IVal2Color v2c)
    {
      return RSBed2Bitmap(rp.GetBedArray(bedName), v2c, bedName);
    }



    private static Bitmap RSBed2Bitmap(Mem rb, IVal2Color v2c)
    {
      return RSBed2Bitmap(rb, v2c, null);
    }


    #endregion


    #region ---- Gaussian Smoothing ----


    public static BitMask BitMaskSmooth(BitMask bm)
    {
      return BitMaskSmooth(bm, BitMask.K38);
    }


    /// <summary>
    /// Opening works on the result of Closing, and both out values are discarded.
    /// </summary>
    public static BitMask BitMaskSmooth(BitMask bm, IDX[] kern)
    {
      int wf;
      bm = bm.Closing(kern, out wf);
      bm = bm.Opening(kern, out wf);
      return bm;
    }

    /// <summary>
    /// Returns null when the mask is empty, when Contour8Next finds no next point, or when the walk
    /// revisits a point other than the start, so only a single closed loop succeeds. The start is
    /// not repeated at the end. list.Contains makes each step linear in the number of points found
    /// so far.
    /// </summary>
    public static IDX[] BitMaskContourII(BitMask bmCont)
    {

      IDX wIDX = bmCont.FindBit(true);
      if (wIDX == IDX.Null) return null;

      ArrayList list = new ArrayList();

      list.Add(wIDX);
      IDX wIdxGot = wIDX;
      IDX wIdxLast = wIDX;
      while (true)
      {
        IDX wIdxNext = bmCont.Contour8Next(wIdxGot, wIdxLast);
        if (wIdxNext == IDX.Null) return null;
        if (list.Contains(wIdxNext))
        {
          if (wIdxNext == wIDX) break;
          return null;
        }

        list.Add(wIdxNext);

        wIdxLast = wIdxGot;
        wIdxGot = wIdxNext;
      }

      return (IDX[])list.ToArray(typeof(IDX));

    }// BitMaskContourII()



    /// <summary>
    /// bmObjMask is changed in place by ClearBit, even when null is returned later.
    /// </summary>
    public static Queue ObjMaskDo(BitMask bmData, BitMask bmObjMask)
    {
      BitMask bmCont = bmObjMask.MaskBorder();


      IDX wIDX = bmCont.FindBit(true);
      if (wIDX == IDX.Null) return null;

      IDX wIdxGot, wIdxLast, wIdxNext;

      wIdxGot = wIdxLast = wIDX;

      while (true)
      {
        // Moves the starting point forward to the first border bit that lies inside the data, so
        // the walk starts in the "inside" state. If the border never reaches data, null is
        // returned when Contour8Next returns null or the walk comes back to its start.
        if (bmData[wIdxGot])
        {
          wIDX = wIdxGot;
          // wIDX becomes the new start, so the main walk ends when it returns to this point.
          wIdxGot = wIdxLast = wIdxGot;
          break;
        }
        wIdxNext = bmCont.Contour8Next(wIdxGot, wIdxLast);
        if (wIdxNext == IDX.Null || wIdxNext == wIDX) return null;
        wIdxLast = wIdxGot;
        wIdxGot = wIdxNext;
      }

      Queue queue = new Queue();

      IDX wIdxQueue = wIDX;
      queue.Enqueue(wIdxQueue);

      bool wData8Last = true;
      while (true)
      {
        wIdxNext = bmCont.Contour8Next(wIdxGot, wIdxLast);
        if (wIdxNext == IDX.Null) return null;
        if (wIdxNext == wIDX) break;

        bool wData8 = bmData[wIdxNext];

        if (!wData8) bmObjMask.ClearBit(wIdxNext);

        if (wData8Last != wData8)
        {
          // On leaving the data the last inside point is queued, and on re-entering the first
          // inside point is queued; a re-entry point that is already queued makes the result null.
          if (wData8Last)
            wIdxQueue = wIdxGot;
          else
          {
            wIdxQueue = wIdxNext;
            if (queue.Contains(wIdxQueue)) return null;
          }
          queue.Enqueue(wIdxQueue);
          wData8Last = wData8;
        }

        wIdxLast = wIdxGot;
        wIdxGot = wIdxNext;
      }

      // Moves the start point to the back. Example: start S, leave after A, re-enter at B, leave
      // after C, then reach S from outside: the queue S,A,B,C becomes A,B,C,S, which lists leave
      // and re-enter points in pairs.
      if (queue.Count > 1)
      {
        wIdxGot = (IDX)queue.Dequeue();
        queue.Enqueue(wIdxGot);
      }

      return queue;

    }// ObjMaskDo()

    #endregion


  }// class Bitlib

}// namespace melvania.lib.Layers
