namespace melvania.SdkEx.Processing
{
	/// <summary>
	/// Numbers of the messages (MsgErr) the scan and processing runs show.
	/// </summary>
	public static class MsgErrArea
	{
		public const int EAR_DefaultAPPCancelScan = 13;
		public const int EAR_DefaultFAILScanOverheat = 16;
		public const int EAR_DefaultAPPScanListErrors = 19;
		public const int EAR_DefaultAPPProcessStarter = 20;
	}
}
