/*
 * Named reference to a section by path, stored as a REF element whose TO and NAME attributes hold
 * the path and name, whose inner text holds an optional GUID, and whose role attribute holds a
 * role other than the default. FromXml and ToXml mirror each other: an empty GUID and the Optional
 * role are left out on write and restored as defaults on read.
 */
using System;
using System.Xml;

namespace melvania.lib.RSParm
{
	public class RefSection : IRefSection
	{
		string m_name;
		string m_path;
		public VParams.SectionRole Role;
		public Guid guid;
		public RefSection() { }
		public RefSection(string name, string path)
		{
			m_name = name;
			m_path = path;
		}
		#region IParamRef Members
		public string Name { get { return m_name; } }

		public string Path { get { return m_path; } }

		/// <summary>
		/// Enum.Parse matches the role case-insensitively. The guid field is assigned only when
		/// inner text exists, so a reused object keeps its earlier GUID.
		/// </summary>
		public void FromXml(XmlElement xpe)
		{
			m_name = xpe.GetAttribute("NAME");
			m_path = xpe.GetAttribute("TO");
			string taggi = xpe.InnerText;
			if (taggi!=null && taggi!="")
			{
				guid= new Guid(taggi);
			}
			string roleparam = xpe.GetAttribute("role");
			Role = VParams.SectionRole.Optional;
			if (roleparam != null && roleparam != "" )
			{
				Role = (VParams.SectionRole)
						Enum.Parse(typeof(VParams.SectionRole),roleparam,true);

			}
		}

		/// <summary>
		/// XmlException and ApplicationException failures come back through error instead of being
		/// thrown; other exception types are not caught here.
		/// </summary>
		public void FromXmlString(string str, out string error)
		{
			error = null;
			XmlDocument xd = new System.Xml.XmlDocument();
			try
			{
				xd.LoadXml(str);
			}
			catch (XmlException e)
			{
				error = e.Message;
				return;
			}
			try
			{
				FromXml(xd.DocumentElement);
			}
			catch (ApplicationException e)
			{
				error = e.Message;
			}

		}

		public XmlElement ToXml(XmlDocument xd)
		{
			XmlElement xpe = xd.CreateElement("REF");
			xpe.SetAttribute("TO", Path);
			xpe.SetAttribute("NAME", Name);
			if (!guid.Equals(Guid.Empty)) {
				XmlText xt = xd.CreateTextNode(guid.ToString("D"));
				xpe.AppendChild(xt);
			}
			if (Role != VParams.SectionRole.Optional)
			{
				xpe.SetAttribute("role", Role.ToString());
			}
			return xpe;
		}

		public string ToXmlString()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement ss = ToXml(doc);
			string strr = VParams.ToXmlString(doc, ss);
			return strr;
		}
		#endregion
	}

}
