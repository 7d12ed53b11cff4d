namespace norlania.lib.math.scan {

    using System;

	/// <summary>
	/// Here ALL is its own bit (0x10), not the union of ONCE, BEFORE and AFTER. Code that tests for
	/// ALL does not match a value of 0x07, so keep these values separate from
	/// ScanCalibrationOptions.
	/// </summary>
	[Flags]
	public enum CalibrSect {
		NONE			= 0x00, 
		ONCE			= 0x01, 
		BEFORE			= 0x02, 
		AFTER			= 0x04,
		ALL				= 0x10,
		LASERSHUTTER	= 0x08,
	}

	public enum CheckDensityError {
		NoError = 0,
		LowHDensity,
		HighHDensity,
		LowVDensity,
		HighVDensity,
	}
		
    /// <summary>
    /// This is a data contract, and each member is serialized under its field name. Renaming a
    /// field changes the wire name, so a peer built with the old name leaves that field at its
    /// default.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public struct ConfigModeParams {
        [System.Runtime.Serialization.DataMember]
        public int NPass;
        [System.Runtime.Serialization.DataMember]
        public string configName;
        [System.Runtime.Serialization.DataMember]
        public double BytesPerPoint;
        [System.Runtime.Serialization.DataMember]
        public double PointsRate;
        [System.Runtime.Serialization.DataMember]
        public double CompressCf;
    }

	/// <summary>
	/// Both faces are selected by Front | Back, which is 3.
	/// </summary>
	[Flags]
	public enum PreviewMask : int {
		Front	= 1,
		Back	= 2
	}

	/// <summary>
	/// The low three bits are the calibration choices. The other bits are independent switches that
	/// can be OR-ed with them. For example, CALIBR_BEFORE | CREATE_2D_IMAGE is 0x12.
	/// </summary>
	[Flags]
	public enum ScanCalibrationOptions : int {
		NONE	 = 0x00, 
		CALIBR_ONCE= 0x01, 
		CALIBR_BEFORE = 0x02, 
		CALIBR_AFTER = 0x04,
		/// <summary>
		/// CALIBR_ALL is 0x07, the union ONCE | BEFORE | AFTER. Adding another calibration bit
		/// means updating this value as well.
		/// </summary>
		CALIBR_ALL = 0x07,
		PAN_RETURN2ORIG = 0x08,
		CREATE_2D_IMAGE	= 0x0010,
		RESET_PAN_TOZERO= 0x0020,
		ForceRTImage  = 0x0040
	}

}
