/*
 * Merges correction branches from a source XML document into a target compensation document, and
 * reports verification messages as events. AddCor stores both documents in static fields. For each
 * fixed tag name it then walks the source tree for matching elements. Each match is either
 * imported into the target (addcorr) or has its attributes merged (changecorrattr,
 * UpdateAttributes), and AddCor returns the tags that changed something. Because the documents are
 * static, calls must not overlap. vfyerror passes leveled messages through VfyEvent, and
 * VfyEventArgs maps the level to a severity word.
 */
using System;
using System.Xml;
using System.Collections;

namespace zendenix.verify
{
	/* сообщения об ошибках в формате Zendenix.Verify 
	 */
	public class vfyerror {
		public delegate void VfyEventHandler (Object sender, VfyEventArgs va);
		public event VfyEventHandler VfyEvent;
		public void RaiseVfyEvent (eventcode level, string msg)
		{
			RaiseVfyEvent (null, (int) level, msg);
		}
		public void RaiseVfyEvent (int level, string msg)
		{
			RaiseVfyEvent (null, level, msg);
		}
		public void RaiseVfyEvent (XmlNode xn, eventcode level, string msg)
		{
			RaiseVfyEvent (xn, (int) level, msg);
		}
		/// <summary>
		/// The XML node, possibly null, is passed as the event sender; with no subscriber the
		/// message is dropped.
		/// </summary>
		public void RaiseVfyEvent (XmlNode xn, int level, string msg)
		{
			VfyEventArgs va = new zendenix.verify.VfyEventArgs (level, msg);
			if (VfyEvent != null)
				VfyEvent (xn, va);
		}			
	}	
	
	/* Инструмент для дополнения компенсационного файла корректировками.
	 * Привязан к конкретным узлам, которые обычно добавляются в конец
	 */
	public class add_cor {
		/// <summary>
		/// Compared against XmlNode.Name, so the source must use exactly these prefixed names.
		/// </summary>
		public  const 
			string sAmp = "corr:AmpCorrection",
			sDistAmpl = "corr:C.DistAmpl",
			sDistDist = "corr:C.DistDist",
			sGain     = "corr:C.Gain",
			sTempBoard= "corr:C.LTempBoard",
			sTempLaser= "corr:C.LTempLaser",
			sTempRec   = "corr:C.LTempReceiver",
			sMarkerData ="corr:C.MarkerData",
			sPhase      ="corr:C.PhaseInfo",
			sSpherical  ="corr:SphericalDeflectionSystem",
			sHV			="hwc:HVCorrectionPC",
			sCBUS		="hwc:CBUS_Settings",
			sDeflSys0    ="hwc:TmlMotor_0_Parameters",
			sDeflSys     ="hwc:TmlMotor_1_Parameters",
			sCam         ="corr:CameraSet";
			
