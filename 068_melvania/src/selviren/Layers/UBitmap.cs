/*
 * Locks a whole Bitmap for read-write access when constructed, by default as 32-bit ARGB, and
 * keeps the row stride and a raw pointer to the first row. The lock lasts until Free is called,
 * and the bitmap cannot be locked again before then.
 */
using System.Drawing.Imaging;
using System.Drawing;

namespace melvania.lib.Layers
{
  public class UBitmap
  {
    private int m_rwx;
    private unsafe byte* m_pbase;
    private int m_nx;
    private int m_ny;
    private BitmapData m_bmd;
    private Bitmap m_bmp;


    public unsafe UBitmap(Bitmap bmp)
    {
      m_bmp=bmp;
      m_nx=bmp.Width;
      m_ny=bmp.Height;
      PixelFormat pxf=PixelFormat.Format32bppArgb;
      m_bmd=m_bmp.LockBits(new Rectangle(0,0,m_nx,m_ny),ImageLockMode.ReadWrite,pxf);
      // Stride is the row length in bytes including any padding, so it can exceed width times
      // bytes per pixel.
      m_rwx=m_bmd.Stride;
      m_pbase=(byte*)m_bmd.Scan0.ToPointer();
    }


    public unsafe UBitmap(Bitmap bmp, PixelFormat pxf)
    {
      m_bmp=bmp;
      m_nx=bmp.Width;
      m_ny=bmp.Height;
      m_bmd=m_bmp.LockBits(new Rectangle(0,0,m_nx,m_ny),ImageLockMode.ReadWrite,pxf);
      m_rwx=m_bmd.Stride;
      m_pbase=(byte*)m_bmd.Scan0.ToPointer();
    }

    public int Width { get { return m_bmp.Width; } }

    public int Height { get { return m_bmp.Height; } }

    /// <summary>
    /// Unlocks the bits; the stored pointer must not be used afterwards.
    /// </summary>
    public void Free()
    {
      m_bmp.UnlockBits(m_bmd);
    }

  }
}
