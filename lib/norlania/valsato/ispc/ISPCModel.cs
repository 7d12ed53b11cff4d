/*
 * Declares the main scanner-control contract on top of ITorsaraModel: preferences, power, scan
 * naming and directory, scanning and preview, image and raw scan-line reads, photos, tilt, camera,
 * logging and beeps. Members marked OperationContract travel over WCF, and their out parameters
 * come back in the reply. VersionReporter, GetCalculator, the angle and pixel converters and
 * GeneratePreviewPixtureContext lack the attribute and serve only in-process callers.
 */
using System.ServiceModel;
using melvania.lib.Interfaces;
using norlania.lib.math.scan;

namespace norlania.valsato.ispc
{
	/// <summary>
	/// Extends ITorsaraModel, so a service implementing it also serves the public interface-17
	/// operations.
	/// </summary>
	[ServiceContract]
	public interface ISPCModel : ITorsaraModel
	{
        ITorsaraVersionReporter VersionReporter { get; }

		[OperationContract]
		void CreateCalculator();

		/// <summary>
		/// Has no OperationContract, so the calculator object never crosses the service boundary,
		/// even though CreateCalculator is remotely callable.
		/// </summary>
		ICaldeLio.IScannerCalculator GetCalculator();

		[OperationContract]
		bool SavePreferences( byte[] _prefs, string fn );

		[OperationContract]
		bool SaveCurrentPreferences();

		[OperationContract]
		void PowerDown();
		
		[OperationContract]
		void ShutDown();

		[OperationContract]
		string GetScanFileName();

		[OperationContract]
		void SetScanFileName( string fileName );

		[OperationContract]
		double[] ConvertPixelsToRegions(SPCRectangle[] inr, string pixConverter);

		/// <summary>
		/// These converters work in opposite directions between int pixel arrays and double angle
		/// arrays, each taking a pixConverter string; only ConvertPixelsToRegions is remote.
		/// </summary>
		double[] ConvertPixelsToAngles( int[] points, string pixConverter );

		int[] ConvertAnglesToPixels( double[] points, string pixConverter );

		/// <summary>
		/// The default width of 185 is compiled into each caller, so a changed default takes effect
		/// only once those callers are rebuilt.
		/// </summary>
		string GeneratePreviewPixtureContext( int NX , int NY, double width=185 );

		[OperationContract]
		void NewScan();

		[OperationContract]
		bool Scan( ScanModeParams _scanPars );

		[OperationContract]
		byte[] GetPreview( out string converterString );

		[OperationContract]
		string GetPreviewContext();

		[OperationContract]
		string GetPreviewAsString();

		[OperationContract]
		string GetScanDirectory();

		[OperationContract]
		bool SetScanDirectory( string _dir );

		/// <summary>
		/// Returns the state flags together with log text, progress, tick values, ids, battery
		/// data, scan delay and an unmount flag, so one poll costs one round trip. pos and
		/// oldSessionID go in, and newPos and _sessionID come out, so a poller can hand them back
		/// on its next call.
		/// </summary>
		[OperationContract]
		SPCState GetStateDetails( long pos, out long newPos, out string logData, out int progress, 
			out long paramsTicks, out long imageTicks, 
			out long imageStartedTicks, out long imageUpdateTicks, out string _id, 
			string oldSessionID, out string _sessionID, out BatteryInfo _bi, 
			out int _scanDelay, out bool _umount );

		[OperationContract]
		bool Unmount();

		[OperationContract]
		string GetScannerDefaultConfig();

		[OperationContract]
		byte[] GetPreferences();

		[OperationContract]
		void SetPreferences( byte[] _pref );

		[OperationContract]
		int GetProgress();

		[OperationContract]
		bool Transfer( byte[] data, int len, int status );

		[OperationContract]
		string TransferedFileName();

		[OperationContract]
		bool RegisterZendenixFile( string path );

		[OperationContract]
		void SetParams( TorsaraParams torsaraParams, string _id, out long savedTimeStamp );

		[OperationContract]
		TorsaraParams GetParams();

		[OperationContract]
		void SetPanPosition( double ang );

		[OperationContract]
		void Park();

		[OperationContract]
		bool ParkingPositionSpecified();

		[OperationContract]
		void FindZero();

		[OperationContract]
		bool IsEmbedded();

		/// <summary>
		/// C# requires all four out values to be assigned even when the method returns false.
		/// </summary>
		[OperationContract]
		bool GetImageSize( out int NX, out int NY, out int idxF, out int idxB ); 

		[OperationContract]
		string GetImageScanRect();

		[OperationContract]
		bool GetImageCurrentIdx( out int ptrF, out int ptrB );

		[OperationContract]
		short[] GetScanLine( int ptr );
		

		[OperationContract]
		void GetImageCurrentNLines( out int nlines, out bool closed );

		[OperationContract]
		void GetRawScanLine( int idx, out double xpix, out short[] buf );

		[OperationContract]
		void GetCompressedRawScanLine( int idx, out double xpix, out byte[] buf );

		/// <summary>
		/// Returns two out arrays with one xpix value and one compressed buffer per line from idx1
		/// to idx2, in a single call.
		/// </summary>
		[OperationContract]
		void GetNCompressedRawScanLines( int idx1, int idx2, out double[] xpix, out byte[][] buf );

		[OperationContract]
		void ManualShot();

		[OperationContract]
		void MakeSeriesOfShots();

		[OperationContract]
		int GetPhotosNumber();

		[OperationContract]
		byte[] GetPhoto( int idx );

		[OperationContract]
		void EraseTiltData();

		[OperationContract]
		double GetTiltValue();

		[OperationContract]
		void SetTiltMode( int val );

		[OperationContract]
		int GetTiltMode();

		[OperationContract]
		CameraStatus UpdateCamera();

		[OperationContract]
		CameraStatus GetCameraStatus();

		[OperationContract]
		bool CameraAvailable();

		[OperationContract]
		void WriteToLog( string clientID, string _msg, LogType _log );

		[OperationContract]
		void BeepOnce( int ms );

		[OperationContract]
		void BeepStart( int mson, int msoff );

		[OperationContract]
		void BeepStop();
	}
}
