/*
 * Supplies the per-type parameter descriptors for text, file names, vectors, text enums, integer
 * enums and unknown types. Each converts between strings and values and checks values against
 * limits read from its XML type definition, with XTD cast to the matching XType class. Missing
 * limits fall back to permissive values: length 0 to int.MaxValue, a ',' separator and no default.
 * Vectors hand element parsing and checking to the descriptor built from their Item type, so each
 * element obeys that type's own rules.
 */
using System;
using System.Collections;

namespace melvania.lib.RSParm
{
	public class PTypeDescrText : PTypeDescr
	{
		public PTypeDescrText()
		{
		}
		public override Type BaseType { get {return typeof(string);}}
		public override Type XType { get {return typeof(XTypeTextT);} }
		/// <summary>
		/// Null becomes an empty string and surrounding whitespace is dropped, so "  ab " is stored
		/// as "ab".
		/// </summary>
		public override object ValueFromString(string s)
		{
			if(s == null)
				return "";
			return s.Trim();
		}
		/// <summary>
		/// Fails after logging when conversion throws or when the length falls outside
		/// MinLen..MaxLen; e.g. with minlen 3, "ab" fails because 3 &gt; 2.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			string s;
			try
			{
				s = Convert.ToString(v);
			}
			catch(Exception e)
			{
				melvania.lib.Gen.LogWin.TraceError(e);
				return false;
			}
			if(MinLen > s.Length)
			{
				melvania.lib.Gen.LogWin.Default.Log.WriteLine("Parameter value check failed: {0}, length < {1}", s, MinLen);
				return false;
			}
			if(s.Length > MaxLen)
			{
				melvania.lib.Gen.LogWin.Default.Log.WriteLine("Parameter value check failed: {0}, length > {1}", s, MaxLen);
				return false;
			}
			return true;
		}
		XTypeTextT myXTD { get { return (XTypeTextT) XTD;} }
		/// <summary>
		/// Each limit is used only when its XML Specified flag is set, so an explicit minlen of 0
		/// and an omitted one behave the same.
		/// </summary>
		public override bool		HasDefault { get {XTypeTextT xd = myXTD; return xd != null && xd.@default != null;} }
		public bool HasMin { get {XTypeTextT xd = myXTD; return xd != null && xd.minlenSpecified;} }
		public bool HasMax { get {XTypeTextT xd = myXTD; return xd != null && xd.maxlenSpecified;} }
		public string				DefaultValue { get { return myXTD.@default;} }
		/// <summary>
		/// Without an XML default, the base descriptor's Default is returned.
		/// </summary>
		public override object		Default { get { return HasDefault ? (object)DefaultValue : base.Default; } }
		public int					MinLen { get {XTypeTextT xd = myXTD; return xd != null && xd.minlenSpecified ? xd.minlen : 0; }}
		public int					MaxLen { get {XTypeTextT xd = myXTD; return xd != null && xd.maxlenSpecified ? xd.maxlen : int.MaxValue; }}
	}

	/// <summary>
	/// Parses and length-checks exactly like text; only the XML type class differs.
	/// </summary>
	public class PTypeDescrFilename : PTypeDescrText
	{
		public PTypeDescrFilename()
		{
		}
		public override Type XType { get {return typeof(XTypeFilenameT);} }
	}

	public class PTypeDescrVector : PTypeDescr
	{
		public PTypeDescrVector()
		{
		}
		public override Type BaseType { get {return typeof(System.Array);}}
		public override Type XType { get {return typeof(XTypeVectorT);} }

		/// <summary>
		/// Trims the string, splits it on Separator, converts each piece with the element
		/// descriptor, and builds an array of the element's BaseType. A blank string yields a
		/// zero-length array, not one empty element. With a text element and ',', "a, b" gives
		/// {"a","b"}, because the text descriptor trims each piece again.
		/// </summary>
		public override object ValueFromString(string s)
		{
			s = s.Trim();
			PTypeDescr  pt = PTypeDescr.FromXTypeT(myXTD.Item);
			ArrayList ar = new ArrayList();
			if(s.Length > 0)
			{
				string[] vl = s.Split(Separator);
				foreach(string v in vl)
				{
					object o = pt.ValueFromString(v);
					ar.Add(o);
				}
			}
			return ar.ToArray(pt.BaseType);
		}

		/// <summary>
		/// Joins the elements with Separator, formatting each through the base class rather than
		/// the element descriptor; null gives an empty string.
		/// </summary>
		public override string StringFromValue(object val)
		{
			if(val == null)
				return "";
			Array sz = (Array) val;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int n = sz.Length;
			for(int i = 0; i < n; i++)
			{
				if(i>0)
					sb.Append(Separator);
				sb.Append(base.StringFromValue(sz.GetValue(i)));
			}
			return sb.ToString();
		}
		/// <summary>
		/// Null counts as valid. Otherwise the length must lie in MinSize..MaxSize and every
		/// element must pass the element descriptor's check, stopping at the first failure.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			if(v == null)
				return true;
			if(!(v is Array))
				return false;
			Array a = (Array) v;
			if(MinSize > a.Length)
				return false;
			if(a.Length > MaxSize)
				return false;
			PTypeDescr p = PTypeDescr.FromXTypeT(myXTD.Item);
			for(int i = 0; i < a.Length; i++)
				if(false == p.ValueCheck(a.GetValue(i)))
					return false;
			return true;
		}
		XTypeVectorT myXTD { get { return (XTypeVectorT) XTD;} }
		public bool HasMinSize { get {XTypeVectorT xd = myXTD; return xd != null && xd.minsizeSpecified;} }
		public bool HasMaxSize { get {XTypeVectorT xd = myXTD; return xd != null && xd.maxsizeSpecified;} }
		/// <summary>
		/// Takes the first character of the XML separator, or ',' when there is no type definition.
		/// </summary>
		public char Separator { get {XTypeVectorT xd = myXTD; return xd == null ? ',' : xd.separator[0];} }
		public double MinSize { get {XTypeVectorT xd = myXTD; return xd != null && xd.minsizeSpecified ? xd.minsize : 0; } }
		public double MaxSize { get {XTypeVectorT xd = myXTD; return xd != null && xd.maxsizeSpecified ? xd.maxsize : int.MaxValue; } }

	}
	public class PTypeDescrTextEnum : PTypeDescr
	{
		public PTypeDescrTextEnum()
		{
		}
		public override Type BaseType { get {return typeof(string);}}
		public override object ValueFromString(string s)
		{
			return s.Trim();
		}
		public override Type XType { get {return typeof(XTypeTextEnumT);} }
		/// <summary>
		/// Requires an exact, case-sensitive match with a listed value; a non-string argument turns
		/// into null through 'as'.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			string s = v as string;
			foreach(string s1 in myXTD.EnumValue)
				if(s == s1)
					return true;
			return false;
		}
		public override bool HasDefault { get {XTypeTextEnumT xd = myXTD; return xd != null && xd.@default != null;} }
		public string DefaultValue { get { return myXTD.@default;} }
		XTypeTextEnumT myXTD { get { return (XTypeTextEnumT) XTD;} }
	}

	public class PTypeDescrIntEnum : PTypeDescr
	{
		public PTypeDescrIntEnum()
		{
		}
		public override Type BaseType { get {return typeof(int);}}
		/// <summary>
		/// Maps a label to its number; e.g. with values Low=0 and High=1, "High" gives 1. An
		/// unlisted label throws ArgumentOutOfRangeException.
		/// </summary>
		public override object ValueFromString(string s)
		{
			foreach(XTypeIntEnumTEnumValue xd in myXTD.EnumValue)
			{
				if(s == xd.Value)
					return xd.number;
			}
			throw new ArgumentOutOfRangeException("s", s, "Invalid enum value");
		}
		/// <summary>
		/// Strings go through base formatting, and an int is mapped back to its label (1 gives
		/// "High" in the example above). Any other type, or an unlisted number, gives null.
		/// </summary>
		public override string StringFromValue(object o)
		{
			if(o is string)
				return base.StringFromValue(o);
			if(o is int)
			{
				int n = (int) o;
				foreach(XTypeIntEnumTEnumValue xd in myXTD.EnumValue)
				{
					if(n == xd.number)
						return xd.Value;
				}
			}
			return null;
		}
	    public override Type XType { get {return typeof(XTypeIntEnumT);} }

		/// <summary>
		/// Accepts either form: an int must be a listed number and a string a listed label; any
		/// other type fails.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			bool fRet = false;
			if(v is int)
				fRet = IntValueCheck((int) v);
			else if(v is string)
				fRet = TextValueCheck(v as string);
			return fRet;
		}
		public override bool HasDefault { get {XTypeIntEnumT xd = myXTD; return xd != null && xd.@default != null;} }
		/// <summary>
		/// Converts the XML default label through ValueFromString, so a default that names no
		/// listed label throws.
		/// </summary>
		public int DefaultValue { get { return (int) this.ValueFromString(myXTD.@default);} }
		XTypeIntEnumT myXTD { get { return (XTypeIntEnumT) XTD;} }
		private bool IntValueCheck(int nValue)
		{
			foreach(XTypeIntEnumTEnumValue ed in myXTD.EnumValue)
				if(nValue == ed.number)
					return true;
			return false;
		}
		private bool TextValueCheck(string strValue)
		{
			foreach(XTypeIntEnumTEnumValue ed in myXTD.EnumValue)
				if(strValue == ed.Value)
					return true;
			return false;
		}
	}

	/// <summary>
	/// Fallback for types without an XML definition: values stay trimmed strings, every value
	/// passes ValueCheck, and there is no default.
	/// </summary>
	public class PTypeDescrUnknown : PTypeDescr
	{
		public PTypeDescrUnknown()
		{
		}
		public override Type BaseType { get {return typeof(string);}}
		public override Type XType { get {return null;} }
		public override object ValueFromString(string s)
		{
			return s.Trim();
		}
		public override bool ValueCheck(object v)
		{
			return true;
		}
		public override bool HasDefault { get {return false;} }
		public string DefaultValue { get { return null;} }
	}
}
