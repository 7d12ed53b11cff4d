/*
 * Wraps a Bitmap as an image layer and copies each pixel's ARGB value into an integer array of the
 * same size.
 */
using System.Drawing;

namespace melvania.lib.Layers
{
  //representation of image File as Layer
  public class LayerImg : LayerA
  {
    private Bitmap m_bmp;


    public LayerImg (Bitmap bmp, string name )
      : base (name)
    {
      m_type=LayerSourceType.Image;
      m_bmp=bmp;
      m_array=new norlania.lib.math.MemI(m_bmp.Width, m_bmp.Height);
      Copy();
    }


    private void Copy()
    {
      int nx=m_bmp.Width;
      int ny=m_bmp.Height;
      UBitmap ubmp=new UBitmap(m_bmp);
      norlania.lib.math.MemI ai=(norlania.lib.math.MemI)m_array;
      
      for (int i=0;i<nx;i++)
      {
        for (int j=0;j<ny;j++)
        {
          Color c=ubmp.GetPixel(i,j);
          int iCol=c.ToArgb();
          // Rows are flipped vertically; with ny=100, image row j=0 is stored at array row 99.
          ai[i,ny-1-j]=iCol;
        }
      }
      // Releases the lock taken by UBitmap so the bitmap can be used again.
      ubmp.Free();
    }


    public Bitmap GetImage() {return m_bmp;}


    /// <summary>
    /// After Close, GetImage returns null.
    /// </summary>
    public void Close ()
    {
      m_bmp.Dispose();
      m_bmp=null;
    }
  
  }
}
