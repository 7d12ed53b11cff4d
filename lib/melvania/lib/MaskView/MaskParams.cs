/*
 * Holds mask-editing settings in one shared static instance, and stores MEDTParams per key,
 * calling Copy both when storing and when fetching. BgProperty wraps one named background of an
 * IReDrawBackground. Its constructor loads the colors through SyncUp. Each color setter writes to
 * the owner's Params and to the named background, then redraws. SyncDown writes the cached colors
 * back out.
 */
using System.Collections;
using System.Drawing;

using System.Windows.Forms;
using System.ComponentModel;


using melvania.lib.Layers;
using melvania.lib.Interfaces;

namespace melvania.lib.MaskView
{
	public class MaskParams
	{
		public static MaskParams Params = new MaskParams();
		public int PenSize = 1;
		public int EraseSize = 1;
		public int GridSize = 5;
		public int Zoom = 5;
		public bool bShowGrid = false;

		private string name = "A";

		public string ActiveLayer{get{return name;}}

		private Hashtable EDTParams = new System.Collections.Hashtable();

		public MaskParams()
		{
		}


		public void SetParams(string key, MEDTParams val)
		{
			// A null key is ignored, since Hashtable rejects null keys.
			if(key == null) return;
			// Removing first lets Add replace an entry, because Hashtable.Add throws on a
			// duplicate key.
			if(EDTParams.ContainsKey(key)) EDTParams.Remove(key);
			EDTParams.Add(key, val.Copy());
		}
	
		public MEDTParams GetParams(string key)
		{
			if(key == null)return null;
			if(EDTParams.ContainsKey(key)){
				MEDTParams pars = EDTParams[key] as MEDTParams;
				return pars.Copy();
			}
			// Both a null key and an unknown key return null.
			return null;
		}

		public bool Inited = false;

	}

	public class BgProperty
	{
		IReDrawBackground m_ce;
		Color min_c, max_c;

		string m_name;
		public BgProperty(IReDrawBackground ce,string name)
		{
			m_name = name;
			m_ce = ce;
			// The owner must already hold a background under this name when the object is built.
			SyncUp(m_ce.GetBg(m_name)); 
		}

		[Category("Colors"), Description("Set Min Color")]
		public Color MinColor
		{
			get{return min_c;}
			set
			{
				min_c = value;
				m_ce.Params.MinColor = min_c;
				// The color is stored as an ARGB int, so SyncUp's Color.FromArgb restores the same
				// value.
				m_ce.GetBg(m_name).MinColor = min_c.ToArgb();
				m_ce.ReDrawBackground();
			}
		}

		[Category("Colors"), Description("Set Max Color")]
		public Color MaxColor
		{
			get{return max_c;}
			set
			{
				max_c = value;
				m_ce.Params.MaxColor = max_c;
				m_ce.GetBg(m_name).MaxColor = max_c.ToArgb();
				m_ce.ReDrawBackground();
			}
		}
		
		public void SyncDown(MaskViewParamsBackgroundsBackground bspars)
		{
			bspars.MinColor =  min_c.ToArgb(); 
			bspars.MaxColor = max_c.ToArgb(); 
		}

		public void SyncUp(MaskViewParamsBackgroundsBackground bspars)
		{
			min_c = Color.FromArgb(bspars.MinColor);
			max_c = Color.FromArgb(bspars.MaxColor);
		}
	}
}
