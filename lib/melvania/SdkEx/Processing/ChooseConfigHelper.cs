/*
 * Holds the configuration keys and display names taken from an IPrvContentS provider, tracks the
 * current key, and maps between keys, display names and groups. ConfigFromFile may set the current
 * key before Load runs, and Load keeps that choice. Load fills two parallel arrays from ConfigsEx
 * and keeps the provider's Groups table. Every lookup except Config and ConfigFromFile reads state
 * that Load sets, so Load must be called first.
 */
using System.Collections;
using System.Collections.Generic;
using melvania.lib.RelPRV;
using melvania.processing.mflib.helper;

namespace melvania.SdkEx.Processing
{
    public class ChooseConfigHelper
    {
        /// <summary>
        /// The provider passed to Load; GetDefaultConfigName reads through it, so it stays null
        /// until Load runs.
        /// </summary>
        private IPrvContentS m_vcfgs;
        /// <summary>
        /// Current configuration key; ConfigFromFile and the Config and ConfigName setters write
        /// it, and Load only fills it when it is still null.
        /// </summary>
        private string m_CfgCurr;
        /// <summary>
        /// Keys, in ConfigsEx enumeration order; m_CfgsNames[i] is the display name for
        /// m_CfgsFull[i].
        /// </summary>
        private string[] m_CfgsFull;
        private string[] m_CfgsNames;
        /// <summary>
        /// Maps a group name to a string[] of configuration keys, as cast in KeysForGroup and
        /// Key2Group.
        /// </summary>
        private Hashtable m_groups;

        /// <summary>
        /// Stores the helper's result even when it is null, which clears any earlier choice and
        /// lets a later Load pick a default.
        /// </summary>
        public ConfigStatus ConfigFromFile(string filename)
        {
            m_CfgCurr = MFHelper.ConfigFromFile(filename);
            if (m_CfgCurr != null)
                return ConfigStatus.FoundSingle;
            return ConfigStatus.NotFound;
        }
        public void Load(IPrvContentS configurations)
        {
            m_vcfgs = configurations;
            List<string> ckey = new List<string>();
            List<string> cname = new List<string>();
            // The null check only takes effect on the first entry, because that entry sets
            // m_CfgCurr. For example, with ConfigsEx {"a":"Alpha","b":"Beta"} and an empty
            // provider Config, the current key becomes "a". If ConfigsEx is empty, m_CfgCurr stays
            // as it was.
            foreach (DictionaryEntry de in m_vcfgs.ConfigsEx)
            {
                if (m_CfgCurr == null)
                {
                    if (m_vcfgs.Config != null && m_vcfgs.Config != "")
                        m_CfgCurr = m_vcfgs.Config;
                    else
                        m_CfgCurr = (string)de.Key;
                }
                ckey.Add((string)de.Key);
                cname.Add((string)de.Value);
            }
            m_CfgsFull = ckey.ToArray();
            m_CfgsNames = cname.ToArray();

            m_groups = configurations.Groups;
        }
        public string GetDefaultConfigName()
        {
            return m_vcfgs.DefaultConfigName;
        }
        /// <summary>
        /// A null group returns the group names rather than keys. For a group missing from the
        /// Hashtable, the indexer gives null, so the result is null.
        /// </summary>
        public string[] KeysForGroup(string gr)
        {
            if (gr == null)
                return Groups();
            return (string[])m_groups[gr];
        }
        public string[] Groups()
        {
            List<string> list = new List<string>();
            foreach (string s in m_groups.Keys)
                list.Add(s);
            return list.ToArray();
        }
        /// <summary>
        /// Despite the parameter name, this takes a configuration key. It returns the first group
        /// in enumeration order whose key list contains it, or null when no group does.
        /// </summary>
        public string Key2Group(string gr)
        {
            foreach (DictionaryEntry de in m_groups)
            {
                string[] list = (string[])de.Value;
                foreach (string s in list)
                    if (s== gr)
                        return (string)de.Key;
            }
            return null;
        }
        public string Config
        {
            get
            {
                return m_CfgCurr;
            }
            set
            {
                m_CfgCurr = value;
            }
        }
        /// <summary>
        /// Linear scan over the parallel arrays; the first matching key wins, and an unknown key
        /// gives null.
        /// </summary>
        public string Key2Name(string key)
        {
            for (int i = 0; i < m_CfgsFull.Length; ++i)
                if (key == m_CfgsFull[i])
                    return m_CfgsNames[i];
            return null;
        }
        public string ConfigName
        {
            get
            {
                return Key2Name(this.m_CfgCurr);
            }
            // Matches by display name and stores the key at the same index. With duplicate names,
            // the first match is used; an unknown name leaves the current key unchanged.
            set
            {
                for (int i = 0; i < m_CfgsNames.Length; ++i)
                    if (value == m_CfgsNames[i])
                    {
                        m_CfgCurr = m_CfgsFull[i];
                        return;
                    }
            }
        }
        public string[] GetConfigList()
        {
            return m_CfgsFull;
        }
        public string[] GetConfigNamesList()
        {
            return m_CfgsNames;
        }
    }
}
