/*
 * Stores named data beds over one GridRect, keeping bit masks and Mem arrays in separate
 * dictionaries that only HasBed and RemoveBed treat as one name space. Beds are created at the
 * grid's size or attached as given, and are listed through sorted name snapshots. They are written
 * to and read from a binary stream in a fixed order: tag, grid, masks, then typed arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace norlania.lib.math.geom {
	//-----------------------------------------------------
	// Support class for multiple-bed RSP
	//-----------------------------------------------------
	public class RSPadM {
		private const string IO_Tag = "RSPM";

		private GridRect m_gr;
		private Dictionary<string, Mem>		m_arr;
		private Dictionary<string, BitMask>	m_bitmask;

		public List<string> 	BitMasks {
			get {
				var l = new List<string>();
				foreach (string s in m_bitmask.Keys) l.Add(s);
				l.Sort();
				return l;
			}
		}

		public List<string> 	Arrays {
			get {
				var l = new List<string>();
				foreach (string s in m_arr.Keys) l.Add(s);
				l.Sort();
				return l;
			}
		}
		public GridRect 		Grid {get {return m_gr;}}
		public int				NX {get {return m_gr.NX;}}
		public int				NY {get {return m_gr.NY;}}
		public void				RemoveBed(string name) {
			if (m_arr.ContainsKey(name)) m_arr.Remove(name);
			if (m_bitmask.ContainsKey(name)) m_bitmask.Remove(name);
		}
		public bool				BedIsBitMask(string name) {
			return m_bitmask.ContainsKey(name);
		}
		public bool				HasBed(string name) {
			return m_arr.ContainsKey(name) || m_bitmask.ContainsKey(name);
		}
		public Mem				GetBedArray(string name) {
			if (!m_arr.ContainsKey(name)) return null;
			return m_arr[name];
		}
		public BitMask			GetBedBitMask(string name) {
			if (!m_bitmask.ContainsKey(name)) return null;
			return m_bitmask[name];
		}
		/// <summary>
		/// Dictionary.Add throws if the name already exists in that dictionary, but the same name
		/// may still appear once as a mask and once as an array.
		/// </summary>
		public BitMask			AddBedB(string name) {
			BitMask msk = new BitMask(m_gr.NX, m_gr.NY);
			m_bitmask.Add(name, msk);
			return msk;
		}
		public void				AddBedB(string name, BitMask msk) {
			m_bitmask.Add(name, msk);
		}
		public MemS				AddBedS(string name) {
			var arr = new MemS(m_gr.NX, m_gr.NY);
			m_arr.Add(name, arr);
			return arr;
		}
		public MemI				AddBedI(string name) {
			var arr = new MemI(m_gr.NX, m_gr.NY);
			m_arr.Add(name, arr);
			return arr;
		}
		public MemF				AddBedF(string name) {
			var arr = new MemF(m_gr.NX, m_gr.NY);
			m_arr.Add(name, arr);
			return arr;
		}
		/// <summary>
		/// Save writes NX*NY elements per array, so an attached Mem should match the grid's size.
		/// </summary>
		public void				AddBedA(string name, Mem arr) {
			m_arr.Add(name, arr);
		}
		private RSPadM() {
			m_arr 	 = new Dictionary<string, Mem>();
			m_bitmask= new Dictionary<string, BitMask>();
		}
		public RSPadM(GridRect gr) : this() {
			m_gr = gr;
		}
		/// <summary>
		/// The dictionaries are new but hold the same Mem and BitMask objects, so Scale's result
		/// shares bed data with this pad and differs only in its grid.
		/// </summary>
		public RSPadM(RSPadM rsp) : this(rsp.Grid) {
			m_arr = new Dictionary<string, Mem>(rsp.m_arr);
			m_bitmask = new Dictionary<string, BitMask>(rsp.m_bitmask);
		}
		public RSPadM Scale(double _cf) {
			var rsp = new RSPadM(this);
			rsp.m_gr = rsp.m_gr.Scale(_cf);
			return rsp;
		}
		public void Save(BinaryWriter _bw) {
			_bw.Write(io.IO.IOTag(IO_Tag));
			m_gr.Save(_bw);
			_bw.Write(m_bitmask.Count);
			foreach (var kvp in m_bitmask) {
				_bw.Write(kvp.Key);
				kvp.Value.Save(_bw);
			}
			_bw.Write(m_arr.Count);
			foreach (var kvp in m_arr) {
				_bw.Write(kvp.Key);
				Mem m = kvp.Value;
				// Arrays of other Mem types, such as MemB, get type code ' ' and no data. LoadIn
				// has no case for that code, so it reads nothing more for that entry and drops the
				// bed.
				int ln = NX * NY;
				if (m is MemI) {
					_bw.Write((int)'I');
					io.MFIO.CprWrite32(_bw, (MemI)m, ln);
				} else if (m is MemS) {
					_bw.Write((int)'S');
					io.MFIO.CprWrite16(_bw, (MemS)m, ln);
				} else if (m is MemF) {
					_bw.Write((int)'F');
					MemF f = (MemF)m;
					for (int i = 0; i < ln; i++) _bw.Write((float)f[i]);
				} else _bw.Write((int)' ');
			}
		}
		public static RSPadM FromStream(BinaryReader _br) {
			// The private constructor leaves the grid null; LoadIn supplies it, or this method
			// throws.
			RSPadM rsp = new RSPadM();
			if (!rsp.LoadIn(_br)) throw new InvalidDataException("RSPadM stream could not be read.");
			return rsp;
		}
		public bool LoadIn(BinaryReader _br) {
			int tg = _br.ReadInt32();
			if (tg != io.IO.IOTag(IO_Tag)) return false;
			// LoadIn replaces the grid and both dictionaries, so a read that fails midway leaves
			// this pad partly loaded.
			m_gr = new GridRect(0, 1.0, 1, 0, 1.0, 1);
			m_gr.LoadIn(_br);
			m_arr = new Dictionary<string, Mem>();
			m_bitmask = new Dictionary<string, BitMask>();
			int n = _br.ReadInt32();
			while (--n >= 0) {
				string s  = _br.ReadString();
				BitMask bm = new BitMask(1, 1);
				bm.LoadIn(_br);
				m_bitmask.Add(s, bm);
			}
			n = _br.ReadInt32();
			// Checked in long before allocating: a 30000 by 20000 int grid needs 2.4e9 bytes,
			// above int.MaxValue, so the load fails instead of overflowing.
			if (n > 0 && (NX < 0 || NY < 0 || (long)NX * NY * sizeof(int) > int.MaxValue)) return false;
			int ln = NX * NY;
			while (--n >= 0) {
				string s = _br.ReadString();
				int t = _br.ReadInt32();
				switch (t) {
					case (byte)'I':	{
						MemI m = new MemI(NX, NY);
						// A compressed read must return exactly ln elements, or the whole load
						// reports false.
						if (io.MFIO.CprRead32(_br, m, ln) != ln) return false;
						m_arr.Add(s, m);
						break;
					} 
					case (byte)'S':	{
						MemS m = new MemS(NX, NY);
						if (io.MFIO.CprRead16(_br, m, ln) != ln) return false;
						m_arr.Add(s, m);
						break;
					} 
					case (byte)'F':	{
						MemF m = new MemF(NX, NY);
						for (int i = 0; i < ln; i++) m[i] = _br.ReadSingle();
						m_arr.Add(s, m);
						break;
					}
				}
			}
			return true;
		}
	}
}
