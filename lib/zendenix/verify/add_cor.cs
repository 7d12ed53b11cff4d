using System;
using System.Xml;
using System.Collections;

namespace zendenix.verify
{
	public class add_cor
	{

		// added as requested to support project
		public const string sAmp = "corr:AmpCorrection";
		public const string sDistAmpl = "corr:C.DistAmpl";   // do not add this one for subset project
		public const string sDistDist = "corr:C.DistDist";   // do not add this one for subset project
		public const string sGain = "corr:C.Gain";			// do not add this one for subset project
		
		public const string sTempBoard = "corr:C.LTempBoard";
		public const string sTempLaser = "corr:C.LTempLaser";
		public const string sTempRec = "corr:C.LTempReceiver";
		public const string sMarkerData = "corr:C.MarkerData";
		
		public const string sPhase = "corr:C.PhaseInfo";
		public const string sSpherical = "corr:SphericalDeflectionSystem";
		public const string sHV = "hwc:HVCorrectionPC";
		public const string sCBUS = "hwc:CBUS_Settings";
		public const string sDeflSys0 = "hwc:TmlMotor_0_Parameters";   // do not add this one - needs changing element
		public const string sDeflSys = "hwc:TmlMotor_1_Parameters";   // do not add this one - needs changing element
		public const string sCam = "corr:CameraSet";
		

		// list of well known paths  added June 2007
		// might have to be extended in future
		static XmlDocument doc;
		/// <summary>
		/// Destination document shared by the static helpers. Each AddCor call overwrites it, so
		/// concurrent calls would interfere.
		/// </summary>
		static XmlDocument zendenix;
		
		/*
		 * add the root elmenet of these fragment files  to the xbr file
		 * this assumes that the fragments conform to the spec - we do not
		 * make any sort of checks on their legality, 
		 * and we assume that the path structure is OK
 		 * Only single paths are handled at present
 		 * assumption is that no 	maintainer only pathes are used.
 		 * Note in bVerify we check for the maintainer strings before  declaring tat it is maintainer.
 		
		 * copy maker for smaller item
		 */
        public static ArrayList AddCor(string s, XmlDocument dst)
		{
		  return AddCor(s,  dst, true);
		}
        
        static public ArrayList AddCor(XmlDocument _doc, XmlDocument dst, bool bMaint)
		{
		  return AddCor(_doc,  dst, bMaint,false);
		}


        // do not add the attribute changing elements
        static public ArrayList AddCor(XmlDocument _doc, XmlDocument dst, bool bMaint, bool upd)
		{
		  ArrayList al = new ArrayList();
		  zendenix = dst;
		  doc = _doc;
		  
		  // Every search starts at doc.DocumentElement, so a leading XML declaration or comment
		  // does not hide the branches under the root.
		  if (xmladdbranch(doc.DocumentElement, sAmp,upd))
		    al.Add(sAmp);
		  if (xmladdbranch(doc.DocumentElement, sCam,upd))
		    al.Add(sCam);
		  if (xmladdbranch(doc.DocumentElement, sMarkerData,upd))
		    al.Add(sMarkerData);
		  if (xmladdbranch(doc.DocumentElement, sPhase,upd))
		    al.Add(sPhase);
		  if (xmladdbranch(doc.DocumentElement, sSpherical,upd))
		     al.Add(sSpherical);
		  // The motor parameter elements always only update attributes on a matching node and
		  // never take the add path, whatever upd is.
		  if (xmlchangeattr(doc.DocumentElement, sDeflSys0))
		     al.Add(sDeflSys0);
		  if (xmlchangeattr(doc.DocumentElement, sDeflSys))
		     al.Add(sDeflSys);
          if (bMaint)
          {
			if (xmladdbranch(doc.DocumentElement, sDistAmpl,upd))
		    	al.Add(sDistAmpl);
			if (xmladdbranch(doc.DocumentElement, sDistDist,upd))
		    	al.Add(sDistDist);
			if (xmladdbranch(doc.DocumentElement, sGain,upd))
		    	al.Add(sGain);
			if (xmladdbranch(doc.DocumentElement, sTempBoard,upd))
		    	al.Add(sTempBoard);
			if (xmladdbranch(doc.DocumentElement, sTempLaser,upd))
		    	al.Add(sTempLaser);
			if (xmladdbranch(doc.DocumentElement, sTempRec,upd))
		    	al.Add(sTempRec);
			if (xmladdbranch(doc.DocumentElement, sHV,upd))
		   		 al.Add(sHV);
			// In update mode the element searched for is hwc:CBUSParameter, but the list entry
			// recorded is still sCBUS.
			if (upd)
			{
			 if (xmladdbranch(doc.DocumentElement, "hwc:CBUSParameter",upd))
		    	al.Add(sCBUS);
			}else
			{
			 if (xmladdbranch(doc.DocumentElement, sCBUS,upd))
		    	al.Add(sCBUS);
			}	
		  }
		  // Holds the names of the sections that were added or changed. It is empty if nothing was
		  // merged.
		  return al;
		}
		
