/*
 * Treats a bitmap as a longitude–latitude map of the whole sphere, with one square cell per pixel.
 * GetRSPadM converts pixel brightness into short values, and GetColor finds the pixel that a 3D
 * point falls in, after the optional transform.
 */
using System;
using System.Drawing;

namespace norlania.lib.math.geom
{
	public class ImgScene : IDisposable
	{
		Bitmap m_img;

		int m_nx;
		int m_ny;

		GridRect m_sph;
		Matr m_trans;


		public ImgScene(string _fname) : this(new Bitmap(_fname)) {}

		public ImgScene(Bitmap _img)
		{
			m_img = _img;

			m_nx = _img.Width;
			m_ny = _img.Height;

			// With delx = 2π/m_nx, a 360×180 image gives one-degree cells, with x starting at 0.5°
			// and y at π/2 − delx·(m_ny − 0.5) = −89.5°.
			double delx = 2 * Math.PI / m_nx;
			m_sph = new GridRect(delx/2,delx,m_nx,Math.PI/2-delx*(m_ny-0.5),delx,m_ny);
		}
		public RSPadM GetRSPadM()
		{
			MemS img = new MemS(m_nx,m_ny);

			for(int ix = 0;ix<m_nx;ix++)
				for(int iy=0;iy<m_ny;iy++)
				{
					Color c = m_img.GetPixel(ix,m_ny-1-iy);
					int amp = GetAmpFromRGB(c.R,c.G,c.B);
					img[ix,iy] = (short) (amp>>16);
				}
			RSPadM rs = new RSPadM(m_sph);
			rs.AddBedA("A",img);
			rs.AddBedB("bUserMask");
			return rs;
		}

	    public static int GetAmpFromRGB(int _R, int _G, int _B)
	    {
	        // Weights the squared channels 30/59/11; white gives 1,300,500,000, which fits in an
	        // int and, after the >>16 in GetRSPadM, becomes 19844, within a short.
	        return (_R * _R * 30 + _G * _G * 59 + _B * _B * 11)*200;
	    }

        public GridRect SphGridRect
		{
			get { return m_sph; }
		}

		public void SetTrans(Matr _trans)
		{
			m_trans = _trans;
		}

		public Color GetColor(VD3 pt, out bool ok)
		{
			ok = true;
			if (m_trans != null)
			{
				pt = m_trans.Apply(ref pt);
			}
			pt = pt.ToSpherical();
			double lon = pt.X;
			if (lon < 0) lon += 2*Math.PI;
			int ix = m_sph.XGrid.DToI(lon);
			int iy = m_ny-1-m_sph.YGrid.DToI(pt.Y);
			
			if(ix<0 || ix>=m_nx || iy<0 || iy>=m_ny)
			{
				ok = false;
				return Color.Black;
			}

			return m_img.GetPixel(ix,iy);
		}

		public void Dispose()
		{
			if (m_img != null)
			{
				m_img.Dispose();
				m_img = null;
			}
		}
	}
}
