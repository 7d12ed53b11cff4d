/*
 * Defines the public WCF scanner contract at interface version 17: connection, state, work folder,
 * scanner id and configs, Zendenix data, pan position and zero, preset scans, stopping and the
 * fan.
 */
using System.ServiceModel;
using melvania.lib.Interfaces;
using norlania.lib.math.scan;

namespace norlania.valsato.ispc
{
	/// <summary>
	/// Clients compare this value against ITorsaraVersionReporter.InterfaceVersion. Raise it
	/// whenever the public contract changes.
	/// </summary>
	public static class TorsaraInterfaceVersionStatic
	{
		/// <summary>
		/// A const is copied into each referencing assembly at compile time, so clients built
		/// against an older value keep that value until they are rebuilt.
		/// </summary>
		public const int InterfaceVersion = 17;
	}

	[ServiceContract]
	public interface ITorsaraModel
	{
		[OperationContract]
		bool TryToConnectScanner( int _id );

		[OperationContract]
		SPCState GetState();

		[OperationContract]
		string GetWorkFolder();

		[OperationContract]
		void SetWorkFolder( string _path );

		[OperationContract]
		int GetScannerID();

		[OperationContract]
		string[] GetScannerConfigs();

		[OperationContract]
		bool SetZendenix( byte[] _bxml );

		[OperationContract]
		double GetPanPosition();

		[OperationContract]
		void SetZero();

		[OperationContract]
		bool ScanFromPreset();

		[OperationContract]
		void Stop();

		[OperationContract]
		bool GetFanStatus();

		[OperationContract]
		void SetFanStatus( bool val );
	}
}