		/// <summary>
		/// Shared by every AddCor call: doc is read from, zendenix is the target the helpers
		/// modify.
		/// </summary>
		static XmlDocument doc, //файл корректировок
			zendenix;//компенсационный файл
		public static ArrayList AddCor (string s, XmlDocument dst)
		{
			return AddCor (s, dst, true);
		}
		public static ArrayList AddCor (XmlDocument _doc, XmlDocument dst, bool bMaint)
		{
			return AddCor (_doc, dst, bMaint, false);
		}
		/// <summary>
		/// Each tag is searched across the whole source tree and listed at most once. Both
		/// motor-parameter tags always go through attribute merging, whatever upd is. The tags in
		/// the bMaint group are processed only when bMaint is true.
		/// </summary>
		public static ArrayList AddCor (XmlDocument _doc, XmlDocument dst, bool bMaint, bool upd)
		{
			ArrayList al = new ArrayList();
			zendenix = dst;
			doc = _doc;
			if (xmladdbranch (doc.DocumentElement, sAmp, upd))
				al.Add (sAmp);
			if (xmladdbranch (doc.DocumentElement, sCam, upd))
				al.Add (sCam);
			if (xmladdbranch (doc.DocumentElement, sMarkerData, upd))
				al.Add (sMarkerData);
			if (xmladdbranch (doc.DocumentElement, sPhase, upd))
				al.Add (sPhase);
			if (xmladdbranch (doc.DocumentElement, sSpherical, upd))
				al.Add (sSpherical);
			if (xmlchangeattr (doc.DocumentElement, sDeflSys0))
				al.Add (sDeflSys0);
			if (xmlchangeattr (doc.DocumentElement, sDeflSys))
				al.Add (sDeflSys);
			if (bMaint)
			{
				if (xmladdbranch (doc.DocumentElement, sDistAmpl, upd))
					al.Add (sDistAmpl);
				if (xmladdbranch (doc.DocumentElement, sDistDist, upd))
					al.Add (sDistDist);
				if (xmladdbranch (doc.DocumentElement, sGain, upd))
					al.Add (sGain);
				if (xmladdbranch (doc.DocumentElement, sTempBoard, upd))
					al.Add (sTempBoard);
				if (xmladdbranch (doc.DocumentElement, sTempLaser, upd))
					al.Add (sTempLaser);
				if (xmladdbranch (doc.DocumentElement, sTempRec, upd))
					al.Add (sTempRec);
				if (xmladdbranch (doc.DocumentElement, sHV, upd))
					al.Add (sHV);
				// In update mode the CBUSParameter elements are searched, but a hit is still
				// reported as sCBUS.
				if (upd) {
					if (xmladdbranch (doc.DocumentElement, "hwc:CBUSParameter", upd))
						al.Add (sCBUS);
				}
				else if (xmladdbranch (doc.DocumentElement, sCBUS, upd))
					al.Add (sCBUS);
			}
			return al;
		}
		public static ArrayList AddCor (string s, XmlDocument dst, bool bMaint)
		{
			return AddCor (s, dst, bMaint, false);
		}
		public static ArrayList AddCor (string s, XmlDocument dst, bool bMaint, bool upd)
		{
			// Load throws on a missing or malformed file before the target is assigned.
			doc = new XmlDocument ();
			doc.Load (s);
			return  AddCor (doc, dst, bMaint, upd);
		}
		static bool xmladdbranch (XmlNode xn, string s)
		{
			return xmladdbranch (xn, s, false);
		}
		/// <summary>
		/// Depth-first: a matching element is handled as a whole and its descendants are not
		/// searched, and a leaf ends the recursion. f ORs the results, so true means at least one
		/// match changed the target.
		/// </summary>
		static bool xmladdbranch (XmlNode xn, string s, bool upd)
		{
			XmlNode child = xn.FirstChild;
			bool f = false;
			if (child == null || xn.Name == s)
			{
				if (xn.NodeType == XmlNodeType.Element && xn.Name == s)
				{
					if (upd)
						f = changecorrattr (xn);
					else
						f = (addcorr (xn) != null);
				}
				return f;	//ISSUE: не добавляем дочерние ветки .... на всякий случай
			}
			while (child != null)
			{
				if (child.NodeType == XmlNodeType.Element)
					f |= xmladdbranch(child, s, upd);
				child = child.NextSibling;
			}
			return f;
		}
		private static bool xmlchangeattr (XmlNode xn, string s)
		{
			XmlNode child = xn.FirstChild;
			bool f = false;
			if (child == null || xn.Name == s)
			{
				if (xn.NodeType == XmlNodeType.Element && xn.Name == s)
					f |= changecorrattr (xn);
				return f;	//ISSUE: не добавляем дочерние ветки .... на всякий случай
			}
			while (child != null)
			{
				if (child.NodeType == XmlNodeType.Element)
					f |= xmlchangeattr(child, s);
				child = child.NextSibling;
			}
			return f;
		}
		
