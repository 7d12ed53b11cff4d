/*
 * Wraps an ISPCModel so that one shared object can serve every caller of the scanner model. Nearly
 * every public member takes a lock on this instance, writes a trace line, forwards the call to
 * Model and returns its result. When the inner call throws, the exception is logged through
 * logError and passed to callExceptionHandler. Unless a subscriber to exceptionHandler returns
 * false, the method then returns a fixed fallback value and assigns every out parameter instead of
 * throwing. Model must be set, through the constructor or the property, before the forwarding
 * methods are used, and CreateCalculator depends on SetCalculatorHelper having been called first.
 */
using System;
using System.IO;
using norlania.lib.math.scan;
using norlania.valsato.ispc;
using System.ServiceModel;

namespace norlania.valsato.model
{
	/// <summary>
	/// InstanceContextMode.Single makes WCF route every client's calls to this one object, so the
	/// shared Model and calculatorHostInitialized can be reached by calls from several clients,
	/// which is why the methods serialize on lock(this).
	/// </summary>
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.Single )]
	public class SPCModelSynchronized : ISPCModel, ITorsaraModel
	{
		/// <summary>
		/// Optional writers: logTrc receives the trace line each forwarded call writes on entry,
		/// logInf receives only the exception message and logX the full exception text; a null
		/// writer simply skips that output.
		/// </summary>
		public System.IO.TextWriter logTrc, logInf, logX;
		/// <summary>
		/// Used by CreateCalculator to publish the model's calculator; while it is null,
		/// CreateCalculator does nothing.
		/// </summary>
		public ICalculatorChannelHelper calculatorHelper = null;

		/// <summary>
		/// Reads straight through to Model without the lock or the try/catch used elsewhere, so
		/// with Model null the getter throws instead of returning a fallback.
		/// </summary>
		public ITorsaraVersionReporter VersionReporter
		{
			get { return Model.VersionReporter; }
		}

		/// <summary>
		/// Inner model that calls are forwarded to; settable so the parameterless constructor can
		/// be used and the model assigned afterwards.
		/// </summary>
		public ISPCModel Model { get; set; }

		/// <summary>
		/// Must run before CreateCalculator for a channel to be created; replacing the helper after
		/// a successful creation does not reset calculatorHostInitialized, so the new helper is
		/// never asked.
		/// </summary>
		public void SetCalculatorHelper( ICalculatorChannelHelper _helper )
		{
			calculatorHelper = _helper;
		}

		/// <summary>
		/// Decides what happens to a caught exception: returning true swallows it and returning
		/// false makes callExceptionHandler rethrow. With several subscribers, invoking the
		/// multicast delegate yields only the last subscriber's return value.
		/// </summary>
		public event Func<Exception, bool> exceptionHandler;

		/// <summary>
		/// Called from every catch block after logging. The exception is always echoed to the
		/// console, but it is rethrown only when a handler is subscribed and returns false, so with
		/// no subscriber the calling method goes on to its fallback return.
		/// </summary>
		void callExceptionHandler( Exception ex )
		{
			Console.WriteLine( "Exception Handler {0}", ex );
			if ( exceptionHandler != null )
			{
				if ( !exceptionHandler( ex ) )
				{
					throw ex;
				}
			}
			return;
		}

		/// <summary>
		/// format must contain a {0} placeholder; logInf gets it filled with ex.Message, logX with
		/// the whole exception, whose text includes the type and stack trace.
		/// </summary>
		void logError( string format, Exception ex )
		{
			if ( logInf != null )
				logInf.WriteLine( string.Format( format, ex.Message ) );
			if ( logX != null )
				logX.WriteLine( string.Format( format, ex ) );
		}

		/// <summary>
		/// Formats only when logTrc is set, so tracing costs only a null check when disabled.
		/// </summary>
		void logTrace( string format, params object[] objs )
		{
			if ( logTrc != null )
			{
				logTrc.WriteLine( string.Format( format, objs ) );
			}
		}

		/// <summary>
		/// Stores the reference as given, so calls made directly on _model elsewhere bypass this
		/// wrapper's lock and logging.
		/// </summary>
		public SPCModelSynchronized( ISPCModel _model )
		{
			Model = _model;
		}

		/// <summary>
		/// Leaves Model null; it has to be assigned through the Model property before the
		/// forwarding calls can succeed.
		/// </summary>
		public SPCModelSynchronized()
		{
		}

		/// <summary>
		/// Only an inner SPCModel is disposed; any other ISPCModel is merely released. Clearing
		/// Model makes most later forwarded calls throw inside their try blocks and return their
		/// fallbacks, while GetCalculator and CreateCalculator check for null explicitly. Dispose
		/// itself runs without the lock.
		/// </summary>
		public void Dispose()
		{
			if ( Model is SPCModel )
				( (SPCModel)Model ).Dispose();
			Model = null;
		}

		/// <summary>
		/// Runs Dispose when the wrapper is collected; if Dispose already ran, Model is null, the
		/// type check fails and nothing is disposed a second time.
		/// </summary>
		~SPCModelSynchronized()
		{
			Dispose();
		}

		#region ISPCModel Members

		/// <summary>
		/// Unlike the other forwarding methods, GetState takes no lock, so a status poll is not
		/// held up by a long call running on another thread. It traces both entry and exit and
		/// reports NoScannerConnected on failure.
		/// </summary>
		public SPCState GetState()
		{
			try
			{
				logTrace( "GetState" );
				SPCState state = Model.GetState();
				logTrace( "Leaving GetState" );
				return state;
			} catch ( Exception ex )
			{
				logError( "GetState {0}", ex );
				callExceptionHandler( ex );
				return SPCState.NoScannerConnected;
			}
		}

		/// <summary>
		/// _timestamp comes from the inner model; on failure it is set to 0 before the handler
		/// runs, because an out parameter must be assigned before the method can return normally.
		/// </summary>
		public void SetParams( TorsaraParams torsaraParams, string _id, out long _timestamp )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetParams" );
					Model.SetParams( torsaraParams, _id, out _timestamp );
				} catch ( Exception ex )
				{
					logError( "SetParams {0}", ex );
					_timestamp = 0L;
					callExceptionHandler( ex );
				}
			}
		}

		/// <summary>
		/// On failure returns a freshly constructed TorsaraParams rather than null, so callers
		/// always get an object to read.
		/// </summary>
		public TorsaraParams GetParams()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetParams" );
					TorsaraParams param = Model.GetParams();
					return param;
				} catch ( Exception ex )
				{
					logError( "GetParams {0}", ex );
					callExceptionHandler( ex );
					return new TorsaraParams();
				}
			}
		}

		public bool SavePreferences( byte[] _prefs, string fn )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SavePreferences" );
					return Model.SavePreferences( _prefs, fn );
				} catch ( Exception ex )
				{
					logError( "SavePreferences {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// Traces and logs under the label SavePreferences, the same as the method above, so the
		/// two calls look alike in the logs.
		/// </summary>
		public bool SaveCurrentPreferences()
		{
			lock ( this )
			{
				try
				{
					logTrace( "SavePreferences" );
					return Model.SaveCurrentPreferences();
				} catch ( Exception ex )
				{
					logError( "SavePreferences {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// Fetches the state together with many details in one locked call; pos and oldSessionID
		/// are the only inputs, and everything else is filled by the model.
		/// </summary>
		public SPCState GetStateDetails( long pos, out long newPos, out string logData,
			out int progress, out long paramsTicks, out long imageTicks, out long imageStartedTicks, out long imageUpdateTicks, out string id,
			string oldSessionID, out string sessionID, out melvania.lib.Interfaces.BatteryInfo _bi,
			out int _scanDelay, out bool _umount )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetStateDetails" );
					SPCState state = Model.GetStateDetails( pos, out newPos, out logData,
						out progress, out paramsTicks, out imageTicks, out imageStartedTicks, out imageUpdateTicks, out id, oldSessionID,
						out sessionID, out _bi, out _scanDelay, out _umount );
					logTrace( "Leaving GetStateDetails" );
					return state;
				} catch ( Exception ex )
				{
					logError( "GetStateDetails {0}", ex );
					callExceptionHandler( ex );
					// On failure newPos is set back to pos, so a caller that passes newPos as its
					// next pos asks for the same position again. The other outputs get neutral
					// defaults: empty strings, zero ticks and counts, a new BatteryInfo and false,
					// with NoScannerConnected as the state, the same as GetState's fallback.
					newPos = pos;
					logData = "";
					progress = 0;
					paramsTicks = 0L;
					imageTicks = 0L;
					imageStartedTicks = 0L;
					imageUpdateTicks = 0L;
					id = "";
					sessionID = "";
					_bi = new melvania.lib.Interfaces.BatteryInfo();
					_scanDelay = 0;
					_umount = false;
					return SPCState.NoScannerConnected;
				}
			}
		}

		public bool Unmount()
		{
			lock ( this )
			{
				try
				{
					logTrace( "Unmount" );
					return Model.Unmount();
				} catch ( Exception ex )
				{
					logError( "Unmount{0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// The three converters pass pixConverter to the model unchanged and return null on
		/// failure, so their results need a null check before indexing.
		/// </summary>
		public double[] ConvertPixelsToRegions( SPCRectangle[] inr, string pixConverter )
		{
			lock ( this )
			{
				try
				{
					logTrace( "ConvertPixelsToRegions" );
					return Model.ConvertPixelsToRegions( inr, pixConverter );
				} catch ( Exception ex )
				{
					logError( "ConvertPixelsToRegions {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		public double[] ConvertPixelsToAngles( int[] points, string pixConverter )
		{
			lock ( this )
			{
				try
				{
					logTrace( "ConvertPixelsToAngles" );
					return Model.ConvertPixelsToAngles( points, pixConverter );
				} catch ( Exception ex )
				{
					logError( "ConvertPixelsToAngles {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		public int[] ConvertAnglesToPixels( double[] points, string pixConverter )
		{
			lock ( this )
			{
				try
				{
					logTrace( "ConvertAnglesToPixels" );
					return Model.ConvertAnglesToPixels( points, pixConverter );
				} catch ( Exception ex )
				{
					logError( "ConvertAnglesToPixels {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		public string GeneratePreviewPixtureContext( int NX, int NY, double width )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GeneratePreviewPixtureContext" );
					return Model.GeneratePreviewPixtureContext( NX, NY, width );
				} catch ( Exception ex )
				{
					logError( "GeneratePreviewPixtureContext {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		/// <summary>
		/// PowerDown, ShutDown and GetScannerID are virtual, so a subclass can replace them; an
		/// override that skips the lock loses the serialization the other members rely on.
		/// </summary>
		public virtual void PowerDown()
		{
			lock ( this )
			{
				try
				{
					logTrace( "PowerDown" );
					Model.PowerDown();
				} catch ( Exception ex )
				{
					logError( "PowerDown {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public virtual void ShutDown()
		{
			lock ( this )
			{
				try
				{
					logTrace( "ShutDown" );
					Model.ShutDown();
				}
				catch ( Exception ex )
				{
					logError( "ShutDown {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public bool TryToConnectScanner( int scId )
		{
			lock ( this )
			{
				try
				{
					logTrace( "TryToConnectScanner" );
					return Model.TryToConnectScanner( scId );
				} catch ( Exception ex )
				{
					logError( "TryToConnectScanner {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// On failure returns -1 as the scanner id.
		/// </summary>
		public virtual int GetScannerID()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetScannerID" );
					return Model.GetScannerID();
				} catch ( Exception ex )
				{
					logError( "GetScannerID {0}", ex );
					callExceptionHandler( ex );
					return -1;
				}
			}
		}

		/// <summary>
		/// Falls back to an empty array rather than null, so the result can be enumerated directly.
		/// </summary>
		public string[] GetScannerConfigs()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetScannerConfigs" );
					return Model.GetScannerConfigs();
				} catch ( Exception ex )
				{
					logError( "GetScannerConfigs {0}", ex );
					callExceptionHandler( ex );
					return new string[0];
				}
			}
		}

		/// <summary>
		/// Its catch logs under the GetScannerConfigs label and falls back to an empty string.
		/// </summary>
		public string GetScannerDefaultConfig()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetScannerDefaultConfig" );
					return Model.GetScannerDefaultConfig();
				}
				catch ( Exception ex )
				{
					logError( "GetScannerConfigs {0}", ex );
					callExceptionHandler( ex );
					return "";
				}
			}
		}

		/// <summary>
		/// The NotNull annotation holds on the failure path, which returns an empty array; on
		/// success the model's array is returned as is.
		/// </summary>
		[JetBrains.Annotations.NotNull]
		public byte[] GetPreferences()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetPreferences" );
					byte[] b = Model.GetPreferences();
					return b;
				} catch ( Exception ex )
				{
					logError( "GetPreferences {0}", ex );
					callExceptionHandler( ex );
					return new byte[0];
				}
			}
		}

		public void SetPreferences( byte[] _pref )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetPreferences" );
					Model.SetPreferences( _pref );
				} catch ( Exception ex )
				{
					logError( "SetPreferences {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public string GetScanDirectory()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetScandirectory" );
					return Model.GetScanDirectory();
				} catch ( Exception ex )
				{
					logError( "GetScandirectory {0}", ex );
					callExceptionHandler( ex );
					return "";
				}
			}
		}

		public bool SetScanDirectory( string _path )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetScandirectory" );
					return Model.SetScanDirectory( _path );
				} catch ( Exception ex )
				{
					logError( "SetScandirectory {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// Checks Model for null itself, so after Dispose it returns null without going through
		/// logging or the exception handler.
		/// </summary>
		public ICaldeLio.IScannerCalculator GetCalculator()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetCalculator" );
					return ( Model == null ) ? null : Model.GetCalculator();
				} catch ( Exception ex )
				{
					logError( "GetCalculator {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		/// <summary>
		/// Becomes true once the helper has accepted the calculator, so a channel is created
		/// successfully at most once per wrapper; it is read and written only under the lock in
		/// CreateCalculator.
		/// </summary>
		bool calculatorHostInitialized = false;

		/// <summary>
		/// Publishes the model's calculator through calculatorHelper. Nothing happens when the
		/// helper is unset, the channel already exists or the model has no calculator. If
		/// CreateCalculatorChannel returns false, the flag stays false and a later call tries
		/// again. For example, a failed first call followed by a successful second one sets the
		/// flag, and a third call does nothing.
		/// </summary>
		public void CreateCalculator()
		{
			lock ( this )
			{
				try
				{
					logTrace( "CreateCalculator" );
					ICaldeLio.IScannerCalculator calculator;
					calculator = ( Model == null ) ? null : Model.GetCalculator();
					if ( calculatorHelper != null && !calculatorHostInitialized && calculator != null )
					{
						bool result = calculatorHelper.CreateCalculatorChannel( calculator );
						if ( !result )
						{
							return;
						}
						calculatorHostInitialized = true;
					}
				} catch ( Exception ex )
				{
					logError( "CreateCalculator {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public bool RegisterZendenixFile( string path )
		{
			lock ( this )
			{
				try
				{
					logTrace( "RegisterZendenixFile(path)" );
					return Model.RegisterZendenixFile( path );
				} catch ( Exception ex )
				{
					logError( "RegisterZendenixFile {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		public bool Transfer( byte[] data, int len, int status )
		{
			lock ( this )
			{
				try
				{
					logTrace( "Transfer" );
					return Model.Transfer( data, len, status );
				} catch ( Exception ex )
				{
					logError( "Transfer {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// Returns null on failure.
		/// </summary>
		public string TransferedFileName()
		{
			lock ( this )
			{
				try
				{
					logTrace( "TransferedFileName" );
					return Model.TransferedFileName();
				} catch ( Exception ex )
				{
					logError( "TransferedFileName {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		public bool SetZendenix( byte[] _bxml )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetZendenix(_bxml)" );
					return Model.SetZendenix( _bxml );
				} catch ( Exception ex )
				{
					logError( "SetZendenix {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// Falls back to string.Empty on failure; SetWorkFolder below reports failure only through
		/// the logs and the handler.
		/// </summary>
		public string GetWorkFolder()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetWorkFolder" );
					return Model.GetWorkFolder();
				}
				catch ( Exception ex )
				{
					logError( "GetWorkFolder {0}", ex );
					callExceptionHandler( ex );
					return string.Empty;
				}
			}
		}

		public void SetWorkFolder( string _path )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetWorkFolder" );
					Model.SetWorkFolder( _path );
				}
				catch ( Exception ex )
				{
					logError( "SetWorkFolder {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}


		#region service calls

		/// <summary>
		/// On failure returns -500.0, so a caller that wants to detect failure has to test for that
		/// exact value.
		/// </summary>
		public double GetPanPosition()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetPanPosition" );
					return Model.GetPanPosition();
				} catch ( Exception ex )
				{
					logError( "GetPanPosition {0}", ex );
					callExceptionHandler( ex );
					return -500.0;
				}
			}
		}

		/// <summary>
		/// Void commands such as this one give the caller no sign of failure; when the handler
		/// swallows the exception, only the logs record it.
		/// </summary>
		public void SetPanPosition( double ang )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetPanPosition" );
					Model.SetPanPosition( ang );
				} catch ( Exception ex )
				{
					logError( "SetPanPosition {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public void Park()
		{
			lock ( this )
			{
				try
				{
					logTrace( "Park" );
					Model.Park();
				} catch ( Exception ex )
				{
					logError( "Park {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public bool ParkingPositionSpecified()
		{
			lock ( this )
			{
				try
				{
					logTrace( "ParkingPositionSpecified" );
					return Model.ParkingPositionSpecified();
				} catch ( Exception ex )
				{
					logError( "ParkingPositionSpecified {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		public void FindZero()
		{
			lock ( this )
			{
				try
				{
					logTrace( "FindZero" );
					Model.FindZero();
				} catch ( Exception ex )
				{
					logError( "FindZero {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public void SetZero()
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetZero" );
					Model.SetZero();
				} catch ( Exception ex )
				{
					logError( "SetZero {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public string GetScanFileName()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetScanFileName" );
					return Model.GetScanFileName();
				} catch ( Exception ex )
				{
					logError( "GetScanFileName {0}", ex );
					callExceptionHandler( ex );
					return "";
				}
			}
		}

		public void SetScanFileName( string fileName )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetScanFileName" );
					Model.SetScanFileName( fileName );
				} catch ( Exception ex )
				{
					logError( "SetScanFileName {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public void NewScan()
		{
			lock ( this )
			{
				try
				{
					logTrace( "NewScan" );
					Model.NewScan();
				} catch ( Exception ex )
				{
					logError( "NewScan {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public void BeepOnce( int ms )
		{
			lock ( this )
			{
				try
				{
					logTrace( "BeepOnce" );
					Model.BeepOnce( ms );
				} catch ( Exception ex )
				{
					logError( "BeepOnce {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public void BeepStart( int mson, int msoff )
		{
			lock ( this )
			{
				try
				{
					logTrace( "BeepStart" );
					Model.BeepStart( mson, msoff );
				} catch ( Exception ex )
				{
					logError( "BeepStart {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public void BeepStop()
		{
			lock ( this )
			{
				try
				{
					logTrace( "BeepStop" );
					Model.BeepStop();
				} catch ( Exception ex )
				{
					logError( "BeepStop {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		/// <summary>
		/// The trace line on entry says ScanFromPreset, but failures are logged under the label
		/// Scan, the same as Scan below.
		/// </summary>
		public bool ScanFromPreset()
		{
			lock ( this )
			{
				try
				{
					logTrace( "ScanFromPreset" );
					return Model.ScanFromPreset();
				} catch ( Exception ex )
				{
					logError( "Scan {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}
		#endregion

		public bool Scan( ScanModeParams _params )
		{
			lock ( this )
			{
				try
				{
					logTrace( "Scan" );
					return Model.Scan( _params );
				} catch ( Exception ex )
				{
					logError( "Scan {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// On failure converterString becomes an empty string and an empty array is returned, so
		/// neither result is null.
		/// </summary>
		public byte[] GetPreview( out string converterString )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetPreview" );
					return Model.GetPreview( out converterString );
				} catch ( Exception ex )
				{
					logError( "GetPreview {0}", ex );
					callExceptionHandler( ex );
					converterString = "";
					return new byte[0];
				}
			}
		}

		public string GetPreviewContext()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetPreviewContext" );
					return Model.GetPreviewContext();
				} catch ( Exception ex )
				{
					logError( "GetPreviewContext {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		/// <summary>
		/// Falls back to string.Empty, while GetPreviewContext above falls back to null.
		/// </summary>
		public string GetPreviewAsString()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetPreviewAsString" );
					return Model.GetPreviewAsString();
				} catch ( Exception ex )
				{
					logError( "GetPreviewAsString {0}", ex );
					callExceptionHandler( ex );
					return string.Empty;
				}
			}
		}

		public void Stop()
		{
			lock ( this )
			{
				try
				{
					logTrace( "Stop" );
					Model.Stop();
				} catch ( Exception ex )
				{
					logError( "Stop {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public int GetProgress()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetProgress" );
					return Model.GetProgress();
				} catch ( Exception ex )
				{
					logError( "GetProgress {0}", ex );
					callExceptionHandler( ex );
					return 0;
				}
			}
		}

		/// <summary>
		/// On failure both sizes become 0 and both indexes -1, so a caller can reject the result
		/// even if it ignores the returned bool.
		/// </summary>
		public bool GetImageSize( out int NX, out int NY, out int idxF, out int idxB )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetImageSize" );
					return Model.GetImageSize( out NX, out NY, out idxF, out idxB );
				} catch ( Exception ex )
				{
					logError( "GetImageSize {0}", ex );
					callExceptionHandler( ex );
					NX = NY = 0; idxB = idxF = -1;
					return false;
				}
			}
		}

		public string GetImageScanRect()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetImageScanRect" );
					return Model.GetImageScanRect();
				} catch ( Exception ex )
				{
					logError( "GetImageScanRect {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		/// <summary>
		/// Both indexes become -1 on failure, along with a false result.
		/// </summary>
		public bool GetImageCurrentIdx( out int ptrF, out int ptrB )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetImageCurrentIdx" );
					return Model.GetImageCurrentIdx( out ptrF, out ptrB );
				} catch ( Exception ex )
				{
					logError( "GetImageCurrentIdx {0}", ex );
					callExceptionHandler( ex );
					ptrB = ptrF = -1;
					return false;
				}
			}
		}

		public short[] GetScanLine( int ptr )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetScanLine" );
					return Model.GetScanLine( ptr );
				} catch ( Exception ex )
				{
					logError( "GetScanLine {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		/// <summary>
		/// On failure nlines becomes 0 and closed false.
		/// </summary>
		public void GetImageCurrentNLines( out int nlines, out bool closed )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetImageCurrentNLines" );
					Model.GetImageCurrentNLines( out nlines, out closed );
				} catch ( Exception ex )
				{
					logError( "GetImageCurrentNLines {0}", ex );
					callExceptionHandler( ex );
					nlines = 0;
					closed = false;
				}
			}
		}

		/// <summary>
		/// On failure buf is null and xpix is 0.0; the compressed variants below follow the same
		/// rule, and the range form sets its xpix array to null.
		/// </summary>
		public void GetRawScanLine( int idx, out double xpix, out short[] buf )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetRawScanLine" );
					Model.GetRawScanLine( idx, out xpix, out buf );
				} catch ( Exception ex )
				{
					logError( "GetRawScanLine {0}", ex );
					callExceptionHandler( ex );
					buf = null;
					xpix = 0.0;
				}
			}
		}

		/// <summary>
		/// Trace and error lines use the label GetCompressedRawScanLine, the same as the
		/// single-line method below.
		/// </summary>
		public void GetNCompressedRawScanLines( int idx1, int idx2, out double[] xpix, out byte[][] buf )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetCompressedRawScanLine" );
					Model.GetNCompressedRawScanLines( idx1, idx2, out xpix, out buf );
				} catch ( Exception ex )
				{
					logError( "GetCompressedRawScanLine {0}", ex );
					callExceptionHandler( ex );
					buf = null;
					xpix = null;
				}
			}
		}

		public void GetCompressedRawScanLine( int idx, out double xpix, out byte[] buf )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetCompressedRawScanLine" );
					Model.GetCompressedRawScanLine( idx, out xpix, out buf );
				} catch ( Exception ex )
				{
					logError( "GetCompressedRawScanLine {0}", ex );
					callExceptionHandler( ex );
					buf = null;
					xpix = 0.0;
				}
			}
		}

		public bool CameraAvailable()
		{
			lock ( this )
			{
				try
				{
					logTrace( "CameraAvailable" );
					bool b = Model.CameraAvailable();
					logTrace( "Leaving CameraAvailable" );
					return b;
				} catch ( Exception ex )
				{
					logError( "CameraAvailable {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		public bool GetFanStatus()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetFanStatus" );
					bool b = Model.GetFanStatus();
					logTrace( "Leaving GetFanStatus" );
					return b;
				} catch ( Exception ex )
				{
					logError( "GetFanStatus {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		/// <summary>
		/// Its catch logs under the GetFanStatus label.
		/// </summary>
		public void SetFanStatus( bool val )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetFanStatus" );
					Model.SetFanStatus( val );
					logTrace( "Leaving SetFanStatus" );
				} catch ( Exception ex )
				{
					logError( "GetFanStatus {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		/// <summary>
		/// Traced as ManualPhoto, and MakeSeriesOfShots below as MakeSeriesOfPhoto, so log searches
		/// need those labels.
		/// </summary>
		public void ManualShot()
		{
			lock ( this )
			{
				try
				{
					logTrace( "ManualPhoto" );
					Model.ManualShot();
				} catch ( Exception ex )
				{
					logError( "ManualPhoto {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public void MakeSeriesOfShots()
		{
			lock ( this )
			{
				try
				{
					logTrace( "MakeSeriesOfPhoto" );
					Model.MakeSeriesOfShots();
				} catch ( Exception ex )
				{
					logError( "MakeSeriesOfPhoto {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		/// <summary>
		/// Returns 0 photos on failure, and GetPhoto below returns null.
		/// </summary>
		public int GetPhotosNumber()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetPhotosNumber" );
					int n = Model.GetPhotosNumber();
					logTrace( "Leaving GetPhotosNumber" );
					return n;
				} catch ( Exception ex )
				{
					logError( "GetPhotosNumber {0}", ex );
					callExceptionHandler( ex );
					return 0;
				}
			}
		}

		public byte[] GetPhoto( int idx )
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetPhoto" );
					byte[] data = Model.GetPhoto( idx );
					return data;
				} catch ( Exception ex )
				{
					logError( "GetPhoto {0}", ex );
					callExceptionHandler( ex );
					return null;
				}
			}
		}

		#endregion

		#region ISPCModel Members

		public bool IsEmbedded()
		{
			lock ( this )
			{
				try
				{
					logTrace( "IsEmbedded" );
					return Model.IsEmbedded();
				} catch ( Exception ex )
				{
					logError( "IsEmbedded {0}", ex );
					callExceptionHandler( ex );
					return false;
				}
			}
		}

		public void EraseTiltData()
		{
			lock ( this )
			{
				try
				{
					logTrace( "EraseTiltData" );
					Model.EraseTiltData();
				} catch ( Exception ex )
				{
					logError( "EraseTiltData {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		/// <summary>
		/// GetTiltValue and GetTiltMode both return -1 on failure.
		/// </summary>
		public double GetTiltValue()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetTiltValue" );
					return Model.GetTiltValue();
				} catch ( Exception ex )
				{
					logError( "GetTiltValue {0}", ex );
					callExceptionHandler( ex );
					return -1;
				}
			}
		}

		public void SetTiltMode( int val )
		{
			lock ( this )
			{
				try
				{
					logTrace( "SetTiltMode" );
					Model.SetTiltMode( val );
				} catch ( Exception ex )
				{
					logError( "SetTiltMode {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		public int GetTiltMode()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetTiltMode" );
					return Model.GetTiltMode();
				} catch ( Exception ex )
				{
					logError( "GetTiltMode {0}", ex );
					callExceptionHandler( ex );
					return -1;
				}
			}
		}

		/// <summary>
		/// The final return is reached only when the catch swallows the exception, because the try
		/// block returns on success; the fallback is CameraStatus.On, the same as in
		/// GetCameraStatus.
		/// </summary>
		public melvania.lib.Interfaces.CameraStatus UpdateCamera()
		{
			lock ( this )
			{
				try
				{
					logTrace( "UpdateCamera" );
					return Model.UpdateCamera();
				} catch ( Exception ex )
				{
					logError( "UpdateCamera {0}", ex );
					callExceptionHandler( ex );
				}
				return melvania.lib.Interfaces.CameraStatus.On;
			}
		}

		public melvania.lib.Interfaces.CameraStatus GetCameraStatus()
		{
			lock ( this )
			{
				try
				{
					logTrace( "GetCameraStatus" );
					melvania.lib.Interfaces.CameraStatus state = Model.GetCameraStatus();
					logTrace( "Leaving GetCameraStatus" );
					return state;
				} catch ( Exception ex )
				{
					logError( "GetCameraStatus {0}", ex );
					callExceptionHandler( ex );
					return melvania.lib.Interfaces.CameraStatus.On;
				}
			}
		}

		/// <summary>
		/// Writes to the model's log are serialized and traced like every other call; if the inner
		/// write fails, logError reports it to the local writers instead.
		/// </summary>
		public void WriteToLog( string clientID, string _msg, LogType _log )
		{
			lock ( this )
			{
				try
				{
					logTrace( "WriteToLog" );
					Model.WriteToLog( clientID, _msg, _log );
				} catch ( Exception ex )
				{
					logError( "WriteToLog {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		/// <summary>
		/// Model is cast to SPCModel, so any other model type raises InvalidCastException inside
		/// the try, and that exception is handled like any inner failure.
		/// </summary>
		public void HoldPan( bool on )
		{
			lock ( this )
			{
				try
				{
					logTrace( "HoldPan" );
					( (SPCModel)Model ).HoldPan( on );
					logTrace( "Leaving HoldPan" );
				} catch ( Exception ex )
				{
					logError( "HoldPan {0}", ex );
					callExceptionHandler( ex );
				}
			}
		}

		#endregion
	}
}
