/*
 * Gives direct pointer access to a bitmap's pixels: a constructor locks the whole image for
 * reading and writing, the accessors read and write packed ARGB integers in place, and Free must
 * be called afterwards to unlock it.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace melvania.lib.Layers
{
  public unsafe class UBitmap
  {
   int m_rwx;
   byte* m_pbase;
   int m_nx,m_ny;
   BitmapData m_bmd;
   Bitmap m_bmp;

   public  UBitmap(Bitmap bmp)
   {
    m_bmp=bmp;
    m_nx= bmp.Width;
    m_ny = bmp.Height;
    PixelFormat pxf = PixelFormat.Format32bppArgb;
    m_bmd = m_bmp.LockBits(new Rectangle(0,0,m_nx,m_ny), ImageLockMode.ReadWrite, pxf);
    m_rwx = m_bmd.Stride;
	m_pbase = (byte*)m_bmd.Scan0;
   }
   public  UBitmap(Bitmap bmp,PixelFormat pxf) 
   {
    m_bmp=bmp;
    m_nx= bmp.Width;
    m_ny = bmp.Height;
    m_bmd = m_bmp.LockBits(new Rectangle(0,0,m_nx,m_ny), ImageLockMode.ReadWrite, pxf);
    m_rwx = m_bmd.Stride;
	m_pbase = (byte*)m_bmd.Scan0;
   }
   public int Width
   {
    get { return m_bmp.Width; }
   }
   public int Height
   {
    get { return m_bmp.Height; }
   }
   // After using call this
   public  void Free()
   {
    m_bmp.UnlockBits(m_bmd);
   }

   public  int this[int x, int y]
   {
    // The address is y times Stride plus 4x bytes, so with Stride 400, pixel (3,2) sits 812 bytes
    // in. Nothing checks bounds, and 4 bytes per pixel are assumed.
    get { int* tmp=(int*)(m_pbase+y*m_rwx); tmp= (int*)((byte*)tmp+ (4*x)); return *tmp; }
    set { int* tmp=(int*)(m_pbase+y*m_rwx); tmp= (int*)((byte*)tmp+ (4*x)); *tmp=value; }
   }

   public Color GetPixel(int x,int y)
   {
    int* tmp=(int*)(m_pbase+y*m_rwx); tmp= (int*)((byte*)tmp+ (4*x));
    return Color.FromArgb(*tmp);
   }
   public void  SetPixel(int x,int y, Color co)
   {
    int *tmp=(int*)(m_pbase+y*m_rwx); tmp= (int*)((byte*)tmp+ (4*x)); *tmp=co.ToArgb(); 
   }

  }
 
}
