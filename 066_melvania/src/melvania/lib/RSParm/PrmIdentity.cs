/*
 * Identity record of a parameter ensemble, holding a GUID, an id, a format version string, a
 * description and two checksums, which are read from and written to attributes of an XML element.
 * PrmIdentity is a struct, so a caller that copies it changes only its copy. Validate stamps the
 * current assembly version and fresh checksums taken from a VParams and counts how often it ran.
 * Invalidate clears the id, which makes ToXml write nothing.
 */
using System;
using System.Xml;

namespace melvania.lib.RSParm
{
	public struct PrmIdentity
	{
		public const string cstrFormatID = "formatID";
		public const string cstrID = "HID";
		public const string cstrProductID = "product";
		public const string cstrGUID = "ID";
		public const string cstrCheckSum = "checkSum";
		public const string cstrRCheckSum = "r-checkSum";
		public const string cstrDescr = "Description";
		internal string m_FormatID;
		internal string m_id;
		internal string m_Description;
		internal Guid m_guid;   // ensemble ID
		internal int m_checksum; //param ensemble checksum
		internal int m_rchecksum;
		internal bool hasCheckSum;
		int validated;
		private CheckSum ch;

		/// <summary>
		/// GetAttribute returns an empty string for a missing attribute, so the GUID falls back to
		/// Guid.Empty and the checksum fields keep their previous values; a malformed GUID or
		/// number throws. The validation count is reset and hasCheckSum is left unchanged.
		/// </summary>
		public void FromXML(System.Xml.XmlElement xe)
		{
			validated = 0;
			string ss1 = xe.GetAttribute(cstrGUID);
			if (ss1 != null && ss1 != "")
			{
				m_guid = new Guid(ss1);
			}
			else
			{
				m_guid = Guid.Empty;
			}
			m_id = xe.GetAttribute(cstrID);
			string str_calcSum = xe.GetAttribute(cstrCheckSum);
			if (str_calcSum != null && str_calcSum != "")
				m_checksum = XmlConvert.ToInt32(str_calcSum);
			string str_rcalcSum = xe.GetAttribute(cstrRCheckSum);
			if (str_rcalcSum != null && str_rcalcSum != "")
				m_rchecksum = XmlConvert.ToInt32(str_rcalcSum);
			m_FormatID = xe.GetAttribute(cstrFormatID);
			m_Description = xe.GetAttribute(cstrDescr);
		}

		/// <summary>
		/// Reads the element first, then overwrites the format ID and both checksums with current
		/// values, so only the GUID, id and description come from the XML.
		/// </summary>
		public void Validate(XmlElement xe, VParams p)
		{
			FromXML(xe);
			m_FormatID = VersionSupport.Version;
			m_checksum = p.CheckSum();
			m_rchecksum = p.CheckRSum();
			++validated;
		}
		public void Validate(string id, VParams p)
		{
			m_FormatID = VersionSupport.Version;
			m_id = id;
			m_guid = p.Guid;
			m_checksum= p.CheckSum();
			m_rchecksum = p.CheckRSum();
			++validated;
		}

		public int ValidateCount { get { return validated; } }

		/// <summary>
		/// Attributes are set only when an id is present. The checksum pair is written only after
		/// SetCheckSum has set hasCheckSum, which neither Validate overload does.
		/// </summary>
		public XmlElement ToXml(XmlElement el)
		{
			if (m_id == null) return el;
			el.SetAttribute(cstrFormatID, m_FormatID);
			if (!m_guid.Equals(Guid.Empty))
			{
				el.SetAttribute(cstrGUID, m_guid.ToString());
			}
			el.SetAttribute(cstrID, m_id);
			if (hasCheckSum)
			{
				el.SetAttribute("checkSum", XmlConvert.ToString(m_checksum));
				el.SetAttribute("r-checkSum", XmlConvert.ToString(m_rchecksum));
			}
			return el;
		}

		public void Invalidate()
		{
			m_id = null;
			validated = 0;
		}

		public bool HasCheckSum { get { return hasCheckSum; } }

		public int CheckSum { get { return m_checksum; } }
		public int CheckRSum { get { return m_rchecksum; } }

		/// <summary>
		/// Folds in the GUID text, then the id, the format ID and the description, skipping nulls.
		/// The order changes the result because each step multiplies the running value. The result
		/// is also kept in the ch field.
		/// </summary>
		public CheckSum GetCheckSum()
		{
			ch = new CheckSum();
			ch.Inc(m_guid.ToString());
			if (m_id != null)
			{
				ch.Inc(m_id);
			}
			if (m_FormatID != null)
			{
				ch.Inc(m_FormatID);
			}
			if (m_Description != null)
			{
				ch.Inc(m_Description);
			}
			return ch;
		}

		public void SetCheckSum(int leafSum, int recSum)
		{
			hasCheckSum = true;
			m_checksum = leafSum;
			m_rchecksum = recSum;
		}
	}

	/// <summary>
	/// Running hash: each input multiplies the value by 66307 and adds the new number or character
	/// code. Example from 0: Inc("ab") gives 97, then 97*66307+98 = 6431877.
	/// </summary>
	public class CheckSum
	{
		private int v = 0;
		public CheckSum() { }
		public int Value { get { return v; } }
		const int c = 66307;
		public void Inc(int n1)
		{
			v = v * c + n1;
		}
		public void Inc(string str)
		{
			string ss = str;
			for (int i = 0; i < ss.Length; i++)
			{
				char ss1 = ss[i];
				v = v * c + ss1;
			}
		}
	}


}