		static public ArrayList AddCor(string s, XmlDocument dst, bool bMaint)
		{
		  return AddCor(s,dst,bMaint,false);
		}
		
        static public ArrayList AddCor(string s, XmlDocument dst, bool bMaint, bool upd)
		{
		    doc = new XmlDocument();
		    doc.Load(s);
			return AddCor(doc ,dst, bMaint,upd);
		}
			
		// xn is a fragment file loaded -  now need to move the branches together
		
	     // check for the existance of the element - using  path.  If yes add it to the
		// destination, by duplicating the path and surrounding it
		   static bool xmladdbranch( XmlNode xn, string s)
	    {
	     return xmladdbranch(xn, s, false);
		}
		   static bool xmladdbranch( XmlNode xn, string s, bool upd)
	    {
	      XmlNode xk = xn.FirstChild;
	      bool b = false;
	      // Recursion stops at the first element whose name matches, so nested elements with the
	      // same name below a match are not visited.
	      if ((xk != null)&&(xn.Name != s))
	      while(xk != null)
	      {
	        if (xk.NodeType == System.Xml.XmlNodeType.Element)
		     b |= xmladdbranch(xk,s,upd);   // check any branches above 
	        xk = xk.NextSibling;
	      }
	      else if (xn.NodeType == System.Xml.XmlNodeType.Element)
	      if (xn.Name == s)
	      {
	         if (upd)
	         	b = changecorrattr(xn);
	         else
	            b = (addcorr(xn) != null);
	      }
	      return b;
		}
		
		// complete hack of xmladdbranch to change nodes whos depth is one
		// ie the node we mssed out in xmladdbranch()
	      static bool xmlchangeattr( System.Xml.XmlNode xn, string s)
	    {
	      System.Xml.XmlNode xk = xn.FirstChild;
	      bool b = false;
	      if ((xk != null)&&(xn.Name != s))
	      while(xk != null)
	      {
	        if (xk.NodeType == System.Xml.XmlNodeType.Element)
		     b |= xmlchangeattr(xk,s);   // check any branches above 
	        xk = xk.NextSibling;
	      }
	      else if (xn.NodeType == System.Xml.XmlNodeType.Element)
	      if (xn.Name == s) 
	         b = changecorrattr(xn);
	      return b;
		}

        static bool SameAttributes(System.Xml.XmlNode x1, System.Xml.XmlNode x2)
        {
            // Two nodes count as equal only when they have the same number of attributes and every
            // name/value pair in one appears in the other. Attribute order is ignored.
            if (x1.Attributes.Count != x2.Attributes.Count) return false;
            foreach (System.Xml.XmlAttribute a1 in x1.Attributes)
            {
                bool fnd=false;
                foreach (System.Xml.XmlAttribute a2 in x2.Attributes)
                {
                    if (a1.Name != a2.Name) continue;
                    // A name match with a different value ends the search, because attribute names
                    // are unique within an element.
                    if (a1.Value != a2.Value) break;
                    fnd = true;
                    break;
                }
                if (!fnd) return false;
            }
            return true;
        }

