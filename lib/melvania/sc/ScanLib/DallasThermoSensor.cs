/*
 * Drives a one-wire temperature chip of either of two family codes through a CBUSStation.
 * Subclasses supply the reset, command and byte-write primitives. This base class builds
 * serial-number reads, settings reads and writes with retries, conversion start and result
 * decoding on top of them. Measure writes a fixed primary setting block once (tracked by
 * DS_prepared) before issuing ConvertT, and Result then reads two scratchpad bytes and scales them
 * by family. A zero delay sends Measure, Request and Result down a separate path that reads two
 * bytes with CBUS_RD_KBYTE and scales them by 1/128. Bus failures show as a nonzero high byte in
 * the returned int.
 */
using System;
using melvania.sc.HWCore;
using System.IO.Ports;
using System.Collections;   //ArrayList
using System.Globalization; //NumberStyles
using melvania.lib.Gen;
using melvania.lib.HWEnv;


namespace melvania.sc.ScanLib {
    public abstract class DallasThermoSensor : ThermoSensor {

		public const int PrimarySettingsSize = 3;
		public const int ExtendedSettingsSize = 2;
		/// <summary>
		/// Set by Measure once DS_prepare succeeds, so the primary settings are written only on the
		/// first successful measurement.
		/// </summary>
		public bool DS_prepared = false;
		public const int FamS = 0x10;
        public const int FamB = 0x28;
		public const int SerialNumberSize = 8;
		/// <summary>
		/// 3 + 2 + 8 = 13 entries, laid out as primary bytes, then extended bytes, then
		/// serial-number bytes; DS_ReadSettings and DS_WriteSettings both use this layout.
		/// </summary>
		public const int SettingsSize = PrimarySettingsSize + ExtendedSettingsSize +
			SerialNumberSize;

		public abstract int DS_CMD(DallasCMD cmd);	
		public abstract int DS_OWRST();
		public abstract int DS_WBYTE(int b);
        /// <summary>
        /// Milliseconds a conversion needs before Result may read it, as FBTSensor uses it; zero
        /// makes Measure and Request do nothing and makes Result use Result0.
        /// </summary>
        protected int m_delay = 600;

		public DallasThermoSensor(CBUSStation a, int n, int fam): base(a, n)
        {
			family = fam;
		}

		public DallasThermoSensor(CBUSStation a, int n): this(a, n, FamB) {}

        public override int Delay
        {
            get
            {
                return m_delay;
            }
        }

        /// <summary>
        /// Write-only; the value is read back through Delay.
        /// </summary>
        public int SetDelay {
            set { m_delay = value; }
        }


        /// <summary>
        /// Folds the eight bytes big-endian, so the first byte read becomes the most significant; a
        /// failed read yields eight zeros and so 0.
        /// </summary>
        public override ulong SerialNumber() {
            int[] bytearray = DS_ReadSerialNumber();
            ulong ser = 0;
            for (int i = 0; i < SerialNumberSize; i++) {
                uint k = (uint)bytearray[i];
                ser = (ser << 8) | k;
            }
            return ser;
        }

        //===================================================================
        public static bool FamilyOK(int fam) {
			return (fam == FamS) || (fam == FamB);
		}
        //===================================================================
        public void DS_WriteSettings(int[] s, bool WEE) {
			int i;
			int[] primary = new int[PrimarySettingsSize];
			int[] extended = new int[ExtendedSettingsSize];
			int[] sernum = new int[SerialNumberSize];
			for (i = 0; i < PrimarySettingsSize; i++) primary[i] = s[i];
			for (i = 0; i < ExtendedSettingsSize; i++) extended[i] = s[i + PrimarySettingsSize];
			for (i = 0; i < SerialNumberSize; i++) sernum[i] = s[i + PrimarySettingsSize + ExtendedSettingsSize];
			int[] arr = DS_ReadSerialNumber();
			for (i = 0; i < SerialNumberSize; i++)
				if (sernum[i] != arr[i])
					throw new ApplicationException(String.Format("Wrong 64-bit chip serial number - can not write"));
			DS_WriteExtendedSettings(extended, WEE);
			if (!DS_WritePrimarySettings(primary, WEE))
				throw new ApplicationException("Primary settings could not be written");
		}


		//===================================================================

