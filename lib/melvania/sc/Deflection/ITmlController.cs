/*
 * Defines access to a TML motor controller: port, axis and transport configuration, setup and
 * lifecycle calls, read-only and writable controller values, and motion commands.
 */
namespace melvania.sc.Deflection
{
	/// <summary>
	/// Access to a TML motor controller
	/// </summary>
	public interface ITmlController
	{
		bool EmulationMode { get; set; }
		bool DetailedLog { get; set; }
		bool Blocked { get; }
		void Unblock();
		string Id { get; }
		/// <summary>
		/// Ts is the ITmlTransport the controller talks through; TmlBuilderBase gives it an
		/// MCBspTmlTransport bound to TmlPort.
		/// </summary>
		ITmlTransport Ts { get; set; }

		/// <summary>
		/// Takes an array of TmlSetup entries, such as the ones TmlPan builds from its TML_
		/// hashtable keys.
		/// </summary>
		void Setup(TmlSetup[] p);
		void Open();
		void EmergencyStop();
		bool Sync();

		int TmlPort { get; set; }
		int TmlAxis { get; set; }
		string RoleName { get; set; }
		double VelocityFactor { get; set; }

		// read only values
		int APOS { get; }
		double ASPD { get; }
		int IA { get; }
		int IB { get; }
		int IC { get; }
		int IQ { get; }
		int UAREF { get; }
		int UBREF { get; }
		int UCREF { get; }
		int UQREF { get; }
		int SPDERR { get; }
		int POSERR { get; }
		int IMAXPROT { get; }
		int THETA { get; }
		int ELPOS { get; }
		int CAPPOS { get; }
		int MSR { get; }
		int MER { get; }
		int SRL { get; }
		int SRH { get; }
		int MCR { get; }

		// read/write values
		double CSPD { get; set; }
		double CACC { get; set; }
		int CPOS { get; set; }
		int PCR { get; set; }
		int REFTST { get; set; }
		int RINCTST { get; set; }

		// commands
		void Upd();
		void ModeSp1();
		void ModePp1();
		void ModeTt();
		void Cpr();
		void Tum0();
		void Stp();
		void AxisOn();
		void AxisOff();
		void Reset();
		void FaultR();
	}
}
