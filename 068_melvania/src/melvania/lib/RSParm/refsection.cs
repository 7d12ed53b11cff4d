/*
 * Represents a reference to another section by name and path, optionally with a GUID and a role.
 * It converts to and from a REF element whose TO and NAME attributes hold the path and name and
 * whose text holds the GUID.
 */
using System;
using System.Xml;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// Reference to another section
	/// </summary>
	public class RefSection: IRefSection
	{
		string m_name;
		string m_path;

		public VParams.SectionRole Role;
		public Guid guid = Guid.Empty;

		public RefSection()
		{
		}

		public RefSection(string name, string path)
		{
			m_name = name;
			m_path = path;
		}
		
		public string Name
		{
			get {return m_name;}
		}

		public string Path
		{
			get {return m_path;}
		}

#region XML Serialization/Deserialization

		public void FromXml (XmlElement xpe)
		{
			m_name = xpe.GetAttribute("NAME");
			m_path = xpe.GetAttribute("TO");
			// The element text is the GUID, and new Guid throws FormatException on malformed text.
			string s = xpe.InnerText;
			if (s != null && s != "")
				guid = new Guid(s);
			string r = xpe.GetAttribute("role");
			// The role defaults to Optional; the parse ignores case and throws ArgumentException
			// for an unknown name.
			Role = VParams.SectionRole.Optional;
			if (r != null && r != "")
				Role = (VParams.SectionRole)Enum.Parse(typeof(VParams.SectionRole), r, true);
		}

		public void FromXmlString (string str, out string error)
		{
			// Errors go into error instead of being thrown, and null means success. A failure
			// inside FromXml can leave the name and path already set.
			error = null;
			XmlDocument xd = new XmlDocument();
			try
			{
				xd.LoadXml(str);
			}
			catch (System.Xml.XmlException xe)
			{
				error = xe.Message;
				return;
			}

			try
			{
				FromXml (xd.DocumentElement);
			}
			catch (ApplicationException e)
			{
				error = e.Message;				
			}
			catch (FormatException e)
			{
				error = e.Message;
			}
			catch (ArgumentException e)
			{
				error = e.Message;
			}
		}

		public XmlElement ToXml (XmlDocument xd)
		{
			XmlElement ne = xd.CreateElement("REF");

			ne.SetAttribute("TO", Path);
			ne.SetAttribute("NAME", Name);
			// Optional is left out because FromXml restores it as the default.
			if (Role != VParams.SectionRole.Optional)
				ne.SetAttribute("role", Role.ToString());

			if (!guid.Equals(Guid.Empty))
			{
				XmlText xt = xd.CreateTextNode(guid.ToString("D"));
				ne.AppendChild(xt);
			}
			return ne;
		}

		public string ToXmlString()
		{
			XmlDocument xd = new XmlDocument();
			XmlElement ne = ToXml(xd);
			return VParams.ToXmlString(xd, ne);
		}

#endregion XML Serialization/Deserialization
	}
}
