/*
 * Verifies documents that need only the communication checks. verify first gathers the top-level
 * nodes, then compares the document's stored CheckSum attribute with one computed over the
 * document element. ExtractCommonTopNodes also serves the base entry point and subclasses as the
 * common way to fill m_topnodest.
 */
using System.Xml;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using norlania.lib.math;
using System.Collections;
namespace zendenix.verify
{
	public class rprverifyCommunication : rprverifyBase
	{
		public rprverifyCommunication(XmlDocument xd, vfyerror.VfyEventHandler veh)
			: base(xd, veh)
		{
		}
		public rprverifyCommunication(XmlDocument xd)
			: base(xd)
		{
		}
		protected override void inittables()
		{
			ExtractCommonTopNodes();	
		}

		/// <summary>
		/// Extract the top level nodes from the document.
		/// Presently it excludes comment nodes...
		/// </summary>
		public XmlNode ExtractCommonTopNodes()
		{
			// Extract the top level nodes from the document.
			m_topnodest = new Hashtable();
			// Throws if the document has no PARAMETERS element. Both loops key nodes by qualified
			// name, and Hashtable.Add throws ArgumentException on a name already stored, including
			// one found under both PARAMETERS and hwc:HardwareConfiguration.
			XmlNode xct = findpath(m_doc, "PARAMETERS"); // verifyrprDocument must start with Parameters element
			m_topnodest.Add("PARAMETERS", xct);
			xct = xct.FirstChild;
			while (xct != null)
			{
				if (xct.NodeType != XmlNodeType.Comment)
					m_topnodest.Add(xct.Name, xct);
				xct = xct.NextSibling;
			}
			xct = ((XmlNode)m_topnodest["hwc:HardwareConfiguration"]).FirstChild;
			while (xct != null)
			{
				if (xct.NodeType != XmlNodeType.Comment)
					m_topnodest.Add(xct.Name, xct);
				xct = xct.NextSibling;
			}
			
			// Null when hwc:ScannerIdentification is absent, since the Hashtable indexer returns
			// null for a missing key.
			XmlNode headstatus = (XmlNode)m_topnodest["hwc:ScannerIdentification"];
			return headstatus;
		}

		public override void verify()
		{
			this.inittables();
			this.FinilizeVerify();
		}

		protected void FinilizeVerify()
		{
			CheckSum ckSum = new CheckSum();
			RelPrvContent.ComputeCheckSum(m_doc.DocumentElement, ckSum);
			XmlAttribute xat = m_doc.DocumentElement.Attributes["CheckSum"];
			if (xat == null)
			{
				m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
				return;
			}
			// A missing attribute is reported and ends the check; otherwise the stored text is
			// read as an int and compared with the computed value.
			string chk = xat.Value;
			int i = int.Parse(chk);
			if (i != ckSum.Value)
			{
				m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
			}
		}
	}
}
