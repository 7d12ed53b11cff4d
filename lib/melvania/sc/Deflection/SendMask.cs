/*
 * Holds a set of DSP register numbers 0 to 255 as eight 32-bit words, matching the eight mask
 * registers the controller writes. Registers are added by number or by name, and enumerating the
 * set yields the register numbers in ascending order.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DSP = melvania.sc.DspInfo;

#endregion


namespace melvania.sc.Deflection {
	public class SendMask : IEnumerable<int> {

		#region Contents
		
		protected uint[] mask = new uint[8];

		public uint this[int i] {
			get { return mask[i]; }
			set { mask[i] = value; }
		}

		#endregion

		#region Constructors
		
		public SendMask() {
		}
		public SendMask(IEnumerable<int> rs) {
			AddRegs(rs);
		}
		public SendMask(String s) {
			AddString(s);
		}
		#endregion

		#region Bit Locations
		
		protected void CheckReg(int n) {
			if (n < 0 || n > 255)
				throw new ArgumentOutOfRangeException("n", "DSP register number out of range");
		}
		public bool IsEmpty() {
			for (int i = 0, imax = mask.Length; i < imax; i++)
				if (mask[i] != 0)
					return false;
			return true;
		}
		/// <summary>
		/// A register lands in word r/32 at bit r%32; for example, register 37 is bit 5 of word 1.
		/// </summary>
		protected static uint RegBit(int r) {
			return (1U << r%32);
		}
		protected static int RegWord(int r) {
			return r/32;
		}
		#endregion

		#region Methods
		
		public bool Contains(int r) {
			CheckReg(r);
			return (mask[RegWord(r)] & RegBit(r)) != 0;
		}
		public void Add(int r) {
			CheckReg(r);
			mask[RegWord(r)] |= RegBit(r);
		}
		public void Remove(int r) {
			CheckReg(r);
			mask[RegWord(r)] &= ~RegBit(r);
		}

		#endregion
		#region IEnumerable<int> Members

		/// <summary>
		/// r counts across all 256 positions while u is shifted right, so set bits come out in
		/// ascending register order.
		/// </summary>
		public IEnumerator<int> GetEnumerator() {
			int r = 0, m;
			uint u;
			for (int i = 0; i < 8; ++i) {
				u = mask[i];
				for (m = 0; m < 32; ++m, ++r, u>>=1) {
					if ((u&1) != 0)
						yield return r;
				}
			}
		}
		#endregion
		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion

		#region Add Registers
		
		public int[] RegsArray() {
			return this.ToArray();
		}
		public void AddRegs(IEnumerable<int> rs) {
			foreach (int n in rs)
				Add(n);
		}
		public void AddString(String s) {
			int n;
			// Splits on whitespace, dropping empty entries, and throws on the first unknown name
			// after adding the names before it.
			String[] names = s.Split((char[])null,StringSplitOptions.RemoveEmptyEntries);
			foreach (string name in names) {
				if (DSP.DspDesc.NameToReg(name, out n))
					Add(n);
				else 
					throw new ArgumentException(String.Format("{0}: invalid DSP register name", name));
			}
		}
		/// <summary>
		/// Unknown names are silently skipped instead of raising an error.
		/// </summary>
		public void AddStringSafe(String s) {
			int n;
			String[] names = s.Split();
			foreach (string name in names) {
				if (DSP.DspDesc.NameToReg(name, out n))
					Add(n);
			}
		}
		#endregion

		#region Printout

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			foreach (int n in this) {
				if (sb.Length > 0)
					sb.Append(" ");
				sb.Append(DSP.DspDesc.RegName(n));
			}
			return sb.ToString();
		}

		#endregion

	}
}
