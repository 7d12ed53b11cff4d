namespace melvania.sc.DspInfo
{
	//-	The described errors IDs warnings and error that notified by ERROR register
	//--------------------------------------------------------------------------------------------------------------------
	public enum ERR
	{
		NONE = 0,
		/// <summary>
		/// Global faults use codes 1-3; motor errors start at 101 and each following name adds one,
		/// e.g. FLT = 102.
		/// </summary>
		GOVC = 0x01, GUNDV12 = 0x02, GUNDV20 = 0x03,
		OVC = 101, FLT, OVT, UNKNOWN, VMAX, TIMEOUT, VEL, ACC, SIGN, INIT, 
		ROTVEL, SFORCE, STALL, TANG, BUSY, ANG, WPROT, NHNIDX, 
		VUNSAFE0, VUNSAFE1, VUNSAFE2, VUNSAFE3, VUNSAFE4,
	}
}
