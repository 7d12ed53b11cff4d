using System;
using System.Collections;
using System.Xml;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// Signed parameters: a VParams whose identity is set by a signer (Signature) and which keeps
	/// the history of its identities. The history is written as a HISTORY element of LI lines
	/// (attribute HID, text comment) and read back from it.
	/// </summary>
	public class SVParams: VParams, ISVParams
	{
		ArrayList m_history = new ArrayList();

		public SVParams() {}
		public SVParams(VParams root): base(root) {}
		/// <summary>
		/// Copy of pars with the identity of _id (see the VParams clone constructor) and its history.
		/// </summary>
		public SVParams(VParams pars, string _id): base(pars, _id)
		{
			ISVParams sv = pars as ISVParams;
			if (sv != null)
				m_history.AddRange(sv.History);
		}
		public override VParams NewInstance() {
			return new SVParams(m_root);
		}
		public override object Clone() { return new SVParams(this, ID); }

		/// <summary>
		/// Signs the present contents: the set counts as unchanged afterwards, so saving keeps the
		/// new identity (Unchanged drops the identity of a set changed since it was signed).
		/// </summary>
		public void SetIdentity(Guid guid, string hid, string comment)
		{
			m_identity.m_FormatID = VersionSupport.Version;
			m_identity.m_guid = guid;
			m_identity.m_id = hid;
			AddHistory(hid, comment);
			m_changed = false;
		}
		public void SetIdentity(string hid, string comment)
		{
			SetIdentity(Guid, hid, comment);
		}
		public void AddHistory(string hid, string comment)
		{
			HistoryLine hl = new HistoryLine();
			hl.hid = hid;
			hl.comment = comment;
			m_history.Add(hl);
		}
		public HistoryLine[] History {
			get { return (HistoryLine[])m_history.ToArray(typeof(HistoryLine)); }
		}
		public void SetDescription(string descr)
		{
			m_identity.m_Description = descr;
		}
		/// <summary>
		/// Adds the values, sections and references of prm and records the merge as a history
		/// line with the signer's id.
		/// </summary>
		public void MergeParams(ISVParams prm, object sign, string comment)
		{
			Add(prm);
			AddHistory(Convert.ToString(sign), comment);
		}
		/// <summary>
		/// A signed copy of the section at path, or null when there is none.
		/// </summary>
		public ISVParams ExtractSection(string path)
		{
			VParams sect = GetSection(path, true) as VParams;
			if (sect == null)
				return null;
			return new SVParams(sect, sect.ID);
		}

		public override void FromXml(XmlElement xe, bool readUnknown)
		{
			base.FromXml(xe, readUnknown);
			foreach (XmlNode nd in xe.ChildNodes) {
				XmlElement x = nd as XmlElement;
				if (x == null || x.LocalName != strHistory)
					continue;
				foreach (XmlNode li in x.ChildNodes) {
					if (li is XmlElement && li.LocalName == strHistoryLine)
						m_history.Add(HistoryLineFromXml((XmlElement)li));
				}
			}
		}
		public override XmlElement ToXml(XmlDocument xd, bool root)
		{
			XmlElement xe = base.ToXml(xd, root);
			if (m_history.Count > 0) {
				XmlElement xh = xd.CreateElement(strHistory);
				foreach (HistoryLine hl in m_history) {
					XmlElement li = xd.CreateElement(strHistoryLine);
					if (hl.hid != null)
						li.SetAttribute("HID", hl.hid);
					li.AppendChild(xd.CreateTextNode(hl.comment == null ? "" : hl.comment));
					xh.AppendChild(li);
				}
				xe.AppendChild(xh);
			}
			return xe;
		}
	}
}