        // now with too many attributes on all the XML objects - use path !
       // Xmladdbranch that also compares to check that the node does not exist- if 
		// it does not we create it.
		// we need this because the original no longer has the enclosing DSCriptionPC part
		// - we will analyse and build this if we need to
        // it is not clear if there is a builtin way to do this,but since we have already
		// done a smilar sort of thing, I have tried to mimic the approach here. 
		static System.Xml.XmlNode addcorr( System.Xml.XmlNode xn)
		{
		   bool pass=false;
		   ArrayList pth = new ArrayList();  // for storing the full pathname of this element
		   // we are ASSUMING that there are no siblings between the levels of nodes.
		   // so this will not work for some more complicated constructs such as we hvae
		   // in dist file - they are parallel on a child node level - esp data array type things
		   // but also things like corr:cameraset and corr:phase only work like this - the child
		   // nodes get inserted - with these conventional methods - not necesarily where cambus would.
		   System.Xml.XmlNode ink = xn;
		   System.Xml.XmlAttribute a;
		   System.Xml.XmlAttribute[] attr;
		   while ( ink != null) 
		   {
		    // Builds the element names from the root down to xn, excluding the document node. For
		    // example, the path might be [root, corr:X, leaf].
		    pth.Insert(0,ink.Name);
		    ink = ink.ParentNode;
		    if (ink == null)
		       break;
		    if (ink.NodeType == XmlNodeType.Document )    // ignore the last part of this path, which is the document
		       break;
		   }
		   // now compare the name/value pairs of the last two elements in the path to
		   // check uniqueness
		   attr = new XmlAttribute[]{xn.Attributes["OpModeKey"],xn.Attributes["FreqTypeKey"]};  
		   int i;
		   // Each level of the path is matched only by name, and the first element with that name
		   // is taken, so matching sibling branches after it are never searched.
		   System.Xml.XmlNode fxn = zendenix;
		   for (i=0; i<pth.Count; i++)
		   {
		      // find the matched nodes
		     System.Xml.XmlNode par = fxn;
		     fxn = fxn.FirstChild;
		     ink = fxn;
		     for(; ink != null; ink = ink.NextSibling)
		     {
		       if (ink.NodeType == XmlNodeType.Element)
		       if (ink.Name == (string)pth[i])
		       {
		         if (i != pth.Count-1)  // we are not at the leaf node yet
		          break;
		         // we are at the end - the question is now about the
		         // attributes. We match them if they all match, all must match
				
		         pass = false;
		         // Only the key attributes that xn actually carries are compared. If xn carries
		         // none of them, any node with the same name at the leaf level matches.
		         foreach (XmlAttribute at in attr)
		         {
		           if (at != null)
		           {
		           	a = ink.Attributes[at.Name];
		           	pass = ((a != null) && (a.Value == at.Value));
		           	if (pass)
		           		continue;  // all tests so far are passes
		           	break;  // on first fail
		           }
		           pass = true;
		         }
		         if (pass)
		         {
		           // at this point if all attrbiutes passed we found it
		           // this xn is identical
		           // - or is it??  had to add a check - do we have the right element XML
		           // we must check their attributes proper to avoid fakes
		           if (xn.ChildNodes.Count==0 && SameAttributes(ink, xn))
		             return null;
		           // The imported copy replaces the matched node completely, child elements
		           // included.
		           return fxn.ParentNode.ReplaceChild(zendenix.ImportNode(xn,true), ink);
		         }
		       }
		     }
		     // we didn't find the path segment in the doc, we need to create the path
		     // segments for it to be import compliant.  If this is the end node of the path
		     // then we can just import it to the document and add it at the end
		     if (ink == null)
		     {
		       // At the leaf level nothing matched, so the copy is appended as a new sibling under
		       // the same parent.
		       if (i == pth.Count-1)            
		         return par.AppendChild(zendenix.ImportNode(xn,true));
		       // otherwise we are within the path
		       ink = par.AppendChild((XmlNode)zendenix.CreateElement((string)pth[i]));
		     }
		     fxn = ink;
		     // final check fails if no children of the end node - so add as final second defence
		     if ((fxn.FirstChild == null)&&(i==pth.Count-2))
		       return fxn.AppendChild(zendenix.ImportNode(xn,true));
		   }
		   return null;
		}  
		
