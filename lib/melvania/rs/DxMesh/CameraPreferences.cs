/*
 * Camera preferences stored in a file whose path is the name passed to the constructor, which also
 * adds a DxCamera subsection. Load reads that file into the parameter tree only when it exists,
 * returning false otherwise.
 */
using System.Xml.XPath;
using System.IO;
using System.Windows.Forms;
using melvania.lib.Winc;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for CameraPreferences.
	/// </summary>
	public class CameraPreferences : Preferences
	{
		private string m_Name;
		public CameraPreferences(string name)
			:base(typeof(CameraPreferences), "PrefDescr.xml")
		{
			m_Name = name;
			m_spars.SubSections.NAdd("DxCamera", (string)null);
		}

		public bool Load()
		{
			if (File.Exists(PreferencesFilePath))
			{
				melvania.lib.RSParm.RootVParams rsp = new melvania.lib.RSParm.RootVParams();
				rsp.Load(PreferencesFilePath);
				m_spars.Add(rsp);
				return true;
			}
			return false;
		}
		public override string PreferencesFilePath
		{
			get
			{
				return(m_Name);
			}
		}
	}
}
