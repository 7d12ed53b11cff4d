/*
 * Sizes a 2-D grid of fixed-size elements and picks its layout in the constructor. Under 16 MiB
 * the subclass gets one array holding every element; otherwise it gets power-of-two segments,
 * described by a stored shift and mask. ElSize runs inside this base constructor, before any
 * subclass fields are set. Grids of 1 MiB or more are also counted in MemInfo.
 */
namespace norlania.lib.math {
	//----------------------------------------------------
	// Support class for large zero-Alloc memory support
	//----------------------------------------------------
	public abstract class Mem {
		private const int MAXLEN=4194304;
		private const int CNTLIM=1024*1024;
		protected int m_nx;
		protected int m_ny;
		protected int m_len;
		protected int m_sh;
		protected int m_mask;
		private MemInfo.MemInfoItem m_itm=null;		// Track large memory objects


		protected abstract object Alloc(int n);
		protected abstract void InitMem(int _nr, int _lr);
		protected abstract int ElSize();
		public abstract object GetValueObj(int _x, int _y); 
		public abstract void SetValueObj(int _x, int _y, object _obj);
		public int NX {
			get {return m_nx;}
		}
		public int NY {
			get {return m_ny;}
		}
		public int Length {
			get {return m_len;}
		}
		protected Mem(int _nx, int _ny) {
			int elsz = ElSize();
			m_nx = _nx;
			m_ny = _ny;
			m_len= m_nx * m_ny;
			int tsz = m_nx*m_ny*elsz;
			if (tsz < MAXLEN*4) {
				m_sh = 31;
				m_mask = -1;
				InitMem(1, m_len);
			} else {
				// For example, with 4-byte elements segl is 1048576 and the shift is 20, so
				// 5,000,000 elements need (4999999>>20)+1 = 5 segments.
				int segl = MAXLEN / elsz;
				m_sh = 0;
				while (1<<m_sh <= segl/2) m_sh++;
				segl = 1<<m_sh;
				m_mask = segl-1;
				int nsegs = ((m_len-1)>>m_sh)+1;
				InitMem(nsegs, segl);
			}
			if (tsz >= CNTLIM) m_itm = new MemInfo.MemInfoItem(tsz);
		}
		public virtual double GetDouble(int x, int y) {return 0;}
		public virtual int GetInt(int x, int y) {return 0;}
	}
}
