/*
 * These are hardware parameters tied to a CBUS station. Each one holds a software value, converts
 * it to a device word and writes that word to the station at a fixed offset when it is
 * synchronized. The constructor registers the parameter with its station, and Register later adds
 * it to its owning functional block when one was given. Set, SoftSet and ForcedSet differ in
 * whether and when they trigger Sync. The subclasses choose the conversion: the plain value, a
 * 16-bit bit reversal, or the DAC word layout.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	public abstract class CBUSHParameter : HParameter, ICbusParameter
	{
		/// <summary>
		/// This field is public and is replaced while emulating; the real station is kept in
		/// _savedStation until emulation is switched off.
		/// </summary>
		public CBUSStation Station;
		private CBUSStation _savedStation;
		protected CBUSFunctionalBlock FBparent;
		public CBUSParams ID;
		protected int ParameterOffset;

		protected abstract int _ConvertValue();

		/// <summary>
		/// Takes the station from the block and keeps the block, so that Register can add this
		/// parameter to it later.
		/// </summary>
		public CBUSHParameter(CBUSParams _id, CBUSFunctionalBlock _fb)
			: base(_id.ToString()) {
			Station = _fb.Station;
			ID = _id;
			FBparent = _fb;
			Station.Register(this);
		}

		/// <summary>
		/// Without a block, FBparent stays null and Register does nothing.
		/// </summary>
		public CBUSHParameter(CBUSParams _id, CBUSStation _st)
			: base(_id.ToString()) {
			Station = _st;
			ID = _id;
			FBparent = null;
			Station.Register(this);
		}

		public override bool EmulationMode {
			get { return Station.EmulationMode; }
			// Turning emulation on swaps in a new station built from the current one. Turning it
			// off restores the saved station only when that station is not itself emulating, and
			// otherwise throws. Repeated calls with the current state return early.
			set {
				if ( value ) {
					if ( Station.EmulationMode )
						return;
					_savedStation = Station;
					Station = new CBUSStation(Station);
					return;
				}
				if ( !Station.EmulationMode )
					return;
				if ( _savedStation != null && !_savedStation.EmulationMode ) {
					Station = _savedStation;
					return;
				}
				throw new Exception("Cannot switch off EmulationMode while parent Station is in Emulation mode" + FullName);
			}
		}

		public void Register() {
			if ( FBparent != null )
				FBparent.AddHParameter(this);
		}

		/// <summary>
		/// Writes the converted value at ParameterOffset through the station; in emulation it only
		/// logs the value.
		/// </summary>
		public override void _Sync() {
			int value = _ConvertValue();
			if ( !_EmulationMode ) {
				Station.SetParam(FullName, ParameterOffset, value);
				return;
			}
			HWEnv.WriteLine(FullName + ": Synchronizing HValue in Emulation Mode " + value);
		}

		public CBUSParams Id {
			// Enum.Parse throws if the stored id is not a CBUSParams member name.
			get { return (CBUSParams)Enum.Parse(typeof(CBUSParams), id); }
		}

		public override string FullName {
			get { return "CBUS_P_S3D" + id.ToString(); }
		}

		public CBUSHParameter GetHost() {
			return this;
		}

		public string Name {
			get { return id.ToString(); }
		}

		public bool Known {
			get { return Host.IsSynchronized; }
		}

		public bool Present {
			get { return Host != null; }
		}

		public int GetValue() {
			if ( Host.HasSValue )
				return Host.SValue;
			// Returns 0 when no software value is set, so an unset parameter reads the same as a
			// zero.
			return 0;
		}

		private CBUSHParameter Host {
			get { return this; }
		}

		public virtual void Set(int v) {
			string old = "SValue:None";
			// The old values are formatted only when CBUS tracing is on; otherwise old stays
			// "SValue:None".
			if ( HWDebugging.Trace.CBUSTrace ) {
				if ( Host.HasSValue )
					old = "SValue:" + Host.SValue.ToString();
				if ( Host.HasHValue )
					old = old + ":HValue:" + Host.HValue.ToString();
				else
					old += ":HValue:None";
			}
			Host.SValue = v;
			// Only an unsynchronized value is written, and a trace line appears if it is still
			// unsynchronized after Sync.
			if ( !Host.IsSynchronized ) {
				Host.Sync();
				if ( Env.Trace && !Host.IsSynchronized )
					Env.WriteLine("CbusParameter SyncDown : {0}: {1}-> {2}", old, Name, v);
			}
		}

		/// <summary>
		/// Stores the value without calling Sync, so it reaches hardware only at a later
		/// synchronization. It logs only when the value is new or changed.
		/// </summary>
		public virtual void SoftSet(int v) {
			bool hadValue = false;
			string old = "SValue:None";
			int oldValue = 0;
			if ( Host.HasSValue ) {
				oldValue = Host.SValue;
				old = "SValue:" + oldValue.ToString();
				hadValue = true;
			}
			Host.SValue = v;
			if ( Env.Trace && (!hadValue || oldValue != v) )
				Env.WriteLine("CbusParameter soft {0}: {1}-> {2}", old, Name, v);
		}

		public virtual void ForcedSet(int v) {
			// Unlike Set, this calls Sync after Reset whatever the synchronized state was.
			Host.Reset();
			Host.SValue = v;
			Host.Sync();
		}
	}

	public class CbusPrmE16 : CBUSHParameter
	{
		public CbusPrmE16(CBUSParams _id, CBUSFunctionalBlock _fb, int number)
			: base(_id, _fb) {
			ParameterOffset = number;
		}
		protected override int _ConvertValue() {
			return Hwutil.ReverseBits(_SValue, 16);
		}
	}

	public class CbusPrmE16NoConvert : CBUSHParameter
	{
		public CbusPrmE16NoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number)
			: base(_id, _fb) {
			ParameterOffset = number;
		}
		protected override int _ConvertValue() {
			return _SValue;
		}
	}

	public class CbusPrmDAC : CBUSHParameter
	{
		public int bits;

		public CbusPrmDAC(CBUSParams _id, CBUSFunctionalBlock _fb, int number, int _bits)
			: base(_id, _fb) {
			ParameterOffset = number;
			bits = _bits;
		}
		public CbusPrmDAC(CBUSParams _id, CBUSFunctionalBlock _fb, int number)
			: this(_id, _fb, number, 4) {
		}
		protected override int _ConvertValue() {
			// The offset also serves as k here, so its low bit ends up in bit 1 of the DAC word.
			return CBUSconv_DAC(_SValue, ParameterOffset);
		}

		/// <summary>
		/// Builds the DAC word. Bit 0 is always set and bit 1 is the low bit of k. Bits 0–11 of v
		/// go in reverse order into bits 13 down to 2, so v bit i lands on bit 13−i. For example,
		/// v=1 and k=0 give 1|(1&lt;&lt;13)=8193. Bits of v above 11 are dropped.
		/// </summary>
		public static int CBUSconv_DAC(int v, int k) {
			k &= 1;
			int code = 1 | (k << 1);
			for ( int i = 0; i < 12; i++ ) {
				int bit = (v >> i) & 1;
				code |= bit << (13 - i);
			}
			return code;
		}
	}

	public class CbusPrmE12 : CbusPrmDAC
	{
		public CbusPrmE12(CBUSParams _id, CBUSFunctionalBlock _fb, int number)
			: base(_id, _fb, 0) {
			ParameterOffset = number;
		}
		/// <summary>
		/// Always encodes with k=0, whatever the offset.
		/// </summary>
		protected override int _ConvertValue() {
			return CBUSconv_DAC(_SValue, 0);
		}
	}
}