		public int[] DS_ReadSettings() {
			int i;
			int[] res = new int[SettingsSize];
			// SoftPOR is sent first, the same command DS_WriteExtendedSettings sends around its
			// trim writes.
			DS_REE();   // Release EEPROM
			int[] primary = DS_ReadPrimarySettings();
			int[] ext = DS_ReadExtendedSettings();
			for (i = 0; i < PrimarySettingsSize; i++) res[i] = primary[i];
			for (i = 0; i < ExtendedSettingsSize; i++) res[i + PrimarySettingsSize] = ext[i];
			int[] sernum = DS_ReadSerialNumber();
			for (i = 0; i < SerialNumberSize; i++) res[i + PrimarySettingsSize + ExtendedSettingsSize] =
				sernum[i];
			return res;
		}
		//===================================================================
		public virtual int[] DS_ReadSerialNumber() {
			int i;
			int[] rs = new int[SerialNumberSize];
			const int attempts = 8;
			int res;
			bool ok = true;
			try {
				for (i = 0; i < attempts; i++) {
					ok = true;
					res = DS_OWRST();
					if (BadRes(res)) continue;
					res = DS_WBYTE(0x33);
					if (BadRes(res)) continue;
					for (i = 0; i < SerialNumberSize; i++) {
						res = DS_RBYTE();
						if (BadRes(res)) { ok = false; break; }
						rs[i] = res;
					}
					if (ok) break;
				}
			} catch { ok = false; }
			if (!ok) {
				for (i = 0; i < SerialNumberSize; i++) rs[i] = 0;
			}
			return rs;
		}
		//===================================================================
		public void DS_REE() {
			DS_CMD(DallasCMD.SoftPOR);
		}
		//===================================================================
		private bool DS_prepare() {
			// Writes three fixed bytes to the scratchpad only; WEE is false, so nothing is copied
			// to EEPROM.
			return DS_WritePrimarySettings(new int[] { 0x64, 0xEC, 0x7F },false);
		}
		//===================================================================
		// No error result
		public bool DS_WritePrimarySettings(int[] w, bool WEE) {
			int i = 8;
			while (true) {
				try {
					DS_CMD(DallasCMD.WriteScratchPad);
					DS_WBYTE(w[0] & 0xFF);
					DS_WBYTE(w[1] & 0xFF);
					DS_WBYTE(w[2] & 0xFF);
					if (WEE) DS_CMD(DallasCMD.CopyScratchPad);
				} catch {
					if (i-- <= 0) return false;
					continue;
				}
				break;
			}
			return true;
		}
		//===================================================================
		public int[] DS_ReadPrimarySettings() {
			int[] buf = new int[9];
			int i;
			int k = 8;
			while (true) {
				try {
					DS_CMD(DallasCMD.ReadScratchPad);
					for (i = 0; i < 9; i++) buf[i] = DS_RBYTE();
				} catch {
					if (k-- <= 0) {
						for (i = 0; i < 9; i++) buf[i] = 0;
						throw;
					}
					continue;
				}
				break;
			}
			int[] w = new int[3];
			w[0] = buf[2]; w[1] = buf[3]; w[2] = buf[4];
			return w;
		}
		//===================================================================
		public void DS_WriteExtendedSettings(int[] w, bool WEE) {
			int i = 8;
			while (true) {
				try {
					DS_CMD(DallasCMD.SoftPOR);
					DS_CMD(DallasCMD.ReadTrim2);
					DS_RBYTE();
					DS_CMD(DallasCMD.WriteTrim1);
					DS_WBYTE(w[0] & 0xFF);
					DS_CMD(DallasCMD.WriteTrim2);
					DS_WBYTE(w[1] & 0xFF);
					if (WEE) {
						DS_CMD(DallasCMD.CopyTrim);
						DS_CMD(DallasCMD.SoftPOR);
					}
				} catch {
					if (i-- <= 0) throw;
					continue;
				}
				break;
			}

		}

        /// <summary>
        /// Any bit in 0xFF00 marks a failed transfer. For example, 0x0145 is bad and 0x0045 is
        /// good, with data 0x45; negative results also have these bits set.
        /// </summary>
        private bool BadRes(int _res) {
            return (_res & 0xFF00) != 0;
        }
		
        //===================================================================
		public int[] DS_ReadExtendedSettings() {
			int[] w = new int[2];
			int k;
			int res = 0;
			const int attempts = 8;
			try {
				for (k = 0; k < attempts; k++) {
					res = DS_CMD(DallasCMD.ReadTrim1);
					if (BadRes(res)) continue;
					res = DS_RBYTE();
					if (BadRes(res)) continue;
					w[0] = res & 255;
					res = DS_CMD(DallasCMD.ReadTrim2);
					if (BadRes(res)) continue;
					res = DS_RBYTE();
					if (BadRes(res)) continue;
					w[1] = res & 255;
					break;
				}
			} catch {
				for (k = 0; k < 2; k++) w[k] = 0;
				throw;
			}
			return w;
		}
		//-------------------------------------------------------------------------
		public static int[] ConvTRIM2CL(int[] trim) {
			int[] data = new int[2];
			data[0] = Hwutil.ReverseBits(trim[0], 8) | ((trim[1] & 7) << 8);
			data[1] = (trim[1] >> 3) & 31;
			return data;
		}
		//-----------------------------------------------------------------------
		public static int[] ConvCL2TRIM(int[] w) {
			int[] data = new int[2];
			data[0] = Hwutil.ReverseBits(w[0], 8);
			data[1] = ((w[0] >> 8) & 7) | ((w[1] & 31) << 3);
			return data;
		}
		//-----------------------------------------------------------------------
		public override void Measure() {
			if (m_delay == 0) return;
			if (!DS_prepared) {
				try {
					DS_prepared = DS_prepare();
					dummy = !DS_prepared;
				} catch (Exception ex) {
					LogWin.TraceError(ex);
					dummy = true;
					return;
				}
			}
            DS_CMD(DallasCMD.ConvertT);
		}
		//-----------------------------------------------------------------------
		public int Request()
        {
			if (m_delay == 0) return 0;
			return DS_CMD(DallasCMD.ReadScratchPad);
		}
		//-----------------------------------------------------------------------
		public string BaseDesc()
        {
			return (dummy ? "Dummy " : "") + Station + " DS18" +
				(family == FamS ? "S" : "B") + "20";
		}
		//-----------------------------------------------------------------------  
		public int DS_RBYTE() {
			// First test for availability
			int resp = Station.SendCmd("Thermo", CBUS_CMD.RD_OW_INPUT, 0,
				8, 1);
			// A flagged response is returned unchanged, so SINGLE_RD is skipped and the caller's
			// BadRes check sees the error.
			if ((resp & 0xFF00) != 0) return resp;
			// Read the data
			resp = Station.SendCmd("Thermo", CBUS_CMD.SINGLE_RD, 0, 0, 1);
			return resp;
		}
		//-----------------------------------------------------------------------

