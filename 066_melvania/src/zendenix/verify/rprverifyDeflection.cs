/*
 * Adds a deflection-system check to the communication verification. It reads the DeflectionSystem
 * attribute of hwc:ScannerIdentification, reports a minor error when the value is missing or not
 * recognized, and then runs the same checksum comparison as the base class.
 */
using System;
using System.Xml;
using melvania.lib.RelPRV;

namespace zendenix.verify
{
    public class rprverifyDeflection : rprverifyCommunication
    {
        /// <summary>
        /// Stays UNDEF until inittables runs; verify calls inittables first.
        /// </summary>
        protected DEFLECTIONSYSTEM m_deflection = DEFLECTIONSYSTEM.UNDEF;
        public rprverifyDeflection(XmlDocument xd, vfyerror.VfyEventHandler veh)
            : base(xd, veh)
        {
        }
        protected override void inittables()
        {
            XmlNode xn = base.ExtractCommonTopNodes();

            // A null scanner identification node also yields UNDEF, and in that case the event
            // below carries a null location.
            m_deflection = CheckDeflectionSystemType(xn);

            if (m_deflection == DEFLECTIONSYSTEM.UNDEF)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.MINOR_ERROR, "Deflection system type not defined");
            }
        }
        /// <summary>
        /// Matches exactly and case-sensitively "None", "Spherical" and "OEMDeflectionA". Any other
        /// value, a missing attribute or a node with no attributes gives UNDEF.
        /// </summary>
        protected DEFLECTIONSYSTEM CheckDeflectionSystemType(XmlNode xn)
        {
            DEFLECTIONSYSTEM ds = DEFLECTIONSYSTEM.UNDEF; 

            if (xn != null)
            {
                XmlAttributeCollection xtc = xn.Attributes;
                if (xtc.Count != 0)
                {
                    XmlNode xnattr = xtc["DeflectionSystem"];
                    if (xnattr != null)
                    {
                        switch (xnattr.Value)
                        {
                            case "None":
                                {
                                    ds = DEFLECTIONSYSTEM.None;
                                }
                                break;
                            case "Spherical":
                                {
                                    ds = DEFLECTIONSYSTEM.SPHERICAL;
                                }
                                break;
                            case "OEMDeflectionA":
                                {
                                    ds = DEFLECTIONSYSTEM.OEMDeflectionA;
                                }
                                break;
                            default:
                                {
                                    ds = DEFLECTIONSYSTEM.UNDEF;
                                }
                                break;                           
                        }
                    }
                }
            }

            return ds;
        }
        public override void verify()
        {
            inittables();
            // Repeats the checksum comparison from FinilizeVerify. A missing CheckSum attribute or
            // a mismatch raises the same error, and a non-numeric CheckSum throws.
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
