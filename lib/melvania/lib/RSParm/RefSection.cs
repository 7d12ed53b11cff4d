using System;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// VParams containing IRefSection-materialized section references.
	/// these sections are inside the object's tree (no roots).
	/// Minimal interface, no implementation.
	/// </summary>
	/// <summary>
	/// class supporting unknown types when uploading libraries
	/// </summary>
	public class RefSection: IRefSection
	{
		public RefSection()
		{
		}
		public RefSection(string name, string path)
		{
			m_name = name;
			m_path = path;
		}
		public string Name { get {return m_name;}}
		public string Path { get {return m_path;}}
		public void FromXml(System.Xml.XmlElement xpe)
		{
			m_name = xpe.GetAttribute("NAME");
			m_path = xpe.GetAttribute("TO");
			string s = xpe.InnerText;
			// The element text is parsed as a GUID, and malformed text throws FormatException.
			if(s != null && s != "")
				guid = new Guid(s);
			s = xpe.GetAttribute("role");
			// Role defaults to Optional when the attribute is absent. Parsing is case-insensitive,
			// and an unknown name throws ArgumentException.
			Role = VParams.SectionRole.Optional;
			if(s != null && s != "")
				Role = (VParams.SectionRole) Enum.Parse(typeof(VParams.SectionRole), s, true);
		}
		public void FromXmlString(string str, out string error)
		{
			error = null;
			System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
			try
			{
				xd.LoadXml(str);
			}
			catch(System.Xml.XmlException ex)
			{
				error = ex.Message;
				return;
			}
			try
			{
				FromXml(xd.DocumentElement);
			}
			catch(ApplicationException e)
			{
				error = e.Message;
			}
			catch(FormatException e)
			{
				error = e.Message;
			}
			catch(ArgumentException e)
			{
				error = e.Message;
			}
		}
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xd)
		{
			System.Xml.XmlElement xpe = xd.CreateElement("REF");
			xpe.SetAttribute("TO", Path);
			xpe.SetAttribute("NAME", Name);
			// An empty GUID writes no text. Role is written unless it is the default Optional.
			if(!guid.Equals(Guid.Empty))
			{
				System.Xml.XmlText xu = xd.CreateTextNode(guid.ToString("D"));
				xpe.AppendChild(xu);
			}
			if(Role != VParams.SectionRole.Optional)
				xpe.SetAttribute("role", Role.ToString());
			return xpe;
		}
		public string ToXmlString()
		{
			System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
			System.Xml.XmlElement xe = ToXml(xd);
			return VParams.ToXmlString(xd, xe);
		}
		string m_name;
		string m_path;
		public VParams.SectionRole Role;
		public Guid					guid;
	}
}
