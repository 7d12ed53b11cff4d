/*
 * Wraps a model object held as ISPCModel and exposes it through the ISPCModel and ITorsaraModel
 * interfaces, forwarding each member to the member of the same name on that one model while
 * holding a lock on the wrapper. Because of that lock, calls made from different threads through
 * the same wrapper reach the model one at a time. Each member has the same shape: lock, call
 * m_model with the arguments unchanged, and return its result. If the model throws, the exception
 * is caught and its message is written to the shared FormLogs through LogInfo. The member then
 * returns a fixed fallback (null, false, zero or a set enum value) and fills any out parameters
 * with defaults instead of rethrowing. Both fields are set once in the constructor and shared by
 * every member, and the wrapper itself requires no order of calls.
 */
using System;

using melvania.lib.Interfaces;
using norlania.lib.log;
using norlania.valsato.ispc;
 
using ICaldeLio;

using norlania.lib.math.scan;



namespace SPCViews
{
	///////////////////////////////////////////////////////////
	// This object wraps the ISPCModelAsync interface with syncronization calls (this was the original design)
	public class SPCModelWrapperSync : norlania.valsato.ispc.ISPCModel,norlania.valsato.ispc.ITorsaraModel
	{
		/// <summary>
		/// Composite format used by every catch block: {0} receives the member name and {1} the
		/// exception message, with no space after "in". For example, Scan failing with the message
		/// "timeout" is logged as "Error inScan :timeout".
		/// </summary>
		private static string err_fmt = "Error in{0} :{1}";


        /// <summary>
        /// Every forwarded call goes to this model. Only the constructor sets it, so all members
        /// act on the same object. If it is null, each call throws NullReferenceException inside
        /// its try, and that exception is caught, logged and turned into the member's fallback
        /// result.
        /// </summary>
        ISPCModel m_model = null;

        /// <summary>
        /// Used only inside catch blocks, so it is touched only when a forwarded call throws. It
        /// must be non-null for those failures to be absorbed, because an exception raised inside a
        /// catch block leaves the method.
        /// </summary>
        FormLogs m_logs = null;

        /// <summary>
        /// Stores both references as given, without checks. The constructor never calls the model,
        /// so building a wrapper cannot fail because of the model's state.
        /// </summary>
        public SPCModelWrapperSync(ISPCModel imodel, FormLogs logs)
        {
            m_model = imodel;
            m_logs = logs;
        }

        public norlania.valsato.ispc.ITorsaraVersionReporter VersionReporter
        {
            get
            {
                // Locking on this wrapper instance makes every member of this class wait for the
                // current forwarded call to finish, as does any other code that locks the same
                // object. A long-running model call therefore blocks all other calls made through
                // this wrapper.
                lock (this)
                {
                    try
                    {
                        return m_model.VersionReporter;
                    }
                    catch (Exception e)
                    {
                        // The message is formatted twice, so a failure with message "x" is logged
                        // as "Error inVersionReporter :Error in :x". CreateCalculator and
                        // GetCalculator use the same nested form, while the other members format
                        // once.
                        m_logs.LogInfo(string.Format(err_fmt, "VersionReporter", string.Format(err_fmt, "", e.Message)));
                        // Callers get null both when the model returns null and when it throws;
                        // only the log records which of the two happened.
                        return null;
                    }
                }
            }
        }

        #region ISPCModel Members

        public void CreateCalculator()
        {
			lock (this)
			{
				try
				{
					// The wrapper keeps no record of whether creation succeeded. A failed
					// CreateCalculator is visible only in the log, and a later GetCalculator is
					// forwarded regardless.
					m_model.CreateCalculator();
				}
				catch (Exception e)
				{
					m_logs.LogInfo(string.Format(err_fmt, "CreateCalculator",string.Format(err_fmt,"",e.Message)));
					// This return only leaves the method early. Nothing follows the try block, so
					// the effect is the same as falling through.
					return;
				}			
			}			
        }



