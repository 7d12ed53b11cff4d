/*
 * Represents one station on the CBUS at StationAddress. Every command becomes a CBUSCmd carrying
 * that address and is sent through a CBUSHelper built over the communication module given to the
 * constructor. On top of SendCmd it builds activation, identification, EEPROM byte and word
 * access, serial-number reads and parameter writes. Presence is found by Probe reading the ID, and
 * CheckHardwarePresence caches a positive answer in m_isPresent.
 */
using System;
using Microsoft.Win32.SafeHandles;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using HW = melvania.lib.HWEnv.HWEnv;

namespace melvania.sc.HWCore
{
	public class CBUSStationBase
	{
		/// <summary>
		/// Sets the number of write attempts WriteEEPROM_BYTE makes.
		/// </summary>
		public const int maxretries = 8;
		public int StationAddress = 0;
		public int CBUS_ID;
		public int Diag = 0;
		public bool IsHardwarePresent;
		public string name;
		public CBUSHelper m_helper;
		public ICommunicationModule Digital = null;
		public string StationName;
		public bool ignore = false;
		protected bool m_isPresent = false;

		public virtual string Name
		{
			get { return StationName; }
		}

		public virtual string FullName
		{
			get { return Name; }
		}

		public bool IsPresent
		{
			get
			{ return m_isPresent; }
		}

		//---------------------------------------------------------------

		public CBUSStationBase(ICommunicationModule mm, int _adr, string _name)
		{
			Digital = mm;
			m_helper = new CBUSHelper(mm);
			StationAddress = _adr;
			name = _name;
		}

		public CBUSStationBase(ICommunicationModule mm, int _adr): this(mm,  _adr, "NONAME") {}

		//---------------------------------------------------------------

		public int Activate(int arg1, int arg2)
		{
			// CBUS_ID is cast to the CBUS_ID enum only to print its name.
			HW.WriteLine("==== Activating {0}/{1} ====", FullName, ((CBUS_ID)CBUS_ID).ToString());
			HW.Log.Flush();
			return SendCmd("", CBUS_CMD.ACT1, arg1, arg2);
		}

		public int Deactivate(int arg1, int arg2)
		{
			return SendCmd("", CBUS_CMD.ACT0, arg1, arg2);
		}

		//---------------------------------------------------------------


		public virtual bool CheckHardwarePresence()
		{
			// A positive result is cached, so later calls skip the bus, while a missing station is
			// probed again on each call. An ID that differs from CBUS_ID is only logged and still
			// counts as present.
			if (m_isPresent)
				return true;
			int id = 0;
			bool probe = Probe(ref id);
			if (!probe)
			{
				HW.WriteLine("CBUS Station@{0} {1} not found ", StationAddress, Name);
				return false;
			}
			else
				HW.WriteLine("CBUS Station@{0} {1} found", StationAddress, Name);
			// Compare with expected ID
			if (id != CBUS_ID)
			{
				HW.WriteLine("Unexpected CBUS Station id {0}, expected {1}", id, CBUS_ID);
			}
			m_isPresent = true;
			return true;
		}


		//---------------------------------------------------------------

		public int SendCmd(string name, CBUS_CMD op, int arg0, int arg1)
		{
			// An empty or null name falls back to Name; the overload with explicit retries does no
			// such substitution.
			if (name == "" || name == null)
				name = Name;
			CBUSCmd cmd = new CBUSCmd(name, (ushort)op, arg0, arg1);
			cmd.adr = (ushort)StationAddress;
			return m_helper.SendCmd(cmd);
		}

		public int SendCmd(string name, CBUS_CMD op, int arg0, int arg1, int retr)
		{
			CBUSCmd cmd = new CBUSCmd(name, (ushort)op, arg0, arg1);
			cmd.adr = (ushort)StationAddress;
			cmd.maxretries = retr;
			return m_helper.SendCmd(cmd);
		}

		//---------------------------------------------------------------

		public void SetParam(string name, int n, int val)
		{
			SetParam(name, n, val, maxretries);
		}

