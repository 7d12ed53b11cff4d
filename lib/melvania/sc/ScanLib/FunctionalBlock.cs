/*
 * Base class for functional blocks. It holds the enable flag, hardware-presence flag,
 * initialization order, role and a name-keyed table of hardware parameters. Its default hooks do
 * nothing and are overridden by subclasses and called by FunctionalBlocksManager. PrepareForScan
 * syncs every parameter in the table when the block is usable. Subclasses must provide name, Id
 * and CheckHardwarePresence. They must also assign HParameters before the add, get, set or list
 * methods are used, because the table starts null here.
 */
using System;
using System.Collections;
using System.Timers;

using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.HWEnv;


namespace melvania.sc.ScanLib
{
	public abstract class FunctionalBlock: IFunctionalBlock
	{
		public  bool m_FBlockEnabled = true;
		public  bool FBlockSInitialized = false;
        private bool m_FBHardwarePresent = false;
		/// <summary>
		/// 1000 means no explicit order. FunctionalBlocksManager replaces exactly this value with a
		/// running number from 1000 upward.
		/// </summary>
		public  int InitOrder = 1000;
        public FBRole Role;
        public Hashtable HParameters;
        public bool InitInEmulationMode;
        public ModuleManager manager;
        public FunctionalBlock()
        {
            // Subclasses reach other blocks, such as the laser and shutter, through this
            // singleton.
            manager = ModuleManager.Instance;
        }

        public virtual void InitializeHardware()
        {
            Env.WriteLine("Dummy InitializeHardware for FBLOCK {0} ",name());
        }

        public virtual string InterfaceVersion()
        {
            return "1.0";
        }

        public virtual void InitializeSoftwareParameters()
        {
		}

        public virtual bool FBlockEnabled
        {
            get
            {
                return m_FBlockEnabled;
            }
            set
            {
                m_FBlockEnabled = value;
            }
        }

        public bool FBHardwarePresent
        {
            get
            {
                return m_FBHardwarePresent;
            }
            set
            {
                m_FBHardwarePresent = value;
            }
        }

        public abstract string name();

        public virtual void OnScanStart()
        {
	    }
		
        public virtual void OnScanEnd()
        {
	    }
        public virtual string GetInfo()
        {
            return "";
        }
        public virtual TimeStamp PrepareForScan()
        {
            // Runs only when hardware is present or emulation is on, the block is enabled, and the
            // table exists. Otherwise nothing is synced.
            if (m_FBHardwarePresent || HWDebugging.EmulationMode)
            {  
                if (FBlockEnabled && HParameters != null)
                {
                    IDictionaryEnumerator en = HParameters.GetEnumerator();
                    while (en.MoveNext())
                    {
                        try
                        {
                            // An entry keyed "Q_M" is logged and skipped instead of synced.
                            if (en.Key.Equals("Q_M"))
                            {
                                HWEnv.WriteLine("*** Q_M referenced");
                                continue;
                            }
                            ((IHardwareParameter)en.Value).Sync();
                        }
                        catch (Exception e)
                        {
                            // A failing Sync is logged and the loop goes on, so one bad parameter
                            // does not stop the rest.
                            Env.WriteLine(e.Message);
                        }
                    }
                    // TimeStamp.Zero is returned on every path.
                    return TimeStamp.Zero;
                }
            }
            return TimeStamp.Zero;
        }
        public void AddHParameter(IHardwareParameter cp)
        {
            // Hashtable.Add throws ArgumentException on a duplicate name. The overload below
            // registers under a local key instead of cp.Name.
            HParameters.Add(cp.Name, cp);
        }
        public void AddHParameter(IHardwareParameter cp,string local)
        {
            HParameters.Add(local, cp);
        }
        public bool SetHParameter(string _id, int _val)
        {
            ((IHardwareParameter)HParameters[_id]).SValue = _val;
            return true;
        }
        public int GetHParameter(string _id)
        {
            return ((IHardwareParameter)HParameters[_id]).SValue;
        }

        public IHardwareParameter CBUSItem(string name)
        {
            // This returns null for an unknown name instead of throwing.
            return (IHardwareParameter)HParameters[name];
        }

        public void ListHParameters()
        {
            IDictionaryEnumerator en = HParameters.GetEnumerator();
            while (en.MoveNext())
            {
                melvania.lib.Gen.Env.WriteLine(en.Key.ToString());
            }
        }

        public abstract string Id
        {
            get;
        }
        public abstract bool CheckHardwarePresence();

        public static FBRole RoleFromString(String ss)
        {
                try
                {
                    // Parsing ignores case, so "laser" gives FBRole.Laser. Any parse failure is
                    // rethrown as ApplicationException naming the text.
                    return (FBRole)Enum.Parse(typeof(FBRole), ss, true);
                }
                catch
                {
                    throw new ApplicationException("Unrecognized Functional Block Role: " + ss);
                }
        }

        public static FBRole RoleFromTSensor(TSensor tsr)
        {
            // Only SIG maps to a real role; RF and every other sensor give NullRole.
            switch (tsr)
            {
                case TSensor.SIG:
                    return FBRole.ReceiverTemperatureSensor;
                case TSensor.RF:
                    return FBRole.NullRole;
                default:
                    return FBRole.NullRole;
            }
        }

        public void CheckEnabled()
        {
            // Disabled is checked first. Missing hardware throws only outside emulation. IsEnabled
            // tests the same two conditions without throwing.
            if (!FBlockEnabled) throw new DisabledBlockException(this.name());
            if (!FBHardwarePresent && !HWDebugging.EmulationMode) throw new NoHardwareCallException(this.name());
        }
        public bool IsEnabled
        {
            get { return FBlockEnabled && (FBHardwarePresent || HWDebugging.EmulationMode); }
        }

	}
}