		/// <summary>
		/// True when both nodes have the same attribute count and each attribute of x1 has an
		/// equal-valued namesake in x2; order does not matter.
		/// </summary>
		static bool SameAttributes (XmlNode x1, XmlNode x2)
		{
			if (x1.Attributes.Count != x2.Attributes.Count)
				return false;
			foreach (XmlAttribute a in x1.Attributes)
			{
				bool f = false;
				foreach (XmlAttribute a2 in x2.Attributes)
				{
					if (a.Name == a2.Name)
					{
						if (a.Value == a2.Value)
							f = true;
						break;
					}
				}
				if (!f)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Rebuilds in the target the element path from the root down to xn. Intermediate levels
		/// match by name only, and missing ones are created empty. At the last level a same-named
		/// sibling whose OpModeKey and FreqTypeKey equal xn's (where xn has them) is replaced by a
		/// deep copy of xn. Returns the inserted or replaced node, or null when nothing changed.
		/// </summary>
		static XmlNode addcorr (XmlNode xn)
		{
			ArrayList np = new ArrayList();
			XmlNode node = xn;
			//составление списка имен узлов на пути к корневому элементу
			while (node != null)
			{
				// Inserting at 0 leaves np ordered root first, e.g. root, a, b for an element b
				// inside a.
				np.Insert (0, node.Name);
				node = node.ParentNode;
				if (node == null || node.NodeType == XmlNodeType.Document)
					break;
				
			}
			//заполнение свойств, по которым узел идентифицируется
			XmlAttribute[] at = { xn.Attributes["OpModeKey"], xn.Attributes["FreqTypeKey"] };
			//поиск соответствующего узла
			XmlNode u = zendenix;
			// i is the index of xn's own name and j the depth being matched; u steps down one
			// level per pass.
			for (int i = np.Count - 1, j=0; j <= i; j++)
			{
				u = u.FirstChild;
				node = u;
				while (node != null) 
				{
					if ((node.NodeType == XmlNodeType.Element) && 
						(node.Name == (string) np[j]))
					{
						if (j != i) 
							break;
						else 
						{
							bool found = false;
							// found ends true only if every key attribute xn has exists on node
							// with the same value; keys xn lacks are ignored.
							foreach (XmlAttribute a in at)
							{
								if (a != null) 
								{
									found = false;
									XmlAttribute oa = node.Attributes[a.Name];
									if (oa != null && oa.Value == a.Value)
										found = true;
									else
										break;
								}
								else
									found = true;
							}
							if (found)
							{		//устанавливаем, если не пустая 
								// An empty xn whose attributes already equal the target's counts
								// as no change.
								if (xn.ChildNodes.Count==0 && SameAttributes (node, xn))
									return null;
								else
									return u.ParentNode.ReplaceChild (zendenix.ImportNode (xn, true), node);
							}
						}
					}
					node = node.NextSibling;
				}
				//не нашли, добавляем или рекурсивно дополняем дерево до нужной ветви 
				if (node == null) 
				{
					if (j == i) 
						return u.ParentNode.AppendChild(zendenix.ImportNode (xn, true));
					else 
						node = u.AppendChild( (XmlNode) zendenix.CreateElement ((string) np[j]));
				}
				u = node;
				//Уточнение друг от друга идентичных узлов
				if (u.FirstChild == null && j == i - 1)
					//добавляем новый фрагмент
					return u.AppendChild(zendenix.ImportNode (xn, true));
			}
			return null;
		}
		/// <summary>
		/// Uses the same path walk as addcorr, but Name is also a key, and a matching element has
		/// xn's attributes merged rather than being replaced. Child nodes of xn are not copied into
		/// an existing match, while unmatched elements are still imported. Returns true when the
		/// target changed.
		/// </summary>
		static bool changecorrattr (XmlNode xn)
		{
			ArrayList np = new ArrayList();
			XmlNode node = xn;
			//составление списка имен узлов на пути к корневому элементу
			while (node != null)
			{
				np.Insert (0, node.Name);
				node = node.ParentNode;
				if (node == null || node.NodeType == XmlNodeType.Document)
					break;
				
			}
			//заполнение свойств, по которым узел идентифицируется
			XmlAttribute[] at = { xn.Attributes["OpModeKey"], xn.Attributes["FreqTypeKey"], xn.Attributes["Name"] };
			//поиск соответствующего узла
			XmlNode u = zendenix;
			for (int j = np.Count - 1, i = 0; i <= j; i++)
			{
				u = u.FirstChild;
				node = u;
				while (node != null) 
				{
					if ((node.NodeType == XmlNodeType.Element) && (node.Name == (string) np[i]))
					{
						if (i != j) 
							break;
						else 
						{
							bool found = false;
							foreach (XmlAttribute a in at)
							{
								if (a != null) 
								{
									found = false;
									XmlAttribute oa = node.Attributes[a.Name];
									if (oa != null && oa.Value == a.Value)
										found = true;
									else
										break;
								}
								else
									found = true;
							}
							if (found)
							{		//устанавливаем, если не пустая 
								if (xn.ChildNodes.Count==0 && SameAttributes (node, xn))
									return false;
								else   
								{
									return UpdateAttributes (node, xn);
								}
							}
						}
					}
					node = node.NextSibling;
				}
				//не нашли, добавляем или рекурсивно дополняем дерево до нужной ветви 
				if (node == null) 
				{
					if (i == j) 
						return !(u.ParentNode.AppendChild(zendenix.ImportNode (xn, true)) == null);
					else 
						node = u.AppendChild( (XmlNode) zendenix.CreateElement ((string) np[i]));
				}
				u = node;
				//Уточнение друг от друга идентичных узлов
				if (u.FirstChild == null && i == j - 1)
					//добавляем новый фрагмент
					return !(u.AppendChild(zendenix.ImportNode (xn, true)) == null);
			}
			return false;
		}
		/*
		change attributes in x1 to x2 attributes
		*/
		static bool UpdateAttributes (XmlNode x1, XmlNode x2)
		{
			// Existing names take x2's value and missing names are created in the target document,
			// while attributes only on x1 stay. Returns true if anything was set or added.
			bool bres = false;
			foreach (XmlAttribute a2 in x2.Attributes)
			{
				bool f = false;
				foreach (XmlAttribute a1 in x1.Attributes)
				{
					if (a1.Name == a2.Name)
					{
						f = true;
						if (a1.Value != a2.Value)
						{
							a1.Value = a2.Value;
							bres = true;
						}
					}
				}
				
				if (!f)
				{
					XmlAttribute a = zendenix.CreateAttribute (a2.Name);
					a.Value = a2.Value;
					x1.Attributes.Append (a);
					bres = true;
				}
			}
			return bres;
		}
	}


	/* аргументы событий проверки файла */
	public class VfyEventArgs : EventArgs {
		public int level;
		public string severity;
		public string message;
		/// <summary>
		/// Indexed by level, from 0 for Information to 5 for Fatal.
		/// </summary>
		private string[] errs = {"Information", "Warning", "Minor error", "Error", "Severe", "Fatal"};
		public VfyEventArgs( int lvl, string msg)
		{
			level = lvl;
			// Out-of-range levels keep their number with a question mark, e.g. 7 gives "7?".
			if (lvl < 0 || lvl >= errs.Length)
				severity = lvl.ToString() + "?";
			else
				severity = errs[lvl];
			message = msg;
		}
	}
}
