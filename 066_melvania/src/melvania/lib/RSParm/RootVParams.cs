/*
 * Top node of a parameter tree: each constructor makes the object its own root, Load remembers the
 * file path, and reading XML also picks up the first last-update element found anywhere below the
 * root.
 */
using System;
using System.Xml;

namespace melvania.lib.RSParm
{
	public class RootVParams : VParams, IRootVParams
	{
		protected string m_FilePath;
		public HistoryLine lastUpdateLine;
		public VParams lastUpdateSection;

		public HistoryLine LastUpdateLine { get { return lastUpdateLine; } }
		public IVParams LastUpdateSection { get { return lastUpdateSection; } }

		public RootVParams()
		{
			m_root = this;
		}
		public RootVParams(string name, Guid guid, string _id) : base(name, guid, _id) { m_root = this; }

		public RootVParams(VParams pars, string _id) : base(pars, _id) { m_root = this; }
		public override XmlElement ToXml(XmlDocument xd)
		{
			return ToXml(xd, true);
		}
		/// <summary>
		/// The path is stored only after the base load returns, so a load that throws leaves the
		/// earlier path in place.
		/// </summary>
		public override string Load(string filename, bool readUnknown)
		{
			string x = base.Load(filename, readUnknown);
			m_FilePath = filename;
			return x;
		}
		public string FilePath { get { return m_FilePath; } }
		public override void FromXml(XmlElement xe, bool readUnknown)
		{
			base.FromXml(xe, readUnknown);
			// GetElementsByTagName searches all descendants, not just direct children.
			XmlNodeList xnl = xe.GetElementsByTagName(strLastUpdate);
			if (xnl.Count > 0) {
				LastUpdateFromXml((XmlElement)xnl[0]);
			}
		}
		public void LastUpdateFromXml(XmlElement xe)
		{
			LastUpdateFromXml(xe,out lastUpdateLine,out lastUpdateSection);
		}
	}	
}
