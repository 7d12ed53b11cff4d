/*
 * Maps names to mask display colors and falls back to translucent red (alpha 92) for unknown
 * names. PutColor rejects a name that is already present, because Hashtable.Add throws on
 * duplicates.
 */
using System.Collections;
using System.Drawing;


namespace melvania.lib.Layers
{
	public class MaskPictureColors
	{
		Hashtable m_h=new Hashtable();

		public MaskPictureColors()
		{
		}
		public Color GetColor(string key)
		{
			if(m_h.ContainsKey(key))
				return (Color)m_h[key];
			else 
			{
				Color cr=Color.FromArgb(92,255,0,0);
				return cr;
			}
		}
		public void PutColor(string key,Color val)
		{
			m_h.Add(key,val);
		}
		public Color DefaultColor()
		{
			return (Color)m_h[DefaultKey()];
		}
		/// <summary>
		/// Returns the first key in Hashtable enumeration order, which is unspecified, or null when
		/// the table is empty.
		/// </summary>
		public virtual string DefaultKey()
		{
			foreach(string e in m_h.Keys)
				return e;
			return null;
		}
		public string[] Keys()
		{
			string[] str=new string[m_h.Keys.Count];
			int i=0;
			foreach(string s in m_h.Keys)
			{
				str[i++]=s;
			}
			return str;
		}
		public bool ContainsKey(string name)
		{
			return m_h.ContainsKey(name);
		}
	}
}
