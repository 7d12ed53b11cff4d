/*
 * Adds a deflection-system check to the communication verifier. inittables gathers the top nodes,
 * reads the DeflectionSystem attribute of hwc:ScannerIdentification and reports a minor error when
 * it is missing or unknown. verify then compares the stored and computed checksums the same way
 * FinilizeVerify does.
 */
using System.Xml;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using norlania.lib.math;
namespace zendenix.verify
{
	public class rprverifyDeflection : rprverifyCommunication
	{
		/// <summary>
		/// -1 marks a type that is not set or not recognised.
		/// </summary>
		protected DEFLECTIONSYSTEM m_deflection = (DEFLECTIONSYSTEM)(-1);
		public rprverifyDeflection(XmlDocument xd, vfyerror.VfyEventHandler veh)
			: base(xd, veh)
		{
		}
		protected override void inittables()
		{
			XmlNode hws = this.ExtractCommonTopNodes();
			this.m_deflection = this.CheckDeflectionSystemType(hws);
			if (this.m_deflection == (DEFLECTIONSYSTEM)(-1))
				m_verrors.RaiseVfyEvent(hws, eventcode.MINOR_ERROR, "Deflection system type not defined");
		}
		/// <summary>
		/// Value matching is exact and case-sensitive, so "spherical" yields -1; a null node or one
		/// without attributes also yields -1.
		/// </summary>
		protected DEFLECTIONSYSTEM CheckDeflectionSystemType(XmlNode xn)
		{
			// initialize deflection type attribute
			DEFLECTIONSYSTEM retVal = (DEFLECTIONSYSTEM) (-1);
			XmlNode xat;
			if (xn != null)
			{
				XmlAttributeCollection xac = xn.Attributes;
				if (xac.Count != 0)
				{
					xat = xac["DeflectionSystem"];
					if (xat != null)
					{
						switch (xat.Value)
						{
						case "None":
							retVal = DEFLECTIONSYSTEM.None;
							break;
						case "Spherical":
							retVal = DEFLECTIONSYSTEM.SPHERICAL;
							break;
						case "OEMDeflectionA":
							retVal = DEFLECTIONSYSTEM.OEMDeflectionA;
							break;
						default:
							retVal = (DEFLECTIONSYSTEM)(-1);
							break;
						}
					}
				}
			}
			return retVal;
		}
		public override void verify()
		{
			this.inittables();
			CheckSum ckSum = new CheckSum();
			RelPrvContent.ComputeCheckSum(m_doc.DocumentElement, ckSum);
			XmlAttribute xat = m_doc.DocumentElement.Attributes["CheckSum"];
			if (xat == null)
			{
				m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
				return;
			}
			string chk = xat.Value;
			int i = int.Parse(chk);
			if (i != ckSum.Value)
			{
				m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
			}
		}
	}
}
