/*
 * Treats a bitmap as an angular grid whose columns span 2π, with rows using the same angular step.
 * GetRSPadM turns the pixels into a 16-bit amplitude layer. GetColor finds the pixel for a 3D
 * point, after an optional transform set with SetTrans. Both flip rows, so grid row 0 is the
 * bitmap's bottom row.
 */
using System;
using System.Drawing;

namespace norlania.lib.math.geom
{
	public class ImgScene: IDisposable
	{
		private Bitmap	m_img;
		private int		m_nx;
		private int		m_ny;
		private GridRect m_sph;
		private Matr	m_trans;

		public ImgScene(string _fname)
			: this(new Bitmap(_fname))
		{
		}

		public ImgScene(Bitmap _img)
		{
			m_img = _img;
			m_nx = _img.Width;
			m_ny = _img.Height;
			// Example: a 360-pixel-wide image gives hx = π/180. The y origin π/2 - hx*(ny-0.5)
			// plus (ny-1) steps of hx ends at π/2 - hx/2.
			double hx = Math.PI * 2.0 / m_nx;
			m_sph = new GridRect(hx/2, hx, m_nx, Math.PI/2 - hx*(m_ny-0.5), hx, m_ny);
		}

		public RSPadM GetRSPadM()
		{
			MemS _arr = new MemS(m_nx, m_ny);
			for (int i=0; i<m_nx; i++)
				for (int j=0; j<m_ny; j++)
				{
					Color c = m_img.GetPixel(i,m_ny-1- j);
					int amp = GetAmpFromRGB(c.R, c.G, c.B);
					// A white pixel gives 1,300,500,000 from GetAmpFromRGB, which still fits in an
					// int. Shifting right by 16 leaves 19844 for the short.
					_arr[i, j] = (short) (amp >> 16);
				}

			RSPadM _r = new RSPadM(m_sph);
			_r.AddBedA("A", _arr);
			_r.AddBedB("bUserMask");
			return _r;
		}

		public static int GetAmpFromRGB(int _R, int _G, int _B)
		{
			return ((_R * _R * 30) + (_G * _G * 59) + (_B * _B * 11)) * 200; 
		}

		public GridRect SphGridRect
		{
			get { return m_sph;}
		}

		public void SetTrans(Matr _trans)
		{
			m_trans = _trans;
		}

		public Color GetColor(VD3 pt, out bool ok)
		{
			ok = true;
			if (m_trans != null)
				pt = m_trans.Apply(ref pt);
			pt = pt.ToSpherical();
			double angle = pt.X;
			// Negative azimuths are wrapped into 0..2π so they index the same columns as
			// GetRSPadM.
			if (angle<0)
				angle += 2*Math.PI;
			int ix = m_sph.XGrid.DToI(angle);
			int iy = m_ny - 1-m_sph.YGrid.DToI(pt.Y);
			if (ix>=0 && ix<m_nx && iy>=0 && iy<m_ny)
			{
				return m_img.GetPixel(ix,iy);
			}
			ok = false;
			return Color.Black;
		}

		public void Dispose()
		{
			if (m_img!=null)
			{
				m_img.Dispose();
				m_img = null;
			}
		}
	}
}
