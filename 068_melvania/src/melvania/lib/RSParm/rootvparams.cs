/*
 * Root of a parameter tree: every constructor points m_root at the object itself, Load remembers
 * the file path, and FromXml also reads the last-update history element.
 */
using System;
using System.Xml;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// Root parameter object, bound to the file it was loaded from.
	/// </summary>
	public class RootVParams: VParams, IRootVParams
	{

		protected string	m_FilePath;

		//история изменений
		public HistoryLine lastUpdateLine;
		public VParams lastUpdateSection;

		public HistoryLine LastUpdateLine
		{ get {return lastUpdateLine;} }
		public IVParams LastUpdateSection
		{ get {return lastUpdateSection;} }

		public RootVParams() {m_root = this;}
		public RootVParams(string name, Guid guid, string _id) : base(name, guid, _id)
		{m_root = this;}
		public RootVParams(VParams pars, string _id) : base(pars, _id)
		{m_root = this;}

		public override XmlElement ToXml (XmlDocument xd)
		{
			return ToXml(xd, true);
		}

		public override string Load(string filename, bool readUnknown)
		{
			string errStr = base.Load(filename, readUnknown);
			// The path is stored after the base load even when that load returns an error string.
			m_FilePath = filename;
			return errStr;
		}

		public string FilePath {get{return m_FilePath;}}

		public override void FromXml(XmlElement xe, bool readUnknown)
		{
			base.FromXml(xe, readUnknown);
			// GetElementsByTagName searches all descendants, and only the first match is used.
			XmlNodeList hxlst = xe.GetElementsByTagName(strLastUpdate);
			if (hxlst.Count > 0)
				LastUpdateFromXml((XmlElement)hxlst[0]);
		}

		public void LastUpdateFromXml(XmlElement xe)
		{
			// Fills lastUpdateLine and lastUpdateSection through the out parameters of the base
			// helper.
			LastUpdateFromXml(xe, out lastUpdateLine, out lastUpdateSection);
		}
	}
}
