/*
 * Camera preferences kept in a file named by the constructor argument: the constructor adds a
 * "DxCamera" subsection, and Load appends that file's parameters to the inherited set when the
 * file exists.
 */
using System.IO;

using melvania.lib.Winc;

using melvania.lib.RSParm;


namespace melvania.rs.DxMesh
{
    public class CameraPreferences : Preferences
    {
        string m_Name;

        public CameraPreferences(string name)
            : base(typeof(CameraPreferences), "PrefDescr.xml")
        {
            m_Name = name;
            m_spars.SubSections.NAdd("DxCamera");
        }

        public bool Load()
        {
            if (File.Exists(PreferencesFilePath))
            {
                RootSVParams Newpars = new RootSVParams();

                Newpars.Load(PreferencesFilePath);
                m_spars.Add(Newpars);
                return true;
            }
            // A missing file adds nothing.
            return (false);
        }

        public override string PreferencesFilePath
        {
            get { return m_Name; }
        }

    }
    
}
