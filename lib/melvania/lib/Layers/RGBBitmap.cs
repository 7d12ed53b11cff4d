/*
 * Adapts a bitmap to the IRGB interface and hands out copies or zoomed crops of it. Non-integer
 * zooms and zooms below 1 go through GDI+ scaling. A full view at zoom 1 returns a plain copy, and
 * other integer zooms use a pixel-replicating copy done on locked bits.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using melvania.lib.Gen;


namespace melvania.lib.Layers
{
	public class RGBBitmap : IRGB
	{
		private Bitmap m_bmp;

		int IRGB.NX
		{
			get
			{
				return m_bmp.Width;
			}
		}

		int IRGB.NY
		{
			get
			{
				return m_bmp.Height;
			}
		}
		public RGBBitmap(Bitmap bmp) 
		{
			m_bmp=bmp;
		}
		System.Drawing.Bitmap IRGB.GetImage()
		{

			return new Bitmap((Image)m_bmp);
		}
		Color 
			IRGB.GetColor(int x, int y) 
		{
			return this.m_bmp.GetPixel(x, y);
		}
		System.Drawing.Bitmap IRGB.GetImage(Rectangle rec_dst, double zoom) 
		{
			try 
			{
				int nzoom=(int)System.Math.Floor(zoom);
				if(!(zoom>=1 && zoom==nzoom)) 
				{
					PixelFormat frmt=PixelFormat.Format32bppArgb;
					Bitmap bmp=new Bitmap(rec_dst.Width,rec_dst.Height,frmt);
					Graphics g=Graphics.FromImage(bmp);
					// The source rectangle is the destination divided by zoom: zoom 0.5 with a
					// 200x100 view at the origin reads a 400x200 source area.
					g.DrawImage(m_bmp,
						new Rectangle(0,0,rec_dst.Width,rec_dst.Height),
						(int)System.Math.Round(rec_dst.X/zoom),
						(int)System.Math.Round(rec_dst.Y/zoom),
						(int)System.Math.Round(rec_dst.Width/zoom),
						(int)System.Math.Round(rec_dst.Height/zoom),
						GraphicsUnit.Pixel);
					g.Dispose();
					return bmp;
				} 
				else if(zoom==1 && rec_dst.X==0 && rec_dst.Y==0 &&
					rec_dst.Width==m_bmp.Width && rec_dst.Height==m_bmp.Height) 
				{
					return new Bitmap((Image)m_bmp);
				} 
				else 
				{
					return ZoomBmp(nzoom,rec_dst);
				}
			} 
			catch(Exception e) 
			{
				// Logs the requested size and zoom before passing the exception on.
				melvania.lib.Gen.LogWin.Default.Log.WriteLine("Error in IRGB.GetImage: width={0}, height={1}, zoom={2}",
					rec_dst.Width,rec_dst.Height,zoom);
				throw e;
			}
		}
		private Bitmap ZoomBmp(int times, Rectangle rec_dst)
		{
			int w=m_bmp.Width;
			int h=m_bmp.Height;
			int wn=rec_dst.Width;
			int hn=rec_dst.Height;
			PixelFormat frmt=PixelFormat.Format32bppArgb;
			Bitmap born=new Bitmap(wn,hn,frmt);
			BitmapData bmd1=m_bmp.LockBits(new Rectangle(0,0,w,h),ImageLockMode.ReadOnly,frmt);
			BitmapData bmdn=born.LockBits(new Rectangle(0,0,wn,hn),ImageLockMode.WriteOnly,frmt);
			int st1=bmd1.Stride;
			int stn=bmdn.Stride;
			unsafe 
			{
				byte * pix1=(byte *) (void *) bmd1.Scan0;
				byte * pixn=(byte *) (void *) bmdn.Scan0;
				int * row1, rown;
				for(int j=0;j<hn;j++)
				{
					rown=(int *) (pixn+j*stn);
					// Nearest-neighbour mapping: with times 3 and view X 5, destination column 0
					// reads source column 1. Source rows and columns that fall outside the bitmap
					// are skipped, leaving those pixels as the new bitmap's initial content.
					int jo=(j+rec_dst.Y)/times;
					if(jo>=h)continue;
					jo*=st1;
					row1=(int *) (pix1+jo);
					for(int i=0;i<wn;i++,rown++)
					{
						int io=(i+rec_dst.X)/times;
						if(io>=w)continue;
						// Each pixel takes 4 bytes in 32bpp ARGB, so the column offset is io*4.
						int * src=(int *)((byte *)row1+io*4);
						*rown=*src;
					}
				}
			}
			m_bmp.UnlockBits(bmd1);
			born.UnlockBits(bmdn);
			return born;
		}
	}
}
