using melvania.lib.RelPRV;
namespace melvania.CorrLib {
	/// <summary>
	/// Structure interface to access about Digital to Analog corrections
	/// </summary>
	public interface IDACorrData
	{
		/// <summary>
		/// Gain value if the data are listed by default
		/// </summary>
		double GainValue { get; }
		/// <summary>
		/// Amplitude corrections tables by default
		/// </summary>
		double[] DACorrTable { get; }
	}
}
