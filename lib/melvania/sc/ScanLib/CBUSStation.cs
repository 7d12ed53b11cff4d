using System;
using System.Collections;

using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Role a station takes on the bus while it is active.
	/// </summary>
	public enum StationRole
	{
		CBUS_MASTER = 1
	}

	/// <summary>
	/// CBUSStation extends CBUSStationBase by adding a number 
	/// of parameters and a reference to the parent module.
	/// </summary>
	public class CBUSStation:CBUSStationBase
	{    
	    const int timeout = 100;
		public int FIRMWARE_VER;
		public int FIRMWARE_CSM;
        public  CBUSModule  parent;
        private  bool   _EmulationMode;
        public override string FullName
        {
            get { return String.Format("{0}.{1}", parent.FullName,Name); }
        }
        public bool EmulationMode
        {
            // A station counts as emulated when its own flag or its parent module's flag is set.
            get { return  _EmulationMode || parent.EmulationMode; } 
            set {_EmulationMode =  value; } 
        }

        private static uint LowByte(int x)
        {
            // Keeps the low 8 bits, for example 0x1234 gives 0x34.
            return (uint)(x & 0xff);
        }
	  public Hashtable HParameters = new Hashtable();


		/// <summary>
		/// Create a real object referring to a parent module
		/// </summary>
		public CBUSStation(CBUSModule mm):base(ModuleManager.Instance.GetCommunicationModule().m_digital,0)
		{
		    parent = mm;
		}
		/// <summary>
		/// The copy constructor is used to create emulators for remote stations.
		/// </summary>
		public CBUSStation(CBUSStation _st):base(ModuleManager.Instance.GetCommunicationModule(),_st.StationAddress,_st.StationName)
		{
		    parent = _st.parent;
			FIRMWARE_VER = _st.FIRMWARE_VER;
			FIRMWARE_CSM = _st.FIRMWARE_CSM;
			CBUS_ID = _st.CBUS_ID;
		    // Copies are always emulated, regardless of the source station.
		    _EmulationMode = true;
            Diag = _st.Diag;
		}

        public int Activate(StationRole role)
        {
            return Activate((int)role, 0);
        }

        public int Deactivate(StationRole role)
        {
            return Deactivate((int)role, 0);
        }

        public void Register(CBUSHParameter par)
		{
			// Hashtable.Add throws on a duplicate parameter name.
			HParameters.Add(par.Name, par);
		}

		public virtual void InitializeParametersFromIV()
		{
        }
        public virtual void DumpDefaultParameters()
		{
		}
        public virtual void DownloadParameters()
		{
		}
        public virtual void QueryParameters()
        {
        }

		public virtual string CheckMicrocodeVersion()
		{
            // The base returns null, so the startup log shows an empty version unless a subclass
            // overrides this.
            return null;
		}
        static public bool trace = true;

	}
}
