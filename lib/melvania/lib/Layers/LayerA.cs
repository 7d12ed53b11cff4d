/*
 * Wraps a numeric grid as a layer. For images it fills that grid by copying the bitmap's pixels as
 * packed ARGB integers, and it keeps the bitmap so it can be returned or disposed later.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.Layers {
	public class LayerA : Layer {
		protected LayerA(string name) : base(name) {
			m_type=LayerSourceType.Numeric;
		}

		public LayerA(Mem bed, string name) : base(bed,null,name) {
			m_type=LayerSourceType.Numeric;
		}
	}
	public class LayerImg : LayerA {
		private System.Drawing.Bitmap m_bmp;

		public LayerImg(System.Drawing.Bitmap bmp, string name) : base(name) {
			m_type=LayerSourceType.Image;
			this.m_bmp = bmp;
			this.m_array = new MemI(m_bmp.Width,m_bmp.Height);
			Copy();
		}
		private void Copy() {
			Int32 width=m_bmp.Width;
			Int32 height=m_bmp.Height;
			UBitmap ub=new UBitmap(m_bmp);
			MemI am=(MemI)this.m_array;
			for (int i=0;i<width;i++) {
				for (int j=0;j<height;j++)  {
					System.Drawing.Color c=ub.GetPixel(i,j);
					int argb = c.ToArgb();
					// Rows are flipped so that grid row 0 is the image's bottom row: with height
					// 100, pixel row 0 goes to grid row 99.
					am[i,height-1-j]=argb;
				}
			} // end for i
			ub.Free();
		}
		public System.Drawing.Bitmap GetImage() {
			return this.m_bmp;  
		}
		public void Close() {
			m_bmp.Dispose();
			m_bmp=null;
		}
	}
}
