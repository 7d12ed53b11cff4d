/*
 * Holds the identity of one scanner: its id, label, processing class, deflection system,
 * maintenance flag, repair sequence and version. The fields start out null, UNDEF or zero and are
 * filled all at once by SetValue. IsCorrect then reports whether enough was supplied to treat the
 * identification as valid.
 */
using System;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;
using melvania.DataRepository;


namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Indentificazione scanner
    /// </summary>	
    public class ScannerIdentification
    {
        /// <summary>
        /// The field starts at UNDEF, so IsCorrect fails until SetValue supplies a real system,
        /// unless maintenance mode is set.
        /// </summary>
        private DEFLECTIONSYSTEM m_DeflectionSystem = DEFLECTIONSYSTEM.UNDEF;    // Tipo di sistema scanner
        private string m_ProcessingClass;   //DI SISTEMA, classe DSP
        private string m_ScannerId;         // Id univoco macchina (in genere coincide con ServerIdm)
        private string m_ScannerLabel;      // Riferimento di esercizio
        private bool m_MaintMode;              // Modo MANuten
        private Int32 m_ScannerRepairSeq;      //Progr. riparazione
        /// <summary>
        /// The version stays 0 until SetValue is called.
        /// </summary>
        private int m_ZENDENIXVersion;

        public DEFLECTIONSYSTEM DeflectionSystem
        {
            get { return m_DeflectionSystem; }
        }

        public string ProcessingClass
        {
            get { return m_ProcessingClass; }
        }

        public string ScannerLabel
        {
            get { return m_ScannerLabel; }
        }
        public int ZENDENIXVersion
        {
            get { return m_ZENDENIXVersion; }
        }

        public string ScannerId
        {
            get { return m_ScannerId; }
        }
        public Int32 ScannerRepairSeq
        {
            get { return m_ScannerRepairSeq; }
        }
        public bool MaintMode
        {
            get { return m_MaintMode; }
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        public ScannerIdentification()
        {

        }
        /// <summary>
        /// All three strings must be non-null, but empty strings pass. UNDEF is accepted only in
        /// maintenance mode. For example, SetValue("A","B","C",UNDEF,true,0,0) makes this return
        /// true, while the same call with false returns false.
        /// </summary>
        public bool IsCorrect()
        {
            return m_ScannerId != null && m_ScannerLabel != null && m_ProcessingClass != null
                && ((m_DeflectionSystem != DEFLECTIONSYSTEM.UNDEF) || (MaintMode == true));
        }
        /// <summary>
        /// This overwrites every field in one call with no checks, so IsCorrect is the way to
        /// validate the result.
        /// </summary>
        public void SetValue(string _id, string _label, string _class, DEFLECTIONSYSTEM _defl, bool _maint, Int32 _rs, int _ver)
        {
            m_DeflectionSystem = _defl;
            m_ProcessingClass = _class;
            m_ScannerId = _id;
            m_ScannerLabel = _label;
            m_ScannerRepairSeq = _rs;
            m_ZENDENIXVersion = _ver;
            m_MaintMode =_maint;

        }
    }
}