		/* fixes failures in above if there is a node that has the same path and
		 * but different hardware codings and the parts we need to add for the basis file
		 * to work can get clobbered in the browser cutdown by the time that the BasisMaintainer
		 * is using it. Pattern comparison is problematic. Compareing every attribute in every
		 * nested layer is absolute overkill. What about the innermost element, and their names
		 * alone?????
		* this new algorithm annotates and changes the values so that the 
 		* non-matching hardware ones can have the new data

		// algorithm : 
		// put the array in order
		// if done for either -> return
		// if match(inner) -> clobber / match   ---- if not match ---> annotate & continue 
		// else -> error
		 */
		static bool changecorrattr( System.Xml.XmlNode xn)
		{
		   bool pass=false;
		   ArrayList pth = new ArrayList();  // for storing the full pathname of this element
		   // we are ASSUMING that there are no siblings between the levels of nodes.
		   // so this will not work for some more complicated constructs such as we hvae
		   // in dist file - they are parallel on a child node level - esp data array type things
		   // but also things like corr:cameraset and corr:phase only work like this - the child
		   // nodes get inserted - with these conventional methods - not necesarily where cambus would.
		   System.Xml.XmlNode ink = xn;
		   System.Xml.XmlAttribute a;
		   System.Xml.XmlAttribute[] attr;
		   while ( ink != null) 
		   {
		    pth.Insert(0,ink.Name);
		    ink = ink.ParentNode;
		    if (ink == null)
		       break;
		    if (ink.NodeType == XmlNodeType.Document )    // ignore the last part of this path, which is the document
		       break;
		   }
		   // now compare the name/value pairs of the last two elements in the path to
		   // check uniqueness
		   attr = new XmlAttribute[]{xn.Attributes["OpModeKey"],xn.Attributes["FreqTypeKey"],xn.Attributes["Name"]};  
		   int i;
		   System.Xml.XmlNode fxn = zendenix;
		   for (i=0; i<pth.Count; i++)
		   {
		      // find the matched nodes
		     fxn = fxn.FirstChild;
		     ink = fxn;
		     for(; ink != null; ink = ink.NextSibling)
		     {
		       if (ink.NodeType == XmlNodeType.Element)
		       if (ink.Name == (string)pth[i])
		       {
		         if (i != pth.Count-1)  // we are not at the leaf node yet
		          break;
		         // we are at the end - the question is now about the
		         // attributes. We match them if they all match, all must match
		         pass = false;
		         foreach (XmlAttribute at in attr)
		         {
		           if (at != null)
		           {
		           	a = ink.Attributes[at.Name];
		           	pass = ((a != null) && (a.Value == at.Value));
		           	if (pass)
		           		continue;  // all tests so far are passes
		           	break;  // on first fail

		           }
		           pass = true;
		         }
		         if (pass)
		         {
		           // at this point if all attributes pass we found it
		           // however, we have to check the attributes of the found and the
		           // input file to see if they are all the same (ie IDENTICAL)
		           // to save work we could force the child count and the number of attributes 
		           // to be the same too - this would save checking too many levels of tree
		           if (xn.ChildNodes.Count==0 && SameAttributes(ink, xn))
		             return false;
		           // Only the attributes are merged. The children of the existing node are left as
		           // they are.
		           return UpdateAttributes(ink,xn);
		         }
		       }
		     }
		     // we didn't find the path segment in the doc, we need to create the path
		     // segments for it to be import compliant.  If this is the end node of the path
		     // then we can just import it to the document and add it at the end
		     if (ink == null)
		     {
		       if (i == pth.Count-1)
		         return fxn.ParentNode.AppendChild(zendenix.ImportNode(xn,true)) != null;
		       // otherwise we are within the path
		       ink = fxn.AppendChild((XmlNode)zendenix.CreateElement((string)pth[i]));
		     }
		     fxn = ink;
		     // final check fails if no children of the end node - so add as final second defence
		     if ((fxn.FirstChild == null)&&(i==pth.Count-2))
		       return fxn.AppendChild(zendenix.ImportNode(xn,true)) != null;
		   }
		   return false;  
    	}
	
        static bool UpdateAttributes(System.Xml.XmlNode x1, System.Xml.XmlNode x2)
        {
           bool change = false;
           // Copies every attribute from x2 into x1. Values that already match are left alone, and
           // attributes that exist only in x1 are kept.
           foreach (System.Xml.XmlAttribute a1 in x2.Attributes)
           {
           		bool fnd = false;
                foreach (System.Xml.XmlAttribute a2 in x1.Attributes)
                {
               		if (a1.Name != a2.Name) continue;
               		fnd = true;
                    if (a2.Value != a1.Value)
                    {
                    	a2.Value = a1.Value;
                    	change = true;
                    }
                }
                if (!fnd)
                {
                	// The attribute is created with only a qualified name, so a prefixed name gets
                	// no namespace URI.
                	System.Xml.XmlAttribute a3 = zendenix.CreateAttribute(a1.Name);
                    a3.Value = a1.Value;
                    x1.Attributes.Append(a3);
                    change = true;
                }
            }
        	return change;
        }
    }
}
