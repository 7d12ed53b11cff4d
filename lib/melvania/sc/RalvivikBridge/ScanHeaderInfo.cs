/*
 * Collects scan header values as strings in a Hashtable exposed through Info: the version as
 * given, densities and angles formatted by InvDouble with two and three decimals, and a ScanAreas
 * string from SphericalAreas when areas are supplied.
 */
using System.Collections;
using norlania.lib.math.scan;
using melvania.lib.Gen;

namespace melvania.sc.RalvivikBridge
{
	public class ScanHeaderInfo
	{
		/// <summary>
		/// Entries go in with Hashtable.Add, which throws on a repeated key, so each key can be
		/// added only once per instance.
		/// </summary>
		private Hashtable m_ht = new Hashtable();

		public ScanHeaderInfo(string AppVersion, double HDens, double VDens, double LeftAngle, double RightAngle)
		{
			m_ht.Add("AppVersion",AppVersion);
			m_ht.Add("HDens",norlania.lib.math.InvDouble.toString(HDens,"F2"));
			m_ht.Add("VDens",norlania.lib.math.InvDouble.toString(VDens,"F2"));
			m_ht.Add("LeftAngle",norlania.lib.math.InvDouble.toString(LeftAngle,"F3"));
			m_ht.Add("RightAngle",norlania.lib.math.InvDouble.toString(RightAngle,"F3"));
            
		}

        public ScanHeaderInfo(string AppVersion, double HDens, double VDens, double LeftAngle, double RightAngle, double[][] Areas)
            : this(AppVersion, HDens, VDens, LeftAngle, RightAngle)
        {
            // A null Areas leaves the ScanAreas key out altogether.
            if (Areas != null)
            {
                m_ht.Add("ScanAreas", GetAreasString(Areas));
            }
        }
        public Hashtable Info
        {
            get { return m_ht; }
        }
        private string GetAreasString(double[][] ar)
        {
            string s = norlania.lib.math.SphericalAreas.ToString(ar, "F3");
            // Every conversion also writes the areas string to the environment log.
            Env.WriteLine(string.Format("SaveAreas {0}", s));
            return s;
        }

    }

    /// <summary>
    /// The base table, seen through Info, also gets the fixed ScanAreas entry; this class fills its own
    /// private table, which hides the base one.
    /// </summary>
    public class OEMScanHeaderInfo : ScanHeaderInfo
    {
        private Hashtable m_ht = new Hashtable();
        public OEMScanHeaderInfo(string AppVersion, double HDens, double VDens, double LeftAngle, double RightAngle)
            : base(AppVersion, HDens, VDens, LeftAngle, RightAngle)
        {
            m_ht.Add("AppVersion", AppVersion);
            m_ht.Add("HDens", norlania.lib.math.InvDouble.toString(HDens, "F2"));
            m_ht.Add("VDens", norlania.lib.math.InvDouble.toString(VDens, "F2"));
            m_ht.Add("LeftAngle", norlania.lib.math.InvDouble.toString(LeftAngle, "F3"));
            m_ht.Add("RightAngle", norlania.lib.math.InvDouble.toString(RightAngle, "F3"));
            m_ht.Add("ScanAreas", GetAreasString()); // OEM area
            // Adding to Info succeeds because the five-argument base constructor never adds
            // ScanAreas; the fixed string ignores any real area data.
            Info.Add("ScanAreas", GetAreasString()); // OEM area
        }
        private string GetAreasString()
        {
            string s = "-2520,2520,45,315";
            return s;
        }

    }
}
