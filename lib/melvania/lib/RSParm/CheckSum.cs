/*
 * Holds the identity attributes of a parameter tree: GUID, history id, format version, description
 * and two checksums. It moves them between its fields and XML attributes, and supplies a small
 * rolling hash. FromXML loads the attributes. The Validate overloads stamp the current assembly
 * version and recompute both sums from a VParams. ToXml writes the attributes back, and Invalidate
 * clears the id so that ToXml writes nothing. CheckSum folds integers and characters into one int
 * by repeated multiply-and-add.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace melvania.lib.RSParm
{
	public struct PrmIdentity
	{
		internal string m_FormatID;
		internal string m_id;
		internal string m_Description;
		internal Guid	m_guid;
		internal int	m_checksum;
		internal int	m_rchecksum;
		internal bool	hasCheckSum;

		int validated;
		public void FromXML(XmlElement xe)
		{
			validated = 0;
			string s = xe.GetAttribute(cstrGUID);
			if(s != null && s != "")
				m_guid = new Guid(s);
			else
				m_guid = Guid.Empty;
			m_id = xe.GetAttribute(cstrID);
			// A checksum attribute that is absent leaves the previously held value in place rather
			// than resetting it.
			s = xe.GetAttribute(cstrCheckSum);
			if(s != null && s != "")
				m_checksum = System.Xml.XmlConvert.ToInt32(s);
			s = xe.GetAttribute(cstrRCheckSum);
			if(s != null && s != "")
				m_rchecksum = System.Xml.XmlConvert.ToInt32(s);
			m_FormatID = xe.GetAttribute(cstrFormatID);
			m_Description = xe.GetAttribute(cstrDescr);
		}
		/// <summary>
		/// Starts from the XML attributes, then overwrites the format with this assembly's file
		/// version and both sums with fresh values from p. hasCheckSum is not touched here, so
		/// ToXml writes sums only after SetCheckSum.
		/// </summary>
		public void Validate(XmlElement xe, VParams p)
		{
			FromXML(xe);
			m_FormatID = VersionSupport.Version;
			m_checksum = p.CheckSum();
			m_rchecksum = p.CheckRSum();
			validated++;
		}
		public void Validate(string id, VParams p)
		{
			m_FormatID = VersionSupport.Version;
			m_id = id;
			m_guid = p.Guid;
			m_checksum = p.CheckSum();
			m_rchecksum = p.CheckRSum();
			validated++;
		}
		public int ValidateCount 
		{
			get {return validated;}
		}
		public XmlElement ToXml(XmlElement el)
		{
			// After Invalidate, m_id is null and the element comes back with no attributes added.
			if(m_id == null)
				return el;
			el.SetAttribute(PrmIdentity.cstrFormatID, m_FormatID);
			if(!m_guid.Equals(Guid.Empty))
				el.SetAttribute(cstrGUID, m_guid.ToString());
			// The literal names written here are the same strings as cstrID, cstrCheckSum and
			// cstrRCheckSum, so FromXML reads them back.
			el.SetAttribute("HID", m_id);
			if(hasCheckSum)
			{
				el.SetAttribute("checkSum", System.Xml.XmlConvert.ToString(m_checksum));
				el.SetAttribute("r-checkSum", System.Xml.XmlConvert.ToString(m_rchecksum));
			}
			return el;
		}
		public void Invalidate()
		{
			m_id = null;
			validated = 0;
		}
		public bool HasCheckSum { get { return hasCheckSum;} }
		public int CheckSum { get { return m_checksum;} }
		public int CheckRSum { get { return m_rchecksum;} }
		CheckSum ch;
		/// <summary>
		/// Hashes the GUID text first, then id, format and description when each is non-null, in
		/// that order; changing any of them changes the value.
		/// </summary>
		public CheckSum GetCheckSum()
		{
			ch = new	CheckSum();
			ch.Inc(m_guid.ToString());
			if(m_id != null) ch.Inc(m_id);
			if(m_FormatID != null) ch.Inc(m_FormatID);
			if(m_Description != null)	ch.Inc(m_Description);
			return ch;
		}
		public void SetCheckSum(int leafSum, int recSum)
		{
			hasCheckSum = true;
			m_checksum = leafSum;
			m_rchecksum = recSum;
		}
		public const string cstrFormatID = "formatID";
		public const string cstrID = "HID";
		public const string cstrProductID = "product";
		public const string cstrGUID = "ID";
		public const string cstrCheckSum = "checkSum";
		public const string cstrRCheckSum = "r-checkSum";
		public const string cstrDescr = "Description";
	}

	public class CheckSum
	{
		private static int c = 66307;
		private int v;
		public CheckSum()
		{
		}
		public int Value { get {return v;}}
		public void Inc(int n1)
		{
			v = v*c + n1;
		}
		/// <summary>
		/// Example: a fresh CheckSum holds 0, so after Inc("AB") it holds (0*66307+65)*66307+66 =
		/// 4310021.
		/// </summary>
		public void Inc(string str)
		{
			char ch;
			foreach(char c1 in str)
			{
				ch = c1;
				v = v * c + ch;
			}
		}
	}
}
