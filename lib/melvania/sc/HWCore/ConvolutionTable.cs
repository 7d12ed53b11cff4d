/*
 * Wraps a table of 16-bit samples with a logical size m_maxSize that may be larger than the stored
 * data. Indexes below WP return stored entries, indexes from WP up to m_maxSize return 0, and
 * larger indexes throw. The static helpers build matching cosine and sine tables of _wp entries
 * for _ww cycles, scaled by _mult. One builds them directly, the other from a sinc-weighted sum.
 * Both store values as ushort, so negative samples wrap to two's complement.
 */
using System;

namespace melvania.sc.HWCore
{
	public class ConvolutionTable
	{
		public uint WP;
		private ushort[] Table;
		public double ConvMultiplier = 20000;
		public uint m_maxSize;

		public ConvolutionTable(ushort[] _table, uint _maxSize)
		{
			WP = (uint)_table.Length;
			Table = _table;
			m_maxSize = _maxSize;
		}


		public ushort this[uint ind]
		{
			get
			{
				CheckIndex(ind);
				// An index inside m_maxSize but at or past WP reads as 0; for example, 12 with WP
				// 10 and size 16 gives 0.
				if (ind >= WP) return 0;
				else
					return (ushort)Table[ind];
			}
		}
		protected virtual void CheckIndex(uint ind)
		{
			if (ind >= m_maxSize)
				throw new IndexOutOfRangeException(string.Format("Convolution table index {0}", ind));
		}

		public int Length => (int)m_maxSize;

		/// <summary>
		/// With _ww 0, every cosine entry stays 0 and only _sin[0] is set, to 0x400. Otherwise
		/// entry i is round(_mult·cos(2πi·_ww/_wp)). For example, _wp 8, _ww 1 and _mult 1000 give
		/// _cos[2] = 0 and _cos[4] = -1000, stored as 0xFC18.
		/// </summary>
		internal static void GetTbl(uint _wp, uint _ww, int _mult, out ushort[] _cos, out ushort[] _sin)
		{
			_cos = new ushort[_wp];
			_sin = new ushort[_wp];
			if (_ww == 0)
			{
				_sin[0] = 0x400;
			}
			else
			{
				for (int i = 0; i < _wp; i++)
				{
					double arg = i * 2 * Math.PI * _ww / _wp;
					// Casting through int and then ushort keeps the low 16 bits, so negative
					// values become their two's-complement form.
					_cos[i] = (ushort)(int)Math.Round(_mult * Math.Cos(arg));
					_sin[i] = (ushort)(int)Math.Round(_mult * Math.Sin(arg));
				}
			}
		}
		/// <summary>
		/// Same output format as GetTbl. Each point sums sine or cosine samples taken every 1/32
		/// step, for k from -16 to 32·_wp-17, weighted by sinc(i − k/32). The table is then scaled
		/// so its largest magnitude equals _mult.
		/// </summary>
		internal static void GetSincTbl(uint _wp, uint _ww, int _mult, out ushort[] _cos, out ushort[] _sin)
		{
			_cos = new ushort[_wp];
			_sin = new ushort[_wp];
			if (_ww == 0)
			{
				_sin[0] = 0x400;
			}
			else
			{
				double[] _tsin = new double[_wp];
				double[] _tcos = new double[_wp];
				double max = 0;
				for (int i = 0; i < _wp; i++)
				{
					double resCos = 0;
					double resSin = 0;
					for (int k = -16; k < _wp * 32 - 16; k++)
					{
						double dig = (i - k / 32.0) * Math.PI; // to safe sin evaluations
						// At dig 0, that is k = 32·i, the limit value 1 replaces 0/0.
						double sincMult = dig == 0 ? 1.0 : Math.Sin(dig) / dig;
						double arg = k / 32.0 * _ww * 2 * Math.PI / _wp;
						resSin += sincMult * Math.Sin(arg);
						resCos += sincMult * Math.Cos(arg);
					}
					max = Math.Max(max, Math.Max(Math.Abs(resSin), Math.Abs(resCos)));
					_tcos[i] = resCos;
					_tsin[i] = resSin;
				}
				// max is taken over both tables, so sine and cosine share one scale and the peak
				// becomes ±_mult.
				for (int i = 0; i < _wp; i++)
				{
					_cos[i] = (ushort)(int)Math.Round((_tcos[i] * _mult) / max);
					_sin[i] = (ushort)(int)Math.Round((_tsin[i] * _mult) / max);
				}
			}
		}
	}
}