		public override double Result() {
			if (melvania.lib.HWEnv.HWDebugging.EmulationMode) return Unknown;
			active = false;
			if (m_delay == 0)
				return Result0();
			if (dummy) return Value;
			int res;
			ushort rd = 0;
			int k;
			try {
				// If all 8 attempts fail, Unknown is returned.
				for (k = 0; k < 8; k++) {
					res = Request();
					if (BadRes(res)) continue;
					res = DS_RBYTE();
					if (BadRes(res)) continue;
					rd = (ushort)res;
					res = DS_RBYTE();
					if (BadRes(res)) continue;
					// Low byte first, then high byte; BadRes has already ensured the high byte of
					// res is zero before the shift.
					rd = (ushort)(rd | (res << 8));
					break;
				}
				if (k >= 8) return Unknown;
			} catch {
				return Unknown;
			}
			// Two's complement is turned into sign and magnitude. For example, FamB rd = 0xFF5E
			// gives magnitude 0x00A2 = 162, and 162 / 16 = 10.125, returned as -10.125; FamS rd =
			// 0x0032 gives 50 / 2 = 25.0.
			bool negative = (rd & 0x8000) != 0;
			if (negative) {
				rd = (ushort)((~rd) + 1);
			}
			int v = family == FamS ? 2 : 16;
			double d = ((double)rd) / v;
			if (!negative) return d;
			return -d;
		}
		//-----------------------------------------------------------------------
		public double Result0() {
			active = false;
			int res;
			ushort rd = 0;
			int k;
			try {
				for (k = 0; k < 8; k++) {
					res = Station.SendCmd("Thermo", CBUS_CMD.CBUS_RD_KBYTE, 0, 0, 1);
					if (BadRes(res)) continue;
					rd = (ushort)res;
					res = Station.SendCmd("Thermo", CBUS_CMD.CBUS_RD_KBYTE, 1, 0, 1);
					if (BadRes(res)) continue;
					rd = (ushort)(rd | (res << 8));
					break;
				}
				if (k >= 8) return Unknown;
			} catch (Exception ex) {
				LogWin.TraceError(ex);
				return Unknown;
			}
			double r = Temperature(rd);
			return r;
		}
		//-----------------------------------------------------------------------
		public static double Temperature(int d)
        {
			int d1 = d & 0xFFFF;
			int d2;
			if ((d1 & 0x8000) == 0) d2 = d1;
			else {
				d2 = (d1 ^ 0xFFFF) + 1;
				d2 = -d2;
			}
			double res = ((double)d2) / 128;
			return res;
		}
        //-------------------------------------------------------------------
	} // End of DallasThermoSensor class

	//=======================================================================
    public class DualSensor : DallasThermoSensor
    {
        /// <summary>
        /// Implements the primitives as station commands: DS_OWRST and DS_CMD address the sensor's
        /// port number, while DS_WBYTE and the inherited DS_RBYTE do not.
        /// </summary>
        public DualSensor(CBUSStation a, int n, int fam)
            : base(a, n, fam) { }

		public override string Description()
        {
			// Appends the port in brackets, for example "... DS18B20[3]".
			return BaseDesc() + NumberDesc();
		}

        public override int DS_OWRST()
        {
            return Station.SendCmd("Thermo", CBUS_CMD.CONFIGURE, number, 0);
        }

        public override int DS_CMD(DallasCMD cmd)
        {
            int tres = Station.SendCmd("Thermo", CBUS_CMD.SINGLE_WR, number, (int)cmd, 2);
            return tres;
        }

        public override int DS_WBYTE(int b)
        {
            return Station.SendCmd("Thermo", CBUS_CMD.SINGLE_WR_TO, b, 8, 1);
        }
    } // End of DualSensor class

} // End of namespace
