/*
 * Parameter type descriptors that convert between text and typed values and check values against
 * limits read from a generated XML type description held in the base class's XTD. Each descriptor
 * names its value type (BaseType) and its description type (XType). Callers parse text with
 * ValueFromString, write it back with StringFromValue and test it with ValueCheck. The private
 * accessors cast XTD to the matching description type, and the limit properties fall back to open
 * bounds when XTD is null or a limit is unspecified. The vector type hands element parsing and
 * checking to a descriptor built from its item description.
 */
using System;
using System.Text;


using System.Windows.Forms;

using melvania.lib.Gen;
using System.Collections;

namespace melvania.lib.RSParm
{
	public class PTypeDescrText : PTypeDescr
	{
		public PTypeDescrText() { }
		public override Type BaseType { get { return typeof(string); } }
		public override Type XType { get { return typeof(XTypeTextT); } }
		/// <summary>
		/// Null becomes an empty string and other text is trimmed, so surrounding blanks never
		/// count toward the length limits.
		/// </summary>
		public override object ValueFromString(string s)
		{
			return s == null ? "" : s.Trim();
		}
		/// <summary>
		/// Convert.ToString turns null into an empty string, so null passes only when MinLen is 0.
		/// Example: with minlen 2 and maxlen 5, "abc" passes, while "a" logs a message and returns
		/// false.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			string s;
			try
			{
				s = Convert.ToString(v);
			}
			catch (Exception exc)
			{
				LogWin.TraceError(exc);
				return false;
			}
			if (MinLen > s.Length)
			{
				LogWin.Default.Log.WriteLine("Parameter value check failed: {0}, length < {1}", s, MinLen);
				return false;
			}
			if (s.Length > MaxLen)
			{
				LogWin.Default.Log.WriteLine("Parameter value check failed: {0}, length > {1}", s, MaxLen);
				return false;
			}
			return true;
		}
		XTypeTextT myXTD { get { return (XTypeTextT)XTD; } }
		public override bool HasDefault
		{
			get { XTypeTextT td = myXTD; return td != null && td.@default != null; }
		}
		public bool HasMin
		{
			get { XTypeTextT td = myXTD; return td != null && td.minlenSpecified; }
		}
		public bool HasMax
		{
			get { XTypeTextT td = myXTD; return td != null && td.maxlenSpecified; }
		}
		/// <summary>
		/// Callers test HasDefault first, because unlike the flag properties this accessor reads
		/// the description without a null test.
		/// </summary>
		public string DefaultValue { get { return myXTD.@default; } }
		/// <summary>
		/// Without a description or a minlen attribute the lower bound is 0, and MaxLen below falls
		/// back to Int32.MaxValue, so an unset limit rejects nothing.
		/// </summary>
		public int MinLen { get { XTypeTextT td = myXTD; return td == null || !td.minlenSpecified ? 0 : td.minlen; } }
		public int MaxLen { get { XTypeTextT td = myXTD; return (td == null || !td.maxlenSpecified) ? Int32.MaxValue : td.maxlen; } }
	}

	/// <summary>
	/// Shares all text parsing and length rules with PTypeDescrText; only the description type
	/// differs.
	/// </summary>
	public class PTypeDescrFilename : PTypeDescrText
	{
		public PTypeDescrFilename() { }
		public override Type XType { get { return typeof(XTypeFilenameT); } }
	}
	
	
	public class PTypeDescrVector : PTypeDescr
	{
		public PTypeDescrVector() { }
		public override Type BaseType { get { return typeof(Array); } }
		public override Type XType { get { return typeof(XTypeVectorT); } }
		/// <summary>
		/// Splits the trimmed text on Separator, parses each piece with the item descriptor and
		/// returns an array typed by the item's BaseType. Example: with text items and separator
		/// ',', "a, b" gives the pieces "a" and " b", which the text descriptor trims into the
		/// string array {"a","b"}; empty text gives an empty array of that type.
		/// </summary>
		public override object ValueFromString(string s)
		{
			s = s.Trim();
			PTypeDescr pt = FromXTypeT(myXTD.Item);
			ArrayList al = new ArrayList();
			if (0 < s.Length)
			{
				string[] words = s.Split(Separator);
				for (int i = 0; i < words.Length; i++)
				{
					Object xx = pt.ValueFromString(words[i]);
					al.Add(xx);
				}
			}
			return al.ToArray(pt.BaseType);
		}
		public override string StringFromValue(object val)
		{
			// Null gives an empty string, and each element is written with the base class's
			// conversion.
			if (val == null) return "";
			Array al = (Array)val;
			System.Text.StringBuilder sb = new StringBuilder();
			for (int l = al.Length, i = 0; i < l; i++)
			{
				// Output joins with the configured Separator so the text parses back.
				if (i > 0) sb.Append(Separator);
				sb.Append(base.StringFromValue(al.GetValue(i)));
			}
			return sb.ToString();
		}
		/// <summary>
		/// Null counts as valid. Otherwise the length must lie between MinSize and MaxSize and
		/// every element must pass the item descriptor's check, so one bad element rejects the
		/// whole vector.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			if (v == null) return true;
			if (!(v is Array)) return false;
			Array al = (Array)v;
			if (MinSize > al.Length) return false;
			if (al.Length > MaxSize) return false;
			
			PTypeDescr vt = PTypeDescr.FromXTypeT(myXTD.Item);
			for (int i = 0; i < al.Length; i++)
			{
				if (!vt.ValueCheck(al.GetValue(i))) return false;
			}
			return true;
		}
		XTypeVectorT myXTD { get { return (XTypeVectorT)XTD; } }
		public bool HasMinSize
		{
			get { XTypeVectorT td = myXTD; return td != null && td.minsizeSpecified; }
		}
		public bool HasMaxSize
		{
			get { XTypeVectorT td = myXTD; return td != null && td.maxsizeSpecified; }
		}
		/// <summary>
		/// Defaults to a comma when there is no description; otherwise only the first character of
		/// the separator attribute is used.
		/// </summary>
		public char Separator { get { XTypeVectorT td = myXTD; return td == null ? ',' : td.separator[0]; } }
		public double MinSize { get { XTypeVectorT td = myXTD; return td != null && td.minsizeSpecified ? td.minsize : 0; } }
		public double MaxSize { get { XTypeVectorT td = myXTD; return td != null && td.maxsizeSpecified ? td.maxsize : Int32.MaxValue; } }
	}
	
	
	public class PTypeDescrTextEnum : PTypeDescr
	{
		public PTypeDescrTextEnum() { }
		public override Type BaseType
		{
			get { return typeof(string); }
		}

		public override object ValueFromString(string s)
		{
			return s.Trim();
		}

		public override Type XType
		{
			get { return typeof(XTypeTextEnumT); }
		}

		/// <summary>
		/// A listed value passes only on an exact, case-sensitive match; a non-string input is
		/// compared as null.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			string s = v as string;
			foreach (string ss in myXTD.EnumValue)
				if (s == ss)
					return true;
			return false;
		}
		public override bool HasDefault { get { XTypeTextEnumT td = myXTD; return td != null && td.@default != null; } }
		public string DefaultValue { get { return myXTD.@default; } }
		XTypeTextEnumT myXTD { get { return (XTypeTextEnumT)XTD; } }
	}

	public class PTypeDescrIntEnum : PTypeDescr
	{
		public PTypeDescrIntEnum() { }
		public override Type BaseType
		{
			get { return typeof(int); }
		}
		/// <summary>
		/// Maps a label to its number by scanning the EnumValue pairs in order, and unknown text
		/// throws ArgumentOutOfRangeException. Example: with the pairs (Low,1) and (High,2), "High"
		/// gives 2.
		/// </summary>
		public override object ValueFromString(string s)
		{
			foreach (XTypeIntEnumTEnumValue valpair in myXTD.EnumValue)
			{
				if (s == valpair.Value)
					return valpair.number;
			}
			throw new ArgumentOutOfRangeException("s", s, "Invalid enum value");
		}
		/// <summary>
		/// The reverse of ValueFromString: an int becomes its label and a string goes to the base
		/// conversion unchanged. An unlisted number or any other type gives null.
		/// </summary>
		public override string StringFromValue(object o)
		{
			if (o is string)
				return base.StringFromValue(o);
			else if (o is int)
			{
				int xx = (int)o;
				foreach (XTypeIntEnumTEnumValue valpair in myXTD.EnumValue)
				{
					if (xx == valpair.number)
						return valpair.Value;
				}
			}
			return null;
		}
		public override Type XType
		{
			get { return typeof(XTypeIntEnumT); }
		}

		/// <summary>
		/// Accepts either form a value may take, a listed number or a listed label; anything else
		/// is invalid.
		/// </summary>
		public override bool ValueCheck(object v)
		{
			bool ok = false;
			if (v is int)
				ok = IntValueCheck((int)v);
			else if (v is string)
				ok = TextValueCheck(v as string);
			return ok;
		}
		public override bool HasDefault { get { XTypeIntEnumT td = myXTD; return td != null && td.@default != null; } }
		/// <summary>
		/// The default is stored as a label and converted here, so a default that names no listed
		/// label throws.
		/// </summary>
		public int DefaultValue { get { return (int)ValueFromString(myXTD.@default); } }
		XTypeIntEnumT myXTD { get { return (XTypeIntEnumT)XTD; } }
		bool IntValueCheck(int nValue)
		{
			foreach (XTypeIntEnumTEnumValue valpair in myXTD.EnumValue)
			{
				if (nValue == valpair.number)
					return true;
			}
			return false;
		}
		bool TextValueCheck(string strValue)
		{
			foreach (XTypeIntEnumTEnumValue valpair in myXTD.EnumValue)
			{
				if (strValue == valpair.Value)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Fallback descriptor with no description type: values are trimmed strings, every value passes
	/// ValueCheck and there is never a default.
	/// </summary>
	public class PTypeDescrUnknown : PTypeDescr
	{
		public PTypeDescrUnknown() { }
		public override Type BaseType { get { return typeof(string); } }
		public override Type XType { get { return null; } }

		public override object ValueFromString(string s)
		{
			return s.Trim();
		}
		public override bool ValueCheck(object v)
		{
			return true;
		}
		public override bool HasDefault { get { return false; } }
		public string DefaultValue { get { return null; } }
	}
	
	
}
