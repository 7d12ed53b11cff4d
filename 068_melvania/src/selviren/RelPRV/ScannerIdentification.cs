/*
 * Holds a scanner's identity fields, which SetValue writes together and getter-only properties
 * read back.
 */
namespace melvania.lib.RelPRV
{
	public class ScannerIdentification
	{
		DEFLECTIONSYSTEM m_DeflectionSystem = DEFLECTIONSYSTEM.UNDEF;
		string m_ProcessingClass;
		string m_ScannerId;
		string m_ScannerLabel;
		bool m_MaintMode;
		int m_ScannerRepairSeq;
		int m_ZENDENIXVersion;

		public DEFLECTIONSYSTEM DeflectionSystem { get { return m_DeflectionSystem; } }
		public string ProcessingClass { get { return m_ProcessingClass; } }
		public string ScannerLabel { get { return m_ScannerLabel; } }
		public int ZENDENIXVersion { get { return m_ZENDENIXVersion; } }
		public string ScannerId { get { return m_ScannerId; } }
		public int ScannerRepairSeq { get { return m_ScannerRepairSeq; } }
		public bool MaintMode { get { return m_MaintMode; } }

		/// <summary>
		/// Requires a non-null id, label and processing class and a known deflection system;
		/// maintenance mode waives only the deflection check, so a fresh instance fails.
		/// </summary>
		public bool IsCorrect()
		{
			return 
				(m_ScannerId != null) && 
				(m_ScannerLabel != null) && 
				(m_ProcessingClass != null) && 
				((m_DeflectionSystem != DEFLECTIONSYSTEM.UNDEF) || MaintMode);
		}

		/// <summary>
		/// Overwrites every field, null strings included, so IsCorrect then reflects only this
		/// call.
		/// </summary>
		public void SetValue(string _id, string _label, string _class, DEFLECTIONSYSTEM _defl, 
			bool _maint, int _rs, int _ver)
		{
			m_DeflectionSystem	= _defl;
			m_ProcessingClass	= _class;
			m_ScannerId			= _id;
			m_ScannerLabel		= _label;
			m_ScannerRepairSeq	= _rs;
			m_ZENDENIXVersion		= _ver;
			m_MaintMode			= _maint;
		}
	}

}
