/*
 * Makes a VParams the root of its own tree: every constructor points m_root at the object itself.
 * Load and FromXml extend the base loading by recording the file path and the last-update history
 * line and section found in the XML.
 */
using System;
using System.Xml;

namespace melvania.lib.RSParm
{
	public class RootVParams: VParams, IRootVParams
	{
		public RootVParams()
		{
			m_root = this;
		}
		public RootVParams(string name, Guid guid, string _id): base(name, guid, _id)
		{
			m_root = this;
		}
		public RootVParams(VParams pars, string _id): base(pars, _id)
		{
			m_root = this;
		}
		public override XmlElement ToXml(XmlDocument xd)
		{
			return ToXml(xd, true);
		}
		public override string Load(string filename, bool readUnknown)
		{
			// The path is stored only after the base Load returns, so a Load that throws leaves
			// the earlier FilePath.
			string s = base.Load (filename, readUnknown);
			m_FilePath = filename;
			return s;
		}
		public string FilePath { get {return m_FilePath;} }
		protected string	m_FilePath;

		public HistoryLine lastUpdateLine;
		public VParams lastUpdateSection;
		public override void FromXml(XmlElement xe, bool readUnknown)
		{
			base.FromXml(xe, readUnknown);
			// GetElementsByTagName searches all descendants, not just direct children, and only
			// the first match is read.
			XmlNodeList xnl = xe.GetElementsByTagName(strLastUpdate);
			if(xnl.Count > 0)
			{
				LastUpdateFromXml((System.Xml.XmlElement) xnl[0]);
			}
		}
		public HistoryLine LastUpdateLine { get {return lastUpdateLine;} }
		public IVParams LastUpdateSection { get {return lastUpdateSection;} }

		public void LastUpdateFromXml(System.Xml.XmlElement xe)
		{
			LastUpdateFromXml(xe, out lastUpdateLine, out lastUpdateSection);
		}
	}
}
