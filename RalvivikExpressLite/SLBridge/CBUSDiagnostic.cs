/*
 * Builds a per-address report of bus stations. Each configured station is probed, and its detected
 * type, firmware version and serial number are compared with its configuration. Functional-block
 * names and roles are then attached, and every other address is probed to find stations that are
 * not configured. RunDiagnostic sets the order: CheckCSM, then AddModule, then AddCBUSBlock (which
 * only fills rows already added), then CheckCBUSAddresses. Bus tracing is off for the run and
 * restored even on exception. Rows sit in a hashtable keyed by address for lookup and in a list
 * for output, and both persist, so a second run on one instance skips addresses already recorded.
 */
using System;
using System.Collections;
using System.Management.Instrumentation;

using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace SLBridge
{
    /// <summary>
    /// Outcome of checking one bus address; MinorMismatch marks a station of the right type whose
    /// serial or firmware differ.
    /// </summary>
    public enum CBUSDiagResult { OK, NotFound, MismatchID, MinorMismatch, Unknown }

    //--------------
    public class CBUSRow
    {
        /// <summary>
        /// Defined values come from configuration and Found values from probing; rows for
        /// unconfigured stations have only Found values and a null ModuleID.
        /// </summary>
        protected CBUS_A m_Addr;

        protected CBUS_ID m_CBUSTypeDefined;
        protected CBUS_ID m_CBUSTypeFound;

        protected int m_FirmwareVerDefined;
        protected int m_FirmwareVerFound;

        protected int m_SNDefined;
        protected int m_SNFound;

        protected string m_ModuleID;
        protected string m_FBName;

        protected bool m_Enabled;
        protected FBRole m_Role;

        protected CBUSDiagResult m_DiagResult = CBUSDiagResult.OK;

		
        public CBUS_A   Addr            { get { return m_Addr;          } set { m_Addr = value;            } }
        
        public CBUS_ID  CBUSTypeDefined { get { return m_CBUSTypeDefined; } set { m_CBUSTypeDefined = value; } }
        public CBUS_ID  CBUSTypeFound   { get { return m_CBUSTypeFound;   } set { m_CBUSTypeFound   = value; } }
        
        public int  FirmwareVerDefined  { get { return m_FirmwareVerDefined;  } set { m_FirmwareVerDefined = value; } }
        public int  FirmwareVerFound    { get { return m_FirmwareVerFound;    } set { m_FirmwareVerFound   = value; } }
        
        public int  SNDefined           { get { return m_SNDefined;       } set { m_SNDefined  = value;       } }
        public int  SNFound             { get { return m_SNFound;         } set { m_SNFound    = value;       } }

        public string   ModuleID        { get { return m_ModuleID;         } set { m_ModuleID  = value;        } }
        public string   FBName          { get { return m_FBName;           } set { m_FBName    = value;        } }
        
        public bool     Enabled         { get { return m_Enabled;          } set { m_Enabled   = value;        } }
        public FBRole   Role            { get { return m_Role;             } set { m_Role      = value;        } }

        public CBUSDiagResult DiagResult       { get { return m_DiagResult;             } set { m_DiagResult = value;            } }
    }

    //--------------
    public class CBUSDiagnostic : IComparer
    {
        private Hashtable adr2Stations = new Hashtable();
        private ArrayList seq = new ArrayList();
        public ModuleManager manager;

        public CBUSDiagnostic() {}

        public void CheckCSM(ModuleManager mgr)
        {
            try
            {
	            foreach (ModuleBase m in mgr.modules)
	            {
		            if (m is CBUSModule)
		            {
                        foreach (CBUSStation st in ((CBUSModule)m).CBUS_Stations.Values)
			            {
                            // Only stations with a nonzero FIRMWARE_CSM are queried. Any exception
                            // is logged here and stops the remaining checks without reaching the
                            // caller.
                            if (st.FIRMWARE_CSM != 0)
                            {
                                int res = st.SendCmd( st.Name, CBUS_CMD.CBSTATUS, 0, 0);
                                if ((res & 8) == 0)        // EEOK
                                {
                                    HWEnv.WriteErrorLine(" ---HW_WARNING--- EEOK == 0 for {0}", st.ToString() );
                                } 
                            }
                        }
		            }
	            }
        	}
            catch(Exception e)
            {
                LogWin.TraceError(e);
            }
        }
        
        public void RunDiagnostic(ModuleManager mgr)
        {
            // Saved so the finally block can restore the caller's trace setting.
            bool oldTrace = HWDebugging.Trace.CBUSTrace;
            HWDebugging.Trace.CBUSTrace = false;

            try
            {
                CheckCSM(mgr);

	            foreach (ModuleBase m in mgr.modules)
		            if (m is CBUSModule) 
			            AddModule((CBUSModule)m);

	            foreach (FunctionalBlock fb in mgr.Fblocks.AllBlocks)
	                if (fb is CBUSFunctionalBlock) 
				        AddCBUSBlock((CBUSFunctionalBlock)fb);

	            CheckCBUSAddresses();
            }
            finally
            {
                HWDebugging.Trace.CBUSTrace = oldTrace;
            }
        }
        
        public void AddModule(CBUSModule m)
        {
            foreach (CBUSStation st in m.CBUS_Stations.Values)
            {
                AddCBUSStation( m.Name, st );
            }
        }

        public void AddCBUSStation(string moduleName, CBUSStation st) 
        {
            // The first station seen at an address wins; a later station with the same address,
            // even in another module, gets no row.
            if (adr2Stations.Contains(CbusTranslation.IntToAdr(st.StationAddress))) return;

            CBUSRow row = new CBUSRow();
            row.DiagResult = CBUSDiagResult.OK;

            row.Addr = CbusTranslation.IntToAdr(st.StationAddress);
            row.ModuleID = moduleName;
            // Converts through the string form; Enum.Parse accepts a member name or numeric text
            // and throws otherwise.
            row.CBUSTypeDefined = (CBUS_ID)Enum.Parse(typeof(CBUS_ID), st.CBUS_ID.ToString());
            row.FirmwareVerDefined  = st.FIRMWARE_VER;
            // The defined serial number is taken from the station's parent, not from the station.
            row.SNDefined = st.parent.serialNumber;

            // test for physical presence of the station
            int detectedTypeId = 0;
            bool detectedTypeId_ok = st.Probe(ref detectedTypeId);
            if (!detectedTypeId_ok) 
            {
                // A station that does not answer is recorded as NotFound and skips the remaining
                // checks.
                row.DiagResult = CBUSDiagResult.NotFound;
                AddRow(row);
                return;
            } 
            row.CBUSTypeFound  = (CBUS_ID)detectedTypeId;
            if (row.CBUSTypeFound != row.CBUSTypeDefined) row.DiagResult = CBUSDiagResult.MismatchID;
            row.FirmwareVerFound = st.GetVER();
            row.SNFound = st.GetSN();
            // Firmware and serial checks run after the type check and do not replace MismatchID.
            if (row.DiagResult == CBUSDiagResult.OK && (row.SNFound != row.SNDefined || row.FirmwareVerFound != row.FirmwareVerDefined))
                row.DiagResult = CBUSDiagResult.MinorMismatch;
            AddRow(row);
        }

        private void AddRow(CBUSRow r)
        {
            // Hashtable.Add throws on a duplicate key, so callers check Contains first.
            adr2Stations.Add(r.Addr, r);
            seq.Add(r);
        }

        public void AddCBUSBlock(CBUSFunctionalBlock fb) 
        {
    		// Blocks whose address has no row are ignored, so this must run after AddModule has
    		// added the stations.
    		CBUS_A addr = CbusTranslation.IntToAdr(fb.Station.StationAddress);
            if (! adr2Stations.Contains(addr)) return;
            CBUSRow row = (CBUSRow)adr2Stations[addr];
            row.FBName = fb.name();
            row.Enabled = fb.FBlockEnabled;
            row.Role = fb.Role;
        }

        public void CheckCBUSAddresses() 
        {
            // Every CBUS_A value except UNKNOWN and the configured addresses is probed through a
            // temporary station with no module; only addresses that answer get a row, marked
            // Unknown.
            foreach (CBUS_A addr in Enum.GetValues(typeof(CBUS_A))) 
            {
                if (addr == CBUS_A.UNKNOWN) continue;
                if (adr2Stations.Contains(addr)) continue;
                int cbusid = 0;
                CBUSStation Station = new CBUSStation((CBUSModule)null);
                Station.StationName = "Unknown";
                Station.StationAddress = (int)addr;
                bool found = Station.Probe(ref cbusid);
                if (found) 
                {
                    CBUSRow r = new CBUSRow();
                    r.Addr = addr;
                    r.DiagResult = CBUSDiagResult.Unknown;
                    // The numeric id goes through its string form, so Enum.Parse yields a value
                    // even when no CBUS_ID member is defined for it.
                    r.CBUSTypeFound = (CBUS_ID)Enum.Parse(typeof(CBUS_ID), cbusid.ToString());
                    r.FirmwareVerFound = Station.GetVER();
                    r.SNFound = Station.GetSN();
                    AddRow(r);
                }
            }
        }

        /// <summary>
        /// Returns null for an address with no row, as Hashtable does for a missing key.
        /// </summary>
        public CBUSRow this [CBUS_A adr]
        {
            get { return (CBUSRow) adr2Stations[adr]; }
        }

        public CBUSRow[] GetResult()
        {
            // Sorts the stored list in place, so the order also persists for later calls.
            seq.Sort(this);
            return (CBUSRow[])seq.ToArray(typeof(CBUSRow));
        }

        /// <summary>
        /// Rows with a module name come first, ordered by name and then address; rows without one
        /// follow, ordered by address. Example: ("B",1), (null,2), ("A",5) sort to A5, B1, null2.
        /// Non-row objects compare as equal.
        /// </summary>
        public int Compare(object x, object y) 
        {
            if( !(x is CBUSRow) || !(y is CBUSRow)) 
                return 0;

            CBUSRow c1 = (CBUSRow) x;
            CBUSRow c2 = (CBUSRow) y;
            if (c2.ModuleID == null) {
                    if (c1.ModuleID != null) return -1;
                    return c1.Addr.CompareTo(c2.Addr);
            }
            if (c1.ModuleID == null) return 1;
            int cmp = c1.ModuleID.CompareTo(c2.ModuleID);
            if (cmp != 0) return cmp;
            return c1.Addr.CompareTo(c2.Addr);
        }
    }
}
