/*
 * Keeps a directory and a list of configuration names, each mapped to a file named "<name>_params"
 * inside that directory. Names are unique by exact, case-sensitive comparison, and deleting a name
 * also tries to delete its file.
 */
using System;
using System.Collections;
using System.IO;

namespace QuabeVel
{
    [Serializable]
	public class UserCfg
	{
        private string m_dir;
        public string Directory
        {
            get { return m_dir; }
            set { m_dir = value; }
        }
        private ArrayList m_keys = new ArrayList();

        public UserCfg()
        {
            
        }

        /// <summary>
        /// Creates the directory if needed; if that fails, the error and stack trace go to tw and
        /// Directory stays null.
        /// </summary>
        public UserCfg(string _dir, TextWriter tw)
        {
            try
            {
                if (!System.IO.Directory.Exists(_dir))
                    System.IO.Directory.CreateDirectory(_dir);
                m_dir = _dir;
            }
            catch (Exception e)
            {
                tw.WriteLine(e.Message);
                tw.WriteLine(e.StackTrace);
            }
        }

	    public ArrayList Configurations
	    {
            get { return m_keys; }
            set { m_keys = value; }
	    }

        public bool HasCfg(string name)
        {
            foreach (string key in m_keys)
                if (key == name)
                    return true;
            return false;
        }

        /// <summary>
        /// A name already present is rejected with false and the list is left unchanged.
        /// </summary>
        public bool AddCfg(string name)
        {
            if (HasCfg(name))
                return false;

            m_keys.Add(name);
            return true;
        }

        public bool DelCfg(string name)
        {
            if (!HasCfg(name))
                return false;
            string fname = GetCfg(name);
            // A missing file or a failed delete is ignored, so the name is still removed and true
            // returned.
            try
            {
                if (File.Exists(fname))
                    File.Delete(fname);
            }
            catch
            {
            }
            m_keys.Remove(name);
            return true;
        }

        public string GetCfg(string name)
        {
            int index = m_keys.IndexOf(name);
            if (index < 0) 
                return null;
            // For example, directory "cfg" and name "a" give "cfg\a_params" on Windows; an
            // unregistered name returns null above.
            return Path.Combine(m_dir, name + "_params");
        }
	}
}
