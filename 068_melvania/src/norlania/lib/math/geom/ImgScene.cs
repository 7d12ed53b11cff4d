/*
 * Treats a bitmap as an equirectangular sphere map, with one angular step of 2π/width on both
 * axes. GetRSPadM turns the pixels into a luminance layer. GetColor finds the pixel seen along a
 * 3D direction after applying the optional SetTrans matrix.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace norlania.lib.math.geom {
	public class ImgScene:IDisposable {
		private Bitmap m_img;
		private int m_nx, m_ny;
		private GridRect m_sph;
		private Matr m_trans;

		public ImgScene(string _fname):
			this(new Bitmap(_fname))
			{}

		public ImgScene(Bitmap _img) {
			m_img = _img;
			m_nx = _img.Width;
			m_ny = _img.Height;
			double step = 2*Math.PI/m_nx;
			// Counting ny steps up from π/2 − step·(ny − 0.5) ends at π/2 − step/2, half a step
			// below the pole.
			m_sph = new GridRect(step/2,step, m_nx, Math.PI/2-step*(m_ny-0.5),step,m_ny);
		}

		public RSPadM GetRSPadM() {
			MemS bm = new MemS(m_nx, m_ny);
			for ( int i=0; i<m_nx; i++) for ( int j=0; j<m_ny; j++) {
				// The image is flipped so that j = 0 is its bottom row.
				Color clr = m_img.GetPixel(i,m_ny-1-j);
				int a = GetAmpFromRGB(clr.R, clr.G, clr.B);
				bm[i,j] = (short)(a>>16);
			}
			// код для превращения картинки в RSPadM
			RSPadM rs = new RSPadM(m_sph);
			rs.AddBedA("A", bm);
			rs.AddBedB("bUserMask");
			return rs;
		} 

		public static int GetAmpFromRGB( int _R, int _G, int _B) {
			// Squared channels are weighted 30/59/11. For white, 65025·100·200 = 1,300,500,000
			// fits in an int, and >>16 gives 19843, which fits in a short.
			return (_R*_R*30 + _G*_G*59 + _B*_B*11)*200;
		}

		public GridRect SphGridRect {get {return m_sph;}}

		public void SetTrans(Matr _trans) {
			m_trans = _trans;
			}
		public Color GetColor(VD3 pt, out bool ok) {
			ok = true;
			if ( m_trans != null)
				pt = m_trans.Apply(ref pt);
			pt = pt.ToSpherical();
			double X = pt.X;
			if ( X<0) X += 2*Math.PI;
			int i = m_sph.XGrid.DToI(X);
			int j = m_ny-1-m_sph.YGrid.DToI(pt.Y);
			// Anything outside the image returns black with ok = false.
			if ( i>=0 && i<m_nx && j>=0 && j<m_ny)
				return m_img.GetPixel(i,j);
			ok = false;
			return Color.Black;
		}

		public void Dispose() {
			if ( m_img != null) {
				m_img.Dispose();
				m_img = null;
			}
		}
	}
}
