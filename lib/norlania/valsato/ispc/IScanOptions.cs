namespace norlania.valsato.ispc
{

    /// <summary>
    /// Contains Torsara params for WinSUPR UI (application master). ScanOptions defines special options bas pp and scan methods.
    /// </summary>
    public interface IScanOptions : IParamsModelBase
    {

        /// <summary>
        /// These options extend IParamsModelBase and are meant for the UI rather than the WCF
        /// contract.
        /// </summary>
        bool PanRet { get; set; }
        bool ForceFindZero { get; set; }
        string CalibrationType { get; set; }
        string PreviewCalibrationType { get; set; }
    }

}
