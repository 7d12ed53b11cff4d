/*
 * Reads a smart battery through BatteryRegisters built on the given transport and turns raw
 * register values into units. In emulation mode the properties return fixed values and the
 * register dump is skipped. FillBatteryInfo gathers the properties into one BatteryInfo object
 * reused across calls, and LogInfo, run at scan start and end, writes that summary plus the
 * registers. A snapshot of Available and InUse in prevState lets StateChanged report changes
 * between successive calls.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{

	public class SmartBattery: ISmartBattery
	{
		private string NL = Environment.NewLine;
		
		BatteryRegisters r; // Battery registers
		BatteryState prevState; // Detect change
		protected BatteryInfo m_BInfo;
		protected bool m_ok;
		public SmartBattery(BatteryTransport _transport)
		{
			m_BInfo = new BatteryInfo();
			// r is created before the snapshot because Available and InUse read registers.
			r = new BatteryRegisters(_transport);
			prevState = new BatteryState(){
				Available=Available,
				InUse=InUse
			};
		}
		
		public bool StateChanged(){
			// Each call replaces the snapshot, so a second call straight after returns false
			// unless the state changed in between; FillBatteryInfo also calls this.
			BatteryState prev = prevState;
			prevState = new BatteryState(){
				Available = Available,
				InUse = InUse
			};
			return prev.InUse!=prevState.InUse || prev.Available!=prevState.Available;
		}
		public virtual void OnScanStart(){
			LogInfo();
		}
		public virtual void OnScanEnd(){
			LogInfo();
		}

		#region Battery Info and Logging

		public BatteryInfo FillBatteryInfo(){
			// The same m_BInfo instance is returned each time, overwritten in place.
			m_BInfo.Available = Available;
			m_BInfo.BatteryStateChanged = StateChanged();
			m_BInfo.Calibrated = Calibrated;
			m_BInfo.Current = Current;
			m_BInfo.CycleCount = CycleCount;
			m_BInfo.Energy = Energy;
			m_BInfo.Gauge  = Gauge;
			m_BInfo.InUse = InUse;
			m_BInfo.SerialNumber = SerialNumber;
			m_BInfo.Temperature = Temperature;
			m_BInfo.TimeToEmpty = TimeToEmpty;
			m_BInfo.Voltage = Voltage;
			m_BInfo.WearOff = WearOff;
			return m_BInfo;
		}

		public virtual void LogInfo(){
			FillBatteryInfo();
			Env.Write(BatteryStatic.BatteryInfoToString(m_BInfo));

			// registers
			Env.WriteLine("       SmartBattery registers");
			if(!HWDebugging.EmulationMode)
				foreach(BatteryRegister br in r.m_regs)
				{
					// Shows each value in decimal and as four hex digits.
					Env.WriteLine("reg[{0}]={1}={2}=0x{2:X4}",br.Num, br.Name, br.v);
				}
		}
		#endregion
			
		#region ISmartBattery

		public virtual bool Available{
			get{
				if(HWDebugging.EmulationMode)
					return true;
				return r.OK.v==1;
			}
		}

		public virtual bool InUse{ // current is greater 0.1
			get{
				if(!Available)
					return false;
				if(HWDebugging.EmulationMode)
					return true;
				return Current>0.1;
			}
		}

		public virtual bool Calibrated{
			get{
				if(!Available)
					return false;
				if(HWDebugging.EmulationMode)
					return false;
				// Needs bit 7 clear in BatteryMode and bit 7 set in Status.
				return (r.BatteryMode.v&128)==0
					&& (r.Status.v&128)!=0;
			}
		}

		public virtual double TimeToEmpty{	// remaining, seconds
			get{
				if(HWDebugging.EmulationMode)
					return 120; 
				if(!Available)
					return 0;
				// The smaller of the two registers is multiplied by 60 to give seconds.
				return Math.Min(r.TimeToEmpty.v, r.TimeToEmptyX.v) * 60;
			}
		} // don't use RunTimeToEmpty
		
		public virtual double Energy{ // remaining energy
			get{
				if(!Available)
					return 0;
				if(HWDebugging.EmulationMode)
					return 3700; 
				return r.RemainingCapacity.v*36; // To Joules = r.RemainingCapacity * (1 mAh) * (3.6 V) * (10^-3 A) * 3600 sec
			}
		}
		
		public virtual double Temperature{
			get{
				if(!Available)
					return 0;
				if(HWDebugging.EmulationMode)
					return 36.6;
				// The register holds tenths of a kelvin: 2982 gives 298.2 - 273.15 = 25.05 degrees
				// Celsius.
				return r.Temperature.v/10.0-273.15;
			}
		}
		
		public virtual double Voltage{
			get{
				if(!Available)
					return 0;
				if(HWDebugging.EmulationMode)
					return 13.61;
				// Millivolts to volts: 12600 gives 12.6.
				return r.Voltage.v/1000.0;
			}
		}

		public virtual double Current{
			get{
				if(!Available)
					return 0;
				if(HWDebugging.EmulationMode)
					return 0.2;
				int ci = r.Current.v;
				// The 16-bit register is read as two's complement and then sign-inverted: 0xFF38
				// is 65336, becomes -200, then 200, giving 0.2.
				if(ci>0x7FFF) ci-=0x10000;
				ci = -ci;
				return ci/1000.0;
			}
		}
			
		public virtual double Gauge{
			get{
				if(HWDebugging.EmulationMode)
					return 0.5;
				if(!Available)
					return 0;
				return r.Gauge.v/100.0; // 0..1
			}
		}
		
		public virtual double WearOff{
			get{
				if(!Available)
					return 0;
				if(HWDebugging.EmulationMode)
					return 0.4;
				// A zero design capacity gives 0; FullCapacity 4000 over DesignCapacity 5000 gives
				// 0.8.
				if(r.DesignCapacity.v>0)
					return (double)r.FullCapacity.v/(double)r.DesignCapacity.v;
				return 0;
			}
		} // FullCapacity/DesignCapacity
		
		public virtual string SerialNumber{
			get{
				if(!Available)
					return "";
				if(HWDebugging.EmulationMode)
					return "2016_02_29-398";

				int mfg = r.MFGdate.v;
				// MFGdate packs the day in bits 0-4, the month in bits 5-8 and years since 1980 in
				// bits 9-15; the result is year_month_day, a hyphen, then SN.
				int day = mfg & 0x1F;
				int month = (mfg>>5) & 0xF;
				int year = ((mfg>>9) & 0x7F) + 1980;

				string MFGs = String.Format("{0:D4}_{1:D2}_{2:D2}", year,month,day);

				string sn = r.SN.v.ToString();
				return MFGs+"-"+sn;
			}
		}

		public virtual int CycleCount{
			get{
				if(!Available)
					return 0;
				if(HWDebugging.EmulationMode)
					return 2;
				return r.CycleCount.v;
			}
		}
		#endregion
	}
}
