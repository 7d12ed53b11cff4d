/*
 * Verifies a communication-only parameter file. It indexes every child of PARAMETERS and every
 * child of hwc:HardwareConfiguration by node name in m_topnodest, then compares the root's
 * CheckSum attribute with a checksum computed over the root element.
 */
using System;
using System.Collections;
using System.Xml;
using bs.Plugins;
using melvania.lib.RelPRV;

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
        /// Hashtable.Add throws on a repeated name, including a hardware child that shares a name
        /// with a top-level child. A missing hwc:HardwareConfiguration throws when the code reads
        /// FirstChild. Every non-comment child, text nodes included, is added under its Name. The
        /// return value is the hwc:ScannerIdentification node, or null when there is none.
        /// </summary>
        public XmlNode ExtractCommonTopNodes()
        {
            m_topnodest = new Hashtable();

            XmlNode xn = findpath(m_doc, "PARAMETERS", true);    // will throw if not found 
            m_topnodest.Add("PARAMETERS", xn);
            for (xn = xn.FirstChild; xn != null; xn = xn.NextSibling)
            {
                 if (xn.NodeType != (XmlNodeType.Comment))
                 {
                    m_topnodest.Add(xn.Name, xn);
                 }
            }
            
            for (xn = ((XmlNode)m_topnodest["hwc:HardwareConfiguration"]).FirstChild; xn != null; xn = xn.NextSibling)
            {
                if (xn.NodeType != (XmlNodeType.Comment))
                {
                    m_topnodest.Add(xn.Name, xn);
                }
            }

            xn = (XmlNode)m_topnodest["hwc:ScannerIdentification"];

            return xn;
        }
        public override void verify()
        {
            inittables();
            FinilizeVerify();
        }
        /// <summary>
        /// A missing attribute and a wrong value raise the same error on the root's first child. A
        /// non-numeric CheckSum makes Int32.Parse throw, and that exception is not caught here.
        /// </summary>
        protected void FinilizeVerify()
        {
            CheckSum cs = new CheckSum();

            RelPrvContent.ComputeCheckSum(m_doc.DocumentElement, cs);
            XmlAttribute xa = m_doc.DocumentElement.Attributes["CheckSum"];
            if (xa == null)
                m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
            else if (Int32.Parse(xa.Value) != cs.Value)
                m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
        }
    }
}
