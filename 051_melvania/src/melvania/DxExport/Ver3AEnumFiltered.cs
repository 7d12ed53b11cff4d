/*
 * Copies the points of another vertex enumerator that pass the ITestPoint check into fixed-size
 * FPointA blocks, tracking the smallest and largest A seen. The constructor resets the source and
 * fills the blocks at once. MoveNext and Current then walk the stored points by index.
 */
using melvania;
using System.Collections;
using System;

namespace melvania.DxExport {

	public class Ver3AEnumFiltered : IVertexEnumerator {
	
		/// <summary>
		/// Stored point n lives in block n/MAXSEG at slot n%MAXSEG.
		/// </summary>
		const int MAXSEG = 1000000;
		int m_seg = -1;
		int m_num ;
		ITestPoint m_tp;
		/// <summary>
		/// If no point passes the test, MinA and MaxA keep these starting extremes.
		/// </summary>
		public int MinA = Int32.MaxValue;
		public int MaxA = Int32.MinValue;
		ArrayList m_vi;
		int m_tot;
		bool m_HasRGB;
		private bool m_HasA;

		protected void ChkPt(ref FPointA p) {
			if (p.A<MinA)
				MinA = p.A;
			if (p.A>MaxA)
				MaxA = p.A;
		}

		public Ver3AEnumFiltered( IVertexEnumerator ve, ITestPoint tp ) {

			m_vi = new ArrayList();
			m_tp = tp;
			m_HasRGB = ve.HasRGB;
			m_HasA   = true;
			ve.Reset();
			Init(ve);
			Reset();
		}

		private int NPoints() {
			return m_tot;
		}

		public int Count { 
			get { return NPoints(); } 
		}
		public int Segments {
			get { return m_seg; }
		}

		public bool IsFirst {
			get { return m_num==0; }
		}

		public virtual bool HasA {
			get { return m_HasA; }
		}

		public virtual bool HasRGB {
			get { return m_HasRGB; }
		}
		public int GetCount(int s) {
			// The last block keeps its full MAXSEG length, so its count is taken from m_tot.
			if (s>=m_seg)
				return -1;
			// For example, m_tot 1500000 gives m_seg 2, and block 1 holds 1500000-1000000=500000
			// points.
			if (s==m_seg-1)
				return m_tot - s*MAXSEG;
			return ((FPointA[])m_vi[s]).Length;
		}

		public void Free() { }

		public int Length() {
			return NPoints();
		}

		public object Current {
			get {
				int segment = m_num/MAXSEG;
				int segpos  = m_num%MAXSEG;
					return ((FPointA[])m_vi[segment])[segpos];
			}
		}

		public void Reset() {
			// MoveNext must run before Current is read.
			m_num = -1;
		}

		private void Init( IVertexEnumerator ve ) {

			// Sources with A or RGB yield FPointA. Others yield a bare FPoint, which is given A
			// 10000.
			bool GotA = ve.HasA||ve.HasRGB;
			FPointA[]  segptr= null;
			m_tot=0;
			m_seg=0;
			int iseg=-1;


			while (ve.MoveNext()) {
				
				FPoint pt;
				object obj = ve.Current;
				FPointA pa;

				if (GotA) {
					pa = (FPointA)obj;
					pt = pa.Point;
				} else {
					pt = (FPoint)obj;
					pa = new FPointA();
					pa.Point = pt;
					pa.A = 10000;
				}

				if (m_tp.PointInside(pt)) {

					int seg  = m_tot/MAXSEG;
					int segpos = m_tot%MAXSEG;

					// A block is allocated only when the write index crosses into a block not yet
					// made.
					if (iseg<seg) {
						segptr = new FPointA[MAXSEG];
						m_vi.Add(segptr);
						m_seg++;
						iseg++;
					}
					m_tot++;
					ChkPt(ref pa);
					segptr[segpos]=pa;
				}
			}

		}


		public bool MoveNext() {
			m_num++;
			return (m_num<m_tot);
		}
	}

}