        public IScannerCalculator GetCalculator()
        {
            lock (this)
            {
                try
                {
                    // The lock covers only fetching the calculator reference. Later uses of the
                    // returned calculator are not serialized by this wrapper.
                    return m_model.GetCalculator();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetCalculator",string.Format(err_fmt,"",e.Message)));
                    return null;
                }
            }
        }









        public bool SavePreferences(byte[] _prefs, string fn)
        {
            lock (this)
            {
                try
                {
                    // The preference bytes and file name reach the model unchanged. A false result
                    // means either that the model reported failure or that it threw.
                    return m_model.SavePreferences(_prefs, fn);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SavePreferences",e.Message));
                    return false;
                }
            }
        }
        public bool SaveCurrentPreferences()
        {
            lock (this)
            {
                try
                {
                    // False here covers both a refusal by the model and an exception; the log
                    // tells them apart.
                    return m_model.SaveCurrentPreferences();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SaveCurrentPreferences", e.Message));
                    return false;
                }
            }
        }
        public void PowerDown()
        {
            lock (this)
            {
                try
                {
                    // Void members such as this one give the caller no failure signal at all: an
                    // exception is logged and the method returns normally.
                    m_model.PowerDown();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "PowerDown", e.Message));
                }
            }
        }
        public bool Unmount()
        {
            lock (this)
            {
                try
                {
                    return m_model.Unmount();
                }
                catch (Exception e)
                {
					// Log entries from this member carry the label "Umount", so searching the logs
					// for failures here needs that spelling.
					m_logs.LogInfo(string.Format(err_fmt, "Umount", e.Message));
                    return false;
                }
            }
        }

        public void ShutDown()
        {
            lock (this)
            {        
                try
                {
                    // A ShutDown that throws is only logged, so code after this call cannot assume
                    // the model actually shut down.
                    m_model.ShutDown();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "ShutDown", e.Message));
                }
            }
        }

        public string GetScanFileName()
        {
            lock (this)
            {
                try
                {
                    // Null is returned both for a model that has no file name and for a failed
                    // call.
                    return m_model.GetScanFileName();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetScanFileName", e.Message));
                    return null;
                }
            }
        }

        public void SetScanFileName(string fileName)
        {
            lock (this)
            {             
                try
                {
                    // The file name is passed through without checks; null or empty names reach
                    // the model as given.
                    m_model.SetScanFileName(fileName);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetScanFileName", e.Message));
                }
            }
        }

        public double[] ConvertPixelsToRegions(
                norlania.valsato.ispc.SPCRectangle[] inr, string pixConverter)
        {
            lock (this)
            {
                try
                {
                    // The rectangle array and converter string are forwarded as given. The wrapper
                    // checks neither for null or empty, so any exception the model raises over
                    // them becomes a null result.
                    return m_model.ConvertPixelsToRegions(inr, pixConverter);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "ConvertPixelsToRegions", e.Message));
                    return null;
                }
            }
        }

        public double[] ConvertPixelsToAngles(
            int[] points, string pixConverter)
        {
            lock (this)
            {
                try
                {
                    // Takes int pixel values and yields doubles, using the same converter string
                    // argument as ConvertAnglesToPixels, which maps doubles back to ints.
                    return m_model.ConvertPixelsToAngles(points, pixConverter);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "ConvertPixelsToAngles", e.Message));
                    return null;
                }
            }
        }

        public int[] ConvertAnglesToPixels(
            double[] points, string pixConverter)
        {
            lock (this)
            {
                try
                {
                    // On failure the int array is null rather than empty, so callers that index
                    // the result must test for null first.
                    return m_model.ConvertAnglesToPixels(points, pixConverter);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "ConvertAnglesToPixels", e.Message));
                    return null;
                }
            }
        }

        /// <summary>
        /// The 185.0 default applies when a caller holds the wrapper's own type and omits width.
        /// That value is then passed to the model explicitly, so any default on the model side is
        /// not used.
        /// </summary>
        public string GeneratePreviewPixtureContext(int NX, int NY, double width = 185.0)
        {
            lock (this)
            {
                try
                {
                    return m_model.GeneratePreviewPixtureContext(NX, NY, width);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GeneratePreviewPixtureContext", e.Message));
                    return null;
                }
            }
        }

        public void NewScan()
        {
            lock (this)
            {    
                try
                {
                    // Runs under the same lock as Scan and GetStateDetails, so it cannot overlap a
                    // status query made through this wrapper.
                    m_model.NewScan();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "NewScan", e.Message));
                }
            }
        }

        public void BeepOnce(int ms)
        {
            lock (this)
            {    
                try
                {
                    // The duration is forwarded unchanged; the wrapper does not check it for zero
                    // or negative values.
                    m_model.BeepOnce(ms);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "BeepOnce", e.Message));
                }
            }
        }

        public void BeepStart(int mson, int msoff)
        {
            lock (this)
            {
                try
                {
                    // The wrapper keeps no state linking BeepStart to BeepStop; each call reaches
                    // the model on its own.
                    m_model.BeepStart(mson,msoff);
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "BeepStart", e.Message));
                }
            }
        }

        public void BeepStop()
        {
            lock (this)
            {
                try
                {
                    // BeepStop is sent even if an earlier BeepStart failed and was only logged.
                    m_model.BeepStop();
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "BeepStop", e.Message));
                }
            }
        }

        public bool Scan(ScanModeParams  _scanPars)
        {
            lock (this)
            {    
                try
                {
                    // The lock is held for the whole model Scan call. If that call blocks until
                    // scanning ends, every other member, including Stop and GetStateDetails, waits
                    // until it returns.
                    return m_model.Scan(_scanPars);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "Scan", e.Message));
                    return false;
                }
            }
        }

        public byte[] GetPreview(out String converterString)
        {
            lock (this)
            {
                try
                {
                    // An out parameter must be assigned on every path, so the catch below sets
                    // converterString as well as returning null.
                    return m_model.GetPreview(out converterString);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetPreview", e.Message));
                    // After a failure, a null byte array always comes with a null converter
                    // string.
                    converterString = null;
					return null;
                }
            }
        }

        public string GetPreviewContext()
        {
            lock (this)
            {
                try
                {
                    // Null on failure, the same value a model with no preview context might
                    // return.
                    return m_model.GetPreviewContext();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetPreviewContext", e.Message));
                    return null;
                }
            }
        }
        public string GetPreviewAsString()
        {
            lock (this)
            {
                try
                {
                    // Forwarded unchanged; the string form comes entirely from the model.
                    return m_model.GetPreviewAsString();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetPreviewAsString", e.Message));
                    return null;
                }
            }
        }
        public string GetScanDirectory()
        {
            lock (this)
            {
                try
                {
                    // Null here means the model returned null or the call threw.
                    return m_model.GetScanDirectory();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetScanDirectory",e.Message));
                    return null;
                }
            }
        }

        public bool SetScanDirectory(string _dir)
        {
            lock (this)
            {
                try
                {
                    // The directory string is passed as given; false covers rejection by the model
                    // and a thrown exception.
                    return m_model.SetScanDirectory(_dir);;
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetScanDirectory", e.Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Fourteen parameters: pos and oldSessionID are inputs, and the other twelve are out
        /// values filled by the model on success.
        /// </summary>
        public SPCState GetStateDetails(long pos, out long newPos,
            out String logData, out int progress,
			out long paramsTicks, out long imageTicks, out long imageStartedTicks, out long imageUpdateTicks, out String _id,
			String oldSessionID, out String _sessionID,out BatteryInfo _bi, out int _scanDelay ,out bool _umount)
        {
            lock (this)
            {
                try
                {
					// The whole status snapshot is read in one locked call, so its values are
					// consistent with respect to other calls made through this wrapper.
					return m_model.GetStateDetails(pos, out newPos, out logData, out progress,
                        out paramsTicks,  out imageTicks, out imageStartedTicks, out imageUpdateTicks, out _id,
						oldSessionID,out _sessionID, out _bi,out _scanDelay,out _umount);
                }
                catch (Exception e)
                {
					// C# requires every out parameter to be assigned before returning, so this
					// failure path fills all twelve.
					m_logs.LogInfo(string.Format(err_fmt, "GetStateDetails", e.Message));
                    // Numbers are set to zero, strings to null, the flag to false and _bi to a new
                    // BatteryInfo. A caller that passes newPos back as the next pos starts again
                    // from 0 after a failure.
                    newPos = 0;
                    logData = null;
                    progress = 0;                  
                    paramsTicks = 0;
                    imageTicks = 0;
					imageStartedTicks = 0;
					imageUpdateTicks = 0;
					_id = null;
					_sessionID = null;
					// A constructed BatteryInfo is returned rather than null, so callers can read
					// its members after a failure without a null check.
					_bi = new BatteryInfo();
					_scanDelay = 0;
					_umount = false;
					// Failure here reports SPCState.NoScannerConnected, while GetState reports
					// SPCState.NoConnection for a thrown exception, so the two methods give
					// different states for the same kind of failure.
					return SPCState.NoScannerConnected;
                }
            }
        }

        #endregion

        #region ITorsaraModel Members

        public string GetScannerDefaultConfig()
        {
            lock (this)
            {
                try
                {
                    // Null on failure; the configuration text is produced entirely by the model.
                    return m_model.GetScannerDefaultConfig();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetScannerDefaultConfig", e.Message));
                    return null;
                }
            }
        }

        public byte[] GetPreferences()
        {
            lock (this)
            {
                try
                {
                    // Returns the model's preference bytes as they are, with null on failure;
                    // SetPreferences below sends bytes back the other way.
                    return m_model.GetPreferences();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetPreferences", e.Message));
                    return null;
                }
            }
        }

        public void SetPreferences(byte[] _pref)
        {
            lock (this)
            {
                try
                {
                    // The array is handed to the model as it is, with no length or null check in
                    // the wrapper.
                    m_model.SetPreferences(_pref);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetPreferences", e.Message));
                }
            }
        }

        public int GetProgress()
        { 
            lock (this)
            {
                try
                {
                    // Zero on failure cannot be told apart from a real zero progress value.
                    return m_model.GetProgress();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetProgress", e.Message));
                    return 0;
                }
            }
        }

        public bool Transfer(byte[] data, int len, int status)
        {
            lock (this)
            {
                try
                {
                   // data, len and status are forwarded unchanged; the wrapper does not compare
                   // len with data.Length.
                   return  m_model.Transfer(data, len,status);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "Transfer", e.Message));
                    return false;
                }
            }


        }

        public string TransferedFileName()
        {
            lock (this)
            {
                try
                {
                    // Null on failure, so callers cannot tell "no file transferred" from a failed
                    // query without the log.
                    return m_model.TransferedFileName();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "TransferedFileName", e.Message));
                    return null;
                }
            }
        }

        public bool RegisterZendenixFile( string path)
        {
            lock (this)
            {
                try
                {
                    // The path is forwarded unchanged; false covers both rejection by the model
                    // and an exception.
                    return m_model.RegisterZendenixFile(path);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "RegisterZendenixFile", e.Message));
                    return false;
                }                
            }

        }


        public void SetParams(TorsaraParams torsaraParams, string _id, out long savedTimeStamp)
        {
            lock (this)
            {
                try
                {
                    // On success savedTimeStamp comes from the model.
                    m_model.SetParams(torsaraParams, _id,out savedTimeStamp); 
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetParams",e.Message));
                    // The out value must be assigned, so a failed SetParams reports a time stamp
                    // of 0.
                    savedTimeStamp = 0;
                }
            }
        }

        public TorsaraParams GetParams()
        {
            lock (this)
            {
                try
                {
                    // Null on failure; callers reading fields of the result must check it first.
                    return m_model.GetParams();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetParams", e.Message));
                    return null;
                }
            }
        }

        public void SetPanPosition( double ang)
        {
            lock (this)
            {
                try
                {
                    // The angle is forwarded without a range check.
                    m_model.SetPanPosition(ang);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetPanPosition",e.Message));
                }
            }
        }

        public void Park()
        {
            lock (this)
            {
                try
                {
                    // Whether parking is possible is not checked here; ParkingPositionSpecified is
                    // a separate call that the wrapper does not consult.
                    m_model.Park();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "Park", e.Message));
                }
            }
        }

        public bool ParkingPositionSpecified()
        {
            lock (this)
            {
                try
                {
                    // False on failure, the same as a model that reports no parking position.
                    return m_model.ParkingPositionSpecified();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "ParkingPositionSpecified", e.Message));
                    return false;
                }
            }
        }

        public void FindZero()
        {
            lock (this)
            {
                try
                {
                    // Like SetZero further down, this is a void command whose failure is visible
                    // only in the log.
                    m_model.FindZero();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "FindZero", e.Message));
                }
            }
        }

        public bool IsEmbedded()
        {
            lock (this)
            {
                try
                {
                    // False on failure, so a failed query reads the same as "not embedded".
                    return m_model.IsEmbedded();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "IsEmbedded", e.Message));
                    return false;
                }
            }
        }

        public bool GetImageSize( out int NX, out int NY,out int idxF, out int idxB)
        {
            lock (this)
            {
                try
                {
                    // All four out values come from the model on success.
                    return m_model.GetImageSize(out NX, out NY,out idxF, out idxB);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetImageSize", e.Message));
                    // The chained assignment zeroes all four out values, so a failure reads as a 0
                    // by 0 image with both indexes at 0.
                    NX = NY = idxF = idxB = 0;
                    return false;
                }
            }
        }

        public string GetImageScanRect()
        {
            lock (this)
            {
                try
                {
                    // Null on failure; the rectangle text is produced by the model.
                    return m_model.GetImageScanRect();
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetImageScanRect", e.Message));
                    return null;
                }
            }
        }
        public bool GetImageCurrentIdx( out int ptrF, out int ptrB)
        {
            lock (this)
            {
                try
                {
                    // On failure both indexes are set to 0 below and false is returned.
                    return m_model.GetImageCurrentIdx(out ptrF, out ptrB);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetImageCurrentIdx", e.Message));
                    ptrF = ptrB = 0;
                    return false;
                }
            }
        }

        public short[] GetScanLine(int ptr)
        {
            lock (this)
            {
                try
                {
                    // The index is forwarded without a bounds check; an out-of-range index that
                    // makes the model throw yields null.
                    return m_model.GetScanLine(ptr);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetScanLine", e.Message));
                    return null;
                }
            }
        }

        public void GetImageCurrentNLines(out int nlines, out bool closed)
        {
            lock (this)
            {
                try
                {
                    // A failure yields nlines 0 and closed false, so a caller polling until closed
                    // keeps polling rather than treating the image as finished.
                    m_model.GetImageCurrentNLines(out nlines, out closed);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetImageCurrentNLines", e.Message));
                    nlines = 0;
                    closed = false;
                }
            }
        }

        public void GetRawScanLine(int idx, out double xpix, out short[] buf)
        {
            lock (this)
            {
                try
                {
                    // On failure xpix is 0 and buf is null; callers should test buf before reading
                    // xpix.
                    m_model.GetRawScanLine(idx,out xpix, out buf);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetRawScanLine", e.Message));
                    xpix = 0;
                    buf = null;
                }
            }
        }
        
        public void GetCompressedRawScanLine(int idx, out double xpix, out byte[] buf)
        {
            lock (this)
            {
                try
                {
                    // Same failure values as GetRawScanLine, but buf holds bytes as returned by
                    // the model.
                    m_model.GetCompressedRawScanLine(idx, out xpix, out buf);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetCompressedRawScanLine", e.Message));
                    xpix = 0;
                    buf = null;
                }
            }
        }
        
        public void GetNCompressedRawScanLines(int idx1, int idx2, 
            out double[] xpix, out byte[][] buf)
        {
            lock (this)
            {
                try
                {
                    // idx1 and idx2 go to the model unchanged; the wrapper does not check their
                    // order or range.
                    m_model.GetNCompressedRawScanLines(idx1, idx2, out xpix, out buf);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetNCompressedRawScanLines", e.Message));
                    // Both arrays are null together after a failure, never one without the other.
                    xpix = null;
                    buf = null;
                }
            }
        }

        public void ManualShot()
        {
            lock (this)
            {
                try
                {
                    // A shot that fails is logged only; GetPhotosNumber is how callers can see
                    // whether it added a photo.
                    m_model.ManualShot();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "ManualShot", e.Message));
                }
            }
        }

        public void MakeSeriesOfShots()
        {
            lock (this)
            {
                try
                {
                    // Returns after the model call returns, and holds the lock for all of that
                    // time.
                    m_model.MakeSeriesOfShots();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "MakeSeriesOfShots", e.Message));
                }
            }
        }

        public int GetPhotosNumber()
        {
            lock (this)
            {
                try
                {
                    // Zero on failure, so a loop over GetPhoto indexes runs no times.
                    return m_model.GetPhotosNumber();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetPhotosNumber", e.Message));
                    return 0;
                }
            }
        }

        public byte[] GetPhoto(int idx)
        {
            lock (this)
            {
                try
                {
                    // The index is not checked against GetPhotosNumber; a failure yields null.
                    return m_model.GetPhoto(idx);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetPhoto", e.Message));
                    return null;
                }
            }
        }
        public void EraseTiltData()
        	{
            lock (this)
            {
                try
                {
                    // Void command; a failure leaves no sign apart from the log entry.
                    m_model.EraseTiltData();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "EraseTiltData", e.Message));
                }
            }
        }

        public double GetTiltValue()
        {
            lock (this)
            {
                try
                {
                    // Zero on failure, which is also a plausible real value, so only the log tells
                    // the two apart.
                    return m_model.GetTiltValue();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetTiltValue", e.Message));
                    return 0;
                }
            }
        }

        public void SetTiltMode(int val)
        {
            lock (this)
            {
                try
                {
                    // The mode value is forwarded without checks; GetTiltMode reads it back from
                    // the model.
                    m_model.SetTiltMode(val);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetTiltMode", e.Message));
                }
            }
        }

        public int GetTiltMode()
        {
            lock (this)
            {
                try
                {
                    // Zero on failure, the same as a model that reports mode 0.
                    return m_model.GetTiltMode();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetTiltMode", e.Message));
                    return 0;
                }
            }
        }

        public CameraStatus UpdateCamera()
        {
            lock (this)
            {
                try
                {
                    // A failure reports CameraStatus.CAMERAOFF, the same value GetCameraStatus
                    // uses.
                    return m_model.UpdateCamera();                   
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "UpdateCamera", e.Message));
                    return CameraStatus.CAMERAOFF;
                }
            }
        }

        public CameraStatus GetCameraStatus()
        {
            lock (this)
            {
                try
                {
                    // CAMERAOFF on failure makes a broken connection look like a switched-off
                    // camera.
                    return m_model.GetCameraStatus();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetCameraStatus", e.Message));
                    return CameraStatus.CAMERAOFF;
                }
            }
        }

        public bool CameraAvailable()
        {
            lock (this)
            {
                try
                {
                    // False covers both "no camera" and a failed query.
                    return m_model.CameraAvailable();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "CameraAvailable", e.Message));
                    return false;
                }
            }
        }

        public void WriteToLog(string clientID, string _msg, norlania.valsato.ispc.LogType _log)
        {
            lock (this)
            {
                try
                {
                    // If sending the message to the model's log throws, the failure is recorded in
                    // the local FormLogs instead, and the original message is not written there.
                    m_model.WriteToLog(clientID, _msg, _log);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "WriteToLog", e.Message));
                }
            }
        }
        #endregion

        public bool TryToConnectScanner(Int32 _id)
        {
            lock (this)
            {
                try
                {
                    // The id is forwarded unchanged; false covers a failed connection attempt and
                    // a thrown exception.
                    return m_model.TryToConnectScanner(_id);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "TryToConnectScanner", e.Message));
                    return false;
                }
            }
        }

     

        public SPCState GetState()
        {
            lock (this)
            {
                try
                {
                    // NoConnection on failure, unlike GetStateDetails, which falls back to
                    // NoScannerConnected.
                    return m_model.GetState();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetState",e.Message));
                    return SPCState.NoConnection;
                }
            }
        }

        public string GetWorkFolder()
        {
            lock (this)
            {
                try
                {
                    // Null on failure, including when m_model itself is null.
                    return m_model.GetWorkFolder();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetWorkFolder", e.Message));
                    return null;
                }
            }
        }

        public void SetWorkFolder(string _path)
        {
            lock (this)
            {
                try
                {
                    // The path reaches the model as given, without checks.
                    m_model.SetWorkFolder(_path);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetWorkFolder", e.Message));
                }
            }
        }

        public Int32 GetScannerID()
        {
            lock (this)
            {
                try
                {
                    // Zero on failure, so a caller cannot tell a real id of 0 from a failed query
                    // without the log.
                    return m_model.GetScannerID();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetScannerID", e.Message));
                    return 0;
                }
            }
        }

        public string[] GetScannerConfigs()
        {
            lock (this)
            {
                try
                {
                    // Null on failure rather than an empty array, so callers that iterate must
                    // check for null.
                    return m_model.GetScannerConfigs();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetScannerConfigs", e.Message));
                    return null;
                }
            }
        }

        public bool SetZendenix(byte[] _bxml)
        {
            lock (this)
            {
                try
                {
                    // The byte array is forwarded unchanged; false covers rejection by the model
                    // and an exception.
                    return m_model.SetZendenix(_bxml);
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetZendenix", e.Message));
                    return false;
                }
            }
        }

        public double GetPanPosition()
        {
            lock (this)
            {
                try
                {
                    // 0.0 on failure, which reads the same as a real pan position of zero.
                    return m_model.GetPanPosition();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "GetPanPosition",e.Message));
                    return 0.0;
                }
            }
        }

        public void SetZero()
        {
            lock (this)
            {
                try
                {
                    // Void command; a failure is only logged.
                    m_model.SetZero();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "SetZero", e.Message));
                }
            }
        }

        public bool ScanFromPreset()
        {
            lock (this)
            {
                try
                {
                    // False covers both a model refusal and an exception.
                    return m_model.ScanFromPreset();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "ScanFromPreset", e.Message));
                    return false;
                }
            }
        }

        public void Stop()
        {
            lock (this)
            {
                try
                {
                    // Stop uses the same lock as Scan, so if a Scan call made through this wrapper
                    // is still running on another thread, Stop waits until it returns.
                    m_model.Stop();
                }
                catch (Exception e)
                {
					m_logs.LogInfo(string.Format(err_fmt, "Stop", e.Message));
                }
            }
        }

       
        public bool GetFanStatus()
        {
            lock (this)
            {
                try
                {
                    // False on failure reads the same as a fan reported off.
                    return m_model.GetFanStatus();
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetFanStatus", e.Message));
					return false;
                }
            }
        }

        public void SetFanStatus(bool val)
        {
            lock (this)
            {               
                try
                {
                    // The value is forwarded unchanged; a failed set is only logged, so
                    // GetFanStatus is the way to confirm the result.
                    m_model.SetFanStatus(val);
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetFanStatus", e.Message));
                }
            }
        }
	}


}
