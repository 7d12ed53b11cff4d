/*
 * Converts GDI+ bitmaps to BitMask grids and value grids to bitmaps, smooths masks and traces
 * outlines on them. Both conversions lock the bitmap and walk its rows through raw pointers. Grid
 * row i maps to image row height-1-i, so grid row 0 is the image's bottom row. The two tracing
 * methods follow Contour8Next from a first set bit until they return to where they began, and give
 * null when a step yields IDX.Null.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.lib.Layers
{
	unsafe public sealed class Bitlib
	{
		/// <summary>
		/// Bytes in B, G, R order, matching a 24bpp row, so an RGB pointer steps one pixel at a
		/// time; equality compares colour only.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RGB
		{
			public byte	B;
			public byte	G;
			public byte	R;
			public RGB(Color c)
			{
				R = c.R;
				G = c.G;
				B = c.B;
			}
			public static bool operator ==( RGB a, RGB b )
			{
				return a.B == b.B && a.G == b.G && a.R == b.R;
			}
			public static bool operator !=( RGB a, RGB b )
			{
				return a.B != b.B || a.G != b.G || a.R != b.R;
			}
			public override bool Equals(object x)
			{
				if (x is RGB)
				{
					RGB	a = (RGB) x;
					return this == a;
				}
				else
					return false;
			}
			public override int GetHashCode()
			{
				return B.GetHashCode() ^ G.GetHashCode() ^ R.GetHashCode();
			}

		}
		[StructLayout(LayoutKind.Sequential)]
		private struct ARGB
		{
			public byte     B;
			public byte     G;
			public byte     R;
			public byte     A;
			public ARGB(Color c)
			{
				A = c.A;
				R = c.R;
				G = c.G;
				B = c.B;
			}
		}
		public	static		BitMask		Bitmap2BitMask(Bitmap bm)
		{
			return Bitmap2BitMask(bm, Color.Black);
		}
		/// <summary>
		/// Sets a bit for each pixel whose RGB differs from cbg; the RGB constructor drops cbg's
		/// alpha. Locking as 24bpp makes the bytes fit the RGB layout whatever the bitmap's own
		/// format.
		/// </summary>
		public	static		BitMask		Bitmap2BitMask(Bitmap bm, Color cbg)
		{
			int		width = bm.Width;
			int		height = bm.Height;
			BitMask	bmRes = new BitMask(width, height);
			RGB		rgb = new RGB(cbg);
			BitmapData	bmd = bm.LockBits(new Rectangle(0, 0, width, height), 
				ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			int 	stride = bmd.Stride;
			byte*	pData = (byte*)(void*)bmd.Scan0;
			RGB *	pRow;
			for (int i = 0; i < height; i++)
			{
				// Rows are stepped by stride, not width*3, because rows may be padded.
				pRow = (RGB *) ((nint) pData + (nint)(height-i-1) * stride);
				for (int j = 0; j < width; j++)
				{
					if(pRow[j] != rgb)
					{
						bmRes.SetBit(bmRes.aIdx(j, i));
					}
				}
			}
			bm.UnlockBits(bmd);
			return bmRes;
		}
		public	static		Bitmap		RSPadM2Bitmap(RSPadM rp, string bedName, IVal2Color v2c)
		{
			return RSBed2Bitmap(rp.GetBedArray(bedName), v2c, bedName);
		}

		private	static		Bitmap		RSBed2Bitmap(Mem rb, IVal2Color v2c)
		{
			return RSBed2Bitmap(rb, v2c, null);
		}

		/// <summary>
		/// Writes v2c's colour for each grid value as one 32-bit ARGB int. For the bed named "Z"
		/// each value is first negated and divided by 1000, e.g. 2500 becomes -2.5.
		/// </summary>
		private	static		Bitmap		RSBed2Bitmap(Mem rb, IVal2Color v2c, string bedName)
		{
			int		width = rb.NX;
			int		height = rb.NY;
			bool	isZedBed = false;
			if (bedName != null && bedName.Equals("Z"))
				isZedBed = true;
			System.Drawing.Imaging.PixelFormat	pix = PixelFormat.Format32bppArgb;
			Bitmap	bmRes = new Bitmap(width, height, pix);
			BitmapData	bmd = bmRes.LockBits(new Rectangle(0, 0, width, height), 
				ImageLockMode.WriteOnly, pix);

			int 	stride = bmd.Stride;
			byte*	pData = (byte*)(void*)bmd.Scan0;
			int *	pRow;
			for (int i = 0; i < height; i++)
			{
				pRow = (int *) ((nint) pData + (nint)(height-i-1) * stride);
				for (int j = 0; j < width; j++)
				{
					double		v = rb.GetDouble(j, i);
					if (isZedBed)
						v = -v/1000;
					Color		c = v2c.Val2Col(v);
					*pRow++ = c.ToArgb();
				}
			}
			bmRes.UnlockBits(bmd);
			return bmRes;
		}

		public	static		BitMask		BitMaskSmooth(BitMask	bm)
		{
			return BitMaskSmooth(bm, BitMask.K38);
		}

		/// <summary>
		/// Closing then opening with the same kernel; the out counts are discarded.
		/// </summary>
		public	static		BitMask		BitMaskSmooth(BitMask	bm, IDX[] kern)
		{
			int		res;
			bm = bm.Closing(kern, out res);
			bm = bm.Opening(kern, out res);
			return bm;
		}

		/// <summary>
		/// Null when no bit is set, a step finds no next point, or the walk meets a point it
		/// already holds that is not the start.
		/// </summary>
		public	static		IDX[]		BitMaskContourII(BitMask bmCont)
		{
			IDX		idx = bmCont.FindBit(true);
			if (idx == IDX.Null)
				return null;
			ArrayList	al = new ArrayList();
			al.Add(idx);
			IDX		idxPrev = idx, idxAct = idx;
			while(true)
			{
				IDX	idxNext = bmCont.Contour8Next(idxAct, idxPrev);
				if (idxNext == IDX.Null)
					return null;
				if (al.Contains(idxNext))
				{
					if (idxNext == idx)
						break;
					else
						return null;
				}
				al.Add(idxNext);
				idxPrev = idxAct;
				idxAct = idxNext;
			}
			return (IDX[]) al.ToArray(typeof(IDX));
		}

		/// <summary>
		/// Splits the border of bmObjMask into runs inside and outside bmData, and clears outside
		/// border points in bmObjMask itself.
		/// </summary>
		public	static		Queue		ObjMaskDo(BitMask bmData, BitMask bmObjMask)
		{
			BitMask		bmMaskBorder = bmObjMask.MaskBorder();
			IDX			iStart = bmMaskBorder.FindBit(true);
			if (iStart == IDX.Null)
				return null;

			IDX			iPrev, iAct, iNext;
			iPrev = iAct = iStart;
			while (true)
			{
				if (bmData[iAct])
				{
					iStart = iPrev = iAct;
					break;
				}
				iNext = bmMaskBorder.Contour8Next(iAct, iPrev);
				if (iNext == IDX.Null || iNext == iStart)
					return null;
				iPrev = iAct;
				iAct = iNext;
			}
			Queue		qu = new Queue();
			bool		newObj = true;
			IDX			iObj = iStart;
			qu.Enqueue(iObj);
			while (true)
			{
				iNext = bmMaskBorder.Contour8Next(iAct, iPrev);
				if (iNext == IDX.Null)
					return null;
				if (iNext == iStart)
					break;

				bool		inObj = bmData[iNext];
				if (!inObj)
				{
					bmObjMask.ClearBit(iNext);
				}
				// Leaving bmData queues the last inside point; re-entering queues the first inside
				// point, and an entry point already queued gives null. Example: start S, exit at
				// E, re-entry at N gives S, E, N.
				if (newObj != inObj)
				{
					if (newObj)
						iObj = iAct;
					else
					{
						iObj = iNext;
						if (qu.Contains(iObj))
							return null;
					}
					qu.Enqueue(iObj);
					newObj = inObj;
				}
				iPrev = iAct;
				iAct = iNext;
			}
			// Moves the start to the back, so S, E, N becomes E, N, S; one entry means the whole
			// border lies in bmData.
			if (qu.Count > 1)
			{
				iAct = (IDX) qu.Dequeue();
				qu.Enqueue(iAct);
			}
			return qu;
		}
	}
}
