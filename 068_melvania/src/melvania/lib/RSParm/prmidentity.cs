/*
 * Holds the identity header of a parameter set (format ID, string ID, GUID, description and two
 * checksums) and reads and writes it as attributes of an XML element. FromXML loads the fields,
 * and either Validate overload then stamps the current format version and takes both checksums
 * from a VParams, counting its calls in validated. Invalidate clears the ID, which makes ToXml
 * write nothing. GetCheckSum hashes the identity fields with the CheckSum class below.
 */
using System;
using System.Xml;
using melvania.lib.Gen;

namespace melvania.lib.RSParm
{
	//parameter header identity
	public struct PrmIdentity
	{
		//attributes in .NET instance file
		public const string cstrFormatID    = "formatID";
		public const string cstrID          = "HID";
		public const string cstrProductID   = "product";
		public const string cstrGUID        = "ID";
		public const string cstrCheckSum    = "checkSum";
		public const string cstrRCheckSum   = "r-checkSum";
		public const string cstrDescr       = "Description";
		//internal data members
		internal string     m_FormatID;
		internal string     m_id;
		internal string     m_Description;
		/// <summary>
		/// Guid.Empty when the GUID attribute is absent or empty, and ToXml then omits the
		/// attribute.
		/// </summary>
		internal System.Guid m_guid;
		internal int        m_checksum;	//sum of non-recursive sensitive data members
		internal int        m_rchecksum;	//sum of recursive sensitive data members (not including the header)
		/// <summary>
		/// Set only by SetCheckSum; while it is false, ToXml leaves out both checksum attributes.
		/// </summary>
		internal bool       hasCheckSum;     //if this structur had been saved as non-template .NET XML

		public void FromXML(XmlElement xe)
		{
			// Loading resets the counter, so ValidateCount counts only the Validate calls made
			// since the last load.
			validated = 0;
			string g = xe.GetAttribute(cstrGUID);

			m_guid = (g!=null && g!="") ? new Guid(g) : Guid.Empty;
			m_id          = xe.GetAttribute(cstrID);
			string cs = xe.GetAttribute(cstrCheckSum);
			// A missing checksum attribute leaves the previous value in place instead of zeroing
			// it.
			if (cs!=null && cs!="")
				m_checksum = XmlConvert.ToInt32(cs);
			string cr = xe.GetAttribute(cstrRCheckSum);
			if (cr!=null && cr!="")
				m_rchecksum = XmlConvert.ToInt32(cr);
			m_FormatID    = xe.GetAttribute(cstrFormatID);
			m_Description = xe.GetAttribute(cstrDescr);
		}

		public void Validate(XmlElement xe, VParams p)
		{
			FromXML(xe);
			// Replaces the format ID just read with the current version, and the checksums read
			// from XML with values computed from p.
			m_FormatID    = VersionSupport.Version;
			m_checksum = p.CheckSum();			//also validate check sums
			m_rchecksum = p.CheckRSum();			//also validate recursive check sum
			validated ++;
		}

		public void Validate(string id, VParams p)
		{
			m_FormatID    = VersionSupport.Version;
			m_id          = id;
			m_guid        = p.Guid;
			m_checksum = p.CheckSum();			//also validate check sums
			m_rchecksum = p.CheckRSum();			//also validate recursive check sum
			validated ++;
		}

		/// <summary>
		/// This is a field of a struct, so each copy of the identity carries its own count.
		/// </summary>
		int validated;
		public int ValidateCount {get {return validated;}}

		public XmlElement ToXml(XmlElement el)
		{
			if (m_id == null)
				return el;

			el.SetAttribute(cstrFormatID, m_FormatID);
			if (!m_guid.Equals(Guid.Empty))
				el.SetAttribute(cstrGUID, m_guid.ToString());
			el.SetAttribute(cstrID, m_id);
			if(hasCheckSum)
			{
				el.SetAttribute(cstrCheckSum, XmlConvert.ToString(m_checksum));
				el.SetAttribute(cstrRCheckSum, XmlConvert.ToString(m_rchecksum));
			}
			return el;
		}


		public void Invalidate()
		{
			m_id = null;
			validated = 0;
		}

		public bool HasCheckSum {get{return hasCheckSum;}}
		public int  CheckSum {get{return m_checksum;}}
		public int  CheckRSum {get{return m_rchecksum;}}

		CheckSum ch;

		public CheckSum GetCheckSum()
		{
			ch = new CheckSum();
			// Each Inc folds its input into the running value, so the order GUID, ID, format,
			// description shapes the result, and null fields add nothing.
			ch.Inc(m_guid.ToString());
			if (m_id != null)
				ch.Inc(m_id);
			if (m_FormatID != null)
				ch.Inc(m_FormatID);
			if (m_Description != null)
				ch.Inc(m_Description);
			return ch;
		}

		public void SetCheckSum(int leafSum, int recSum)
		{
			hasCheckSum = true;
			m_checksum = leafSum;
			m_rchecksum = recSum;
		}


	}

	public class CheckSum
	{
		/// <summary>
		/// Multiplier of the running hash v = v*c + n, computed in int arithmetic that wraps on
		/// overflow in the default unchecked context. For "AB": v = 0*66307+65 = 65, then
		/// 65*66307+66 = 4310021.
		/// </summary>
		static int c = 66307;
		int v;
		public CheckSum() {}

		public int Value {get{return v;}}


		public void Inc(int n1)
		{
			v = v*c+n1;
		}
		public void Inc(string str)
		{
			foreach(char i in str)
			{
				v = v*c+i;
			}
		}
	}

}