		public void SetParam(string name, int n, int val, int retries)
		{
			// n indexes CBUSHelper.wprms. The value is sent as its low and high bytes, so 0x1234
			// sends 0x34 and 0x12. A negative reply is logged, not thrown.
			if (n < 0 || n >= CBUSHelper.wprms.Length)
				throw new ArgumentOutOfRangeException("n", n, "CBUS parameter number out of range");
			int retcode = SendCmd(name, CBUSHelper.wprms[n], val & 0xff, (val >> 8) & 0xff);
			if (retcode < 0)
				HW.WriteErrorLine(String.Format("CBUS {0} cmd {1} failed", name, CBUSHelper.wprms[n]));
		}

		//---------------------------------------------------------------

		public int GetEEPROM(int eeadr)
		{
			return ReadEEPROM_BYTE("", eeadr);
		}

		public int ReadEEPROM_BYTE(string name, int eeadr)
		{
			return SendCmd(name, CBUS_CMD.REE, eeadr, 0) & 0xff;
		}

		public bool WriteEEPROM_BYTE(string name, int eeadr, int d)
		{
			bool ret = true;
			int retr = maxretries;
			int ret02;
			do
			{
				// WEE is resent while bit 1 of the reply is set. retr counts down from maxretries,
				// and the result is true only if retr is still above 0 when the loop stops.
				ret02 = SendCmd(name, CBUS_CMD.WEE, eeadr, d);
				retr--;
			} while (ret && ((ret02 & 2) != 0 && retr != 0));

			return ret && retr > 0;
		}

		public int ReadEEPROM_WORD(string name, int eeadr)
		{
			int d0 = ReadEEPROM_BYTE(name, eeadr);
			int d1 = ReadEEPROM_BYTE(name, eeadr + 1);
			// Little-endian: 0x34 at eeadr and 0x12 at eeadr+1 give 0x1234.
			return d0 | (d1 << 8);
		}

		public bool WriteEEPROM_WORD(string name, int eeadr, int d)
		{
			bool ret = true;
			// The high byte is written only if the low byte succeeded.
			ret = ret && WriteEEPROM_BYTE(name, eeadr, d & 0xff);
			ret = ret && WriteEEPROM_BYTE(name, eeadr + 1, (d >> 8) & 0xff);
			return ret;
		}

		protected int GetIDb(int n)
		{ return SendCmd(Name, CBUS_CMD.ID, n, 0); }

		public int GetID()
		{
			int id = 0;
			int b0 = GetIDb(0);
			// A first byte of 0xfa means four more ID bytes follow, assembled least significant
			// first; any other first byte is the ID itself.
			if (b0 == 0xfa)
			{ // 16+ bits, send 4 bytes LSB
				int b1 = GetIDb(1) & 0xff;
				int b2 = GetIDb(2) & 0xff;
				int b3 = GetIDb(3) & 0xff;
				int b4 = GetIDb(4) & 0xff;
				id = b1 | (b2 << 8) | (b3 << 16) | (b4 << 24);
			}
			else
			{
				id = b0;
			}
			return id;
		}

		public int GetVER()
		{
			return SendCmd("", CBUS_CMD.VER, 0, 0);
		}

		public int GetSTAT()
		{
			return SendCmd("", CBUS_CMD.QSTAT, 0, 0);
		}

		public int GetSN()
		{
			int n;
			// The serial number is EEPROM bytes 56 to 59, least significant first.
			int b0 = ReadEEPROM_BYTE("", 56);
			int b1 = ReadEEPROM_BYTE("", 57);
			int b2 = ReadEEPROM_BYTE("", 58);
			int b3 = ReadEEPROM_BYTE("", 59);
			n = b0 | (b1 << 8) | (b2 << 16) | (b3 << 24);
			return n;
		}

		public bool Probe()
		{
			int id = 0;
			return Probe(ref id);
		}

		public bool Probe(ref int id)
		{
			bool ret = true;
			try
			{
				// ignore is true only while GetID runs and is cleared in finally, even on
				// exceptions. An ID of 0 or -1, or any exception, counts as absent.
				ignore = true;
				id = GetID();
				if (id == 0 || id == -1)
					ret = false;
			}
			catch (Exception e)
			{
				HW.WriteLine(e.Message);
				ret = false;
			}
			finally
			{
				ignore = false;
			}
			return ret;
		}

		public bool ProbeID(int id)
		{
			int i = 0;
			return Probe(ref i) && (i == id);
		}

		public int RPRM(int n)
		{
			return m_helper.RPRM(StationAddress, n);
		}

		public int RDAT(int n)
		{
			return m_helper.RDAT(StationAddress, n);
		}
	}


}
