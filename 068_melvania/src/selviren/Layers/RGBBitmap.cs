/*
 * Exposes a System.Drawing bitmap through IRGB. Size and pixel reads come straight from the
 * bitmap, and whole-image requests return new Bitmap copies. Rendered views take one of three
 * paths, chosen by the zoom and the requested rectangle.
 */
namespace melvania.lib.Layers
{
	using melvania.lib.Gen;
	using melvania.lib.Gen.LogWin;

	using System;
	using System.Drawing;
	using System.Drawing.Imaging;

	public partial class RGBBitmap : melvania.lib.Layers.IRGB
	{
		private Bitmap m_bmp;

		int IRGB.NX { get { return m_bmp.Width; } }
		int IRGB.NY { get { return m_bmp.Height; } }

		public RGBBitmap(Bitmap bmp)
		{
			m_bmp = bmp;
		}

		Bitmap IRGB.GetImage()
		{
			return new Bitmap(m_bmp);
		}

		Color IRGB.GetColor(int x, int y)
		{
			return m_bmp.GetPixel(x, y);
		}

		Bitmap IRGB.GetImage(Rectangle rec_dst, double zoom)
		{
			try {
				int izm = (int)Math.Floor(zoom);
				// Fractional or below-one zoom scales with DrawImage, where the source origin and
				// size are the destination divided by zoom: zoom 1.5 with destination (30, 60,
				// 300, 150) reads source (20, 40, 200, 100). Any other zoom is a whole number of
				// at least 1.
				if (zoom < 1.0 || zoom != izm) {
					// copy sections of the RGBLayer data into Bitmap
					Bitmap bmp = new Bitmap(rec_dst.Width, rec_dst.Height, PixelFormat.Format32bppArgb);
					Graphics g = Graphics.FromImage(bmp);
					g.DrawImage(m_bmp, new Rectangle(0, 0, rec_dst.Width, rec_dst.Height), (int)Math.Round(rec_dst.X / zoom), (int)Math.Round(rec_dst.Y / zoom), (int)Math.Round(rec_dst.Width / zoom), (int)Math.Round(rec_dst.Height / zoom), GraphicsUnit.Pixel);
					g.Dispose();
					return bmp;
				}
				else if (zoom == 1.0 && rec_dst.X == 0 && rec_dst.Y == 0 && rec_dst.Width == m_bmp.Width && rec_dst.Height == m_bmp.Height)
					return new Bitmap(m_bmp);
				else
					return ZoomBmp(izm, rec_dst);
			}
			catch (Exception e) {
				// Logs the requested size and zoom before rethrowing.
				LogWin.Default.Log.WriteLine("Error in IRGB.GetImage: width={0}, height={1}, zoom={2}", rec_dst.Width,rec_dst.Height, zoom);
				throw e;
			}
		}
	}
}
