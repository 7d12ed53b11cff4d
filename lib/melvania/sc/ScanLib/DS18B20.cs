/*
 * Models temperature sensors reached through CBUS stations, and groups stations into a module.
 * MultySensor and SingleSensor override the reset, command and byte-write primitives declared by
 * DallasThermoSensor, and each maps them to different station commands: MultySensor names a sensor
 * by its EEPROM slot, while SingleSensor uses the receiver controller's own commands. CygnalSensor
 * does a whole conversion inside GetTemp. CBUSModule keeps its stations keyed by name and reports
 * hardware present only when every station does.
 */
using System;
using System.Collections;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;


namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Each value is cast to int and sent as the command argument of a station call in DS_CMD.
    /// </summary>
    public enum DallasCMD
    {
        ReadROM = 0x33,
        ConvertT = 0x44,
        WriteScratchPad = 0x4E,
        ReadScratchPad = 0xBE,
        CopyScratchPad = 0x48,
        RecallEE = 0xB8,
        SoftPOR = 0x64,
        ReadTrim1 = 0x93,
        ReadTrim2 = 0x68,
        WriteTrim1 = 0x95,
        WriteTrim2 = 0x63,
        CopyTrim = 0x94
    }

    /// <summary>
    /// DS18B20 and DS18S20 hold 1-Wire family codes, which are the first byte of a sensor's ROM.
    /// Family reads exactly that first byte from the sensor's EEPROM slot.
    /// </summary>
    public enum ThermoSensorType
    {
        Unknown = 0,
        DS18B20 = 0x28,
        DS18S20 = 0x10,
        CYGNAL = 1
    }

    public enum ThermoSensorConnection
    {
        Single = 0,
        Dual = 1,
        Multiple = 2
    }

    public interface ThermoSensorInterface
    {
        bool IsEnabled { get; }
        void Enable();
        bool Active { get; }
        bool Start();
        void Measure();
        void EmulateMeasure();
        string Description();
        string NumberDesc();
        double Result();
        ulong SerialNumber();
        int Delay { get; }
    }

    // Implements access to a sensor whose Invariant ROM is kept in the station EEPROM
    public class MultySensor : DallasThermoSensor
    {
        public MultySensor(CBUSStation a, int n, int fam) : base(a, n, fam)
        {
        }

        public override string Description() { return BaseDesc() + NumberDesc(); }

        /// <summary>
        /// Each sensor owns an 8-byte EEPROM slot, so sensor 3 starts at address 24 and sensor 0 at
        /// address 0.
        /// </summary>
        public static int EEAdr(int n)
        {
            return n * 8;
        }

        // Should not be an instance!
        // Type MultySensor
        public static MultySensor Probe(CBUSStation a, int n)
        {
            // A sensor object is always returned. dummy is cleared only when FamilyOK accepts the
            // family byte read from EEPROM; otherwise it keeps the value the constructor left.
            int f = Family(a, n);
            MultySensor ms = new MultySensor(a, n, f);
            if (FamilyOK(f))
            {
                ms.dummy = false;
            }
            return ms;
        }

        public static int Family(CBUSStation a, int n)
        {
            return a.GetEEPROM(EEAdr(n));
        }

        public override int[] DS_ReadSerialNumber()
        {
            int[] InvariantRom = new int[ SerialNumberSize ];
            // The invariant ROM comes byte by byte from the station EEPROM slot, starting at
            // EEAdr(number), not from the bus.
            for ( int i = 0; i < SerialNumberSize; ++i )
            {
                InvariantRom[ i ] = Station.GetEEPROM(EEAdr(number) + i);
            } 
            return InvariantRom;
        }

        public override int DS_OWRST()
        {
            // The reset carries no sensor index; the sensor is named afterwards by DS_CMD.
            return Station.SendCmd("Thermo", CBUS_CMD.SelectOwTree, 0, 0);    // Send Reset
        }

        public override int DS_CMD(DallasCMD cmd)
        {
            // The sensor is identified by the EEPROM address of its stored ROM, and that address
            // is sent in the same station call as the command byte.
            int arg_number = EEAdr(number), // EEPROM address of the sensor
            arg_cmd = (int)cmd;
            return Station.SendCmd("Thermo", CBUS_CMD.LockDeviceIDAndSendCmd, arg_number, arg_cmd);
        }

        public override int DS_WBYTE(int b)
        {
            // The low 8 bits of b are written to the bus.
            return Station.SendCmd("Thermo", CBUS_CMD.PutData, b, 8, 1);    // Master write 8  bits
        }
    }

   // Implements connection and method overrides for a Dallas device that's connected on the 
   // "receiver" controller.
    public class SingleSensor : DallasThermoSensor
    {
        public SingleSensor(CBUSStation a) : base(a, 0)
        // family code is irrelevant, avoid any EEPROM access
        {
        }

        /// <summary>
        /// No sensor number is appended, because this sensor has no EEPROM slot index.
        /// </summary>
        public override string Description() { return BaseDesc(); }

        public override int DS_OWRST()
        {
            return Station.SendCmd("Thermo", CBUS_CMD.ReceiverOwReset, 0, 0);
        }

        public override int DS_CMD(DallasCMD cmd)
        {
            return Station.SendCmd("Thermo", CBUS_CMD.ReceiverOwCmd, 0, (int)cmd);
        }

        public override int DS_WBYTE(int b)
        {
            return Station.SendCmd("Thermo", CBUS_CMD.ReceiverOwPutData, b, 8, 1);
        }
    }



    // Described full interface to CY8C24794 temperature measurements

	public class CygnalSensor : ThermoSensor
	{
		/// <summary>
		/// tempConversion in GetTemp divides this by 1024 codes, which gives about 0.002383 per
		/// code.
		/// </summary>
		public const double VREF = 2.44;

		public CygnalSensor(CBUSStation a) : base(a, 0) // family code is irrelevant, avoid any EEPROM access
		{}

        public override string Description()
        {
            return (dummy ? "Dummy " : "") + Station + " Cygnal" ;
        }

        public override double Result() 
        {
            // In emulation mode, active is left as it was, and Unknown is returned.
            if (HWDebugging.EmulationMode)
             return Unknown; 
            active = false;
            // A dummy sensor never touches the hardware; it returns its stored Value. Exceptions
            // from a real read are logged and turned into Unknown.
            if (dummy)
            {
                return Value;
            }
            try
            {
                return GetTemp();
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                return Unknown;
            }
        }

        public override ulong SerialNumber() { return 0; }
        /// <summary>
        /// GetTemp runs setup, start, wait and read in a single call, so there is nothing to start
        /// in advance and no delay to wait.
        /// </summary>
        public override void Measure() {}
        public override int Delay { get { return 0; } }
        public int SendCmd(CBUS_CMD c, int arg)
        {
            return Station.SendCmd("Cygnal Thermo", c, arg, 0);
        }

        public double GetTemp()
		{
			int func_ir = 0, func_ir1 = 0, codeTemperature = 0;
			const int cCodeMax = 0x400; // 10 bit measurements
			const double cVolt2C = 0.00286, tempConversion = VREF / cCodeMax;
			// The sequence is tried up to 8 times. Any reply with a nonzero high byte (mask
			// 0xFF00) abandons the attempt and restarts from CygnalSetup. Only the low byte of
			// each reply carries data.
			for ( int _i = 0; _i < 8; ++_i )
		    {
                func_ir = SendCmd( CBUS_CMD.CygnalSetup, 16);
                if( ( func_ir & 0xFF00 ) == 0 )
                {
			        func_ir = SendCmd( CBUS_CMD.CygnalStart , 0 );
			        if( ( func_ir & 0xFF00 ) == 0 )
			        {
				        func_ir = SendCmd( CBUS_CMD.CygnalWait , 0 );
				        if( ( func_ir & 0xFF00 ) == 0 )
				        {
					        func_ir = SendCmd( CBUS_CMD.CygnalRead, 0 );
					        if( ( func_ir & 0xFF00 ) == 0 )
					        {
						        func_ir1 = SendCmd( CBUS_CMD.CygnalRead, 1 );
						        if ( ( func_ir1 & 0xFF00 ) == 0 )
							    {
							        // The two reads give the low and high bytes of a 16-bit code.
							        // Integer division by 64 keeps its top 10 bits. For example,
							        // 0x5780 (22400) / 64 = 350, 350 × 0.002383 = 0.8340, minus
							        // 0.776 = 0.0580, and 0.0580 / 0.00286 ≈ 20.27.
							        codeTemperature =  ( func_ir & 0xFF ) | ( ( func_ir1 & 0xFF ) << 8 );
							        return ( ( codeTemperature / 64 ) * tempConversion - 0.776 ) / cVolt2C;
							    }
						    }
					    }
				    }
			    }
            }
			// When all 8 attempts fail, the result is Unknown; no exception is raised.
			return Unknown;
		}
	}

    // ---------------------------------------------------------------------
    /// Implements CBUS based devices, manages a set of stations
    public class CBUSModule : Module
    {
        /// <summary>
        /// Keyed by StationName; the enumeration order of a Hashtable is unspecified.
        /// </summary>
        public Hashtable CBUS_Stations; // Multiple SPI stations

        public int serialNumber;
        
        public CBUSModule(string name) : base(name)
        {
            CBUS_Stations = new Hashtable();
        }

        public void AddCBUS_Station(CBUSStation cb)
        {
            // The global registration runs first. Hashtable.Add then throws ArgumentException if a
            // station with the same name is already in this module.
            ModuleManager.Instance.AddCBUS_Station(cb);
            CBUS_Stations.Add(cb.StationName, cb);
        }

        public override bool CheckHardwarePresense()
        {
            bool rslt = true;
            IEnumerator bkEnum = CBUS_Stations.Values.GetEnumerator();

            while (bkEnum.MoveNext())
            {
                // Because && short-circuits, stations after the first failure are not asked at
                // all. An empty table yields true.
                rslt = rslt && ((CBUSStation)bkEnum.Current).CheckHardwarePresence();
            }
            return rslt;
        }
    }
}
