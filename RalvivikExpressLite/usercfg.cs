/*
 * Keeps a list of named configurations in memory, each mapped to two files in one directory: a
 * filters file and a prefs file. Names are added without duplicates, resolved to file paths on
 * request, and deleted together with their files. The object itself, including the directory and
 * the name list, is saved to and loaded from XML through a helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using melvania.lib.Gen;
using melvania.lib.Layers;

namespace RalvivikExpressLite
{
    [Serializable]
    public class UserCfg
    {
        string m_dir;            // holds directory of configuration and preferences
        public string Directory { get { return m_dir; } set { m_dir = value; } }

        ArrayList m_keys = new ArrayList(); // collection of configuration and preference names

        public UserCfg()
        {
        }

        /// <summary>
        /// Creates the directory when it is absent; if the check or the creation throws, the error
        /// is only logged and m_dir stays unset.
        /// </summary>
        public UserCfg(string _dir)
        {
            try
            {
                if (!System.IO.Directory.Exists(_dir))
                {
                    System.IO.Directory.CreateDirectory(_dir);
                }
                m_dir = _dir;
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }
        public ArrayList Configurations { set { m_keys = value; } get { return m_keys; } }

        /// <summary>
        /// Linear search with ordinal string equality, so matching is case-sensitive.
        /// </summary>
        public bool HasCfg(string name)
        {
            foreach (string s in m_keys)
            {
                if (s == name)
                    return true;
            }
 
            return false;
        }

        /// <summary>
        /// Only the name is stored; no file is created here.
        /// </summary>
        public bool AddCfg(string name)
        {
            if(HasCfg(name))
                return false;
            m_keys.Add(name);
            return true;
        }

        /// <summary>
        /// Each deletion has its own try block, so a failure on the filters file is logged and the
        /// prefs file is still attempted; the name is removed and true returned even if a deletion
        /// failed.
        /// </summary>
        public bool DelCfg(string name)
        {
            if (!HasCfg(name))
                return false;
            string [] cfg = GetCfg(name);
            try
            {
                if (File.Exists(cfg[0]))
                    File.Delete(cfg[0]);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
            try
            {
                if (File.Exists(cfg[1]))
                    File.Delete(cfg[1]);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
            m_keys.Remove(name);
            
            return true;
        }

        public string[] GetCfg(string name)
        {
            int indx = m_keys.IndexOf(name);
            if (indx < 0)
                return null;
            // Example: directory "C:\cfg" and name "a" give "C:\cfg\a_filters" at index 0 and
            // "C:\cfg\a_prefs" at index 1, the order DelCfg relies on.
            return new string [] { Path.Combine(m_dir, name+"_filters"), Path.Combine(m_dir, name +"_prefs") };
        }

        public bool SerializeXml(string fn)
        {
            return XmlClassHelper.XMLSave(this, GetType(), fn);
        }

        public static UserCfg DeSerializeXml(string fn)
        {
            return (UserCfg)(XmlClassHelper.LoadXML(fn, typeof(UserCfg)));
        }
    }
}
