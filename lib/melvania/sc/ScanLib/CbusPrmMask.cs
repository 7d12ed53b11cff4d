/*
 * Keeps a hardware parameter's value inside a low bit field of the given width; reads, writes and
 * conversion all throw when a bit outside the mask is set.
 */
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
	public class CbusPrmMask : CBUSHParameter
	{
		public ushort m_mask;

		public CbusPrmMask( CBUSParams _id, CBUSFunctionalBlock _fb, int _offset, int _bits) : base( _id, _fb)
		{
			ParameterOffset = _offset;
			// For _bits = 4, -1 << 4 clears the low four bits and the complement gives 0x000F;
			// since ~m_mask is an int with all high bits set, negative values also fail the
			// checks.
			m_mask = (ushort)~((-1)<<_bits);
		}

		protected override int _ConvertValue()
		{ 
			if( ( _SValue & ~m_mask) != 0)
				throw new System.Exception( string.Format( "SValue={0} in {1} does not match mask {2}", 
					_SValue, FullName, m_mask));
			return _SValue; 
		}

		public override  int SValue
		{
			get { 
				int ret = base.SValue;
				if( ( ret & ~m_mask) != 0)
				throw new System.Exception( string.Format( "SValue={0} in {1} does not match mask {2}", 
					ret, FullName, m_mask));
				return ret;
			}
			set{
				if( ( value & ~m_mask) != 0)
					throw new System.Exception( string.Format( "SValue={0} in {1} does not match mask {2}", 
						value, FullName, m_mask));
				base.SValue = value;
			}
        }
	}
}
