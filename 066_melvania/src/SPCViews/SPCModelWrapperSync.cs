/*
 * Forwards every call to another ISPCModel under one lock, and catches any exception that inner
 * call throws so it does not reach the caller. Each member takes the monitor on this wrapper
 * instance, passes its arguments unchanged to m_model, and returns the inner result on success.
 * When the inner call throws, the catch writes one line built from err_fmt to m_logs. The member
 * then returns a fixed fallback: null, false, 0, a fixed state or camera status, or nothing for
 * void members, with out parameters given placeholder values. Both collaborators are fixed in the
 * constructor, and no member can replace them later.
 */
using System;
using norlania.valsato.ispc; 
using norlania.lib.math.scan;

using norlania.lib.log; 

namespace SPCViews
{
    /// <summary>
    /// Implementing both interfaces lets one wrapper stand in wherever either is expected, while
    /// every member still forwards to the same m_model.
    /// </summary>
    public class SPCModelWrapperSync : ISPCModel, ITorsaraModel
    {
        /// <summary>
        /// Two placeholders, a member name and then a message, with no space after "in". With
        /// "Scan" and the message "timeout" it yields "Error inScan :timeout". The field is static,
        /// so all instances share the same text.
        /// </summary>
        static string err_fmt = "Error in{0} :{1}";
        
        /// <summary>
        /// The wrapped model that receives every call. It is assigned only in the constructor, so
        /// every call on this wrapper reaches the same object.
        /// </summary>
        private ISPCModel m_model; 
        
        /// <summary>
        /// Used only inside catch blocks, so a call that succeeds writes nothing here, and a call
        /// that fails writes exactly one LogInfo line.
        /// </summary>
        private FormLogs m_logs; 

        /// <summary>
        /// Stores both references as given, with no checks. A null imodel makes each later forward
        /// throw NullReferenceException inside its try, which is logged and answered with the
        /// fallback. A null logs makes that logging call throw out of the catch to the caller.
        /// </summary>
        public SPCModelWrapperSync(ISPCModel imodel, FormLogs logs)
        {
            this.m_model = imodel;
            this.m_logs = logs; 
        }

        /// <summary>
        /// Property with the same lock-and-catch shape as the methods below; it yields null when
        /// the inner getter throws.
        /// </summary>
        public ITorsaraVersionReporter VersionReporter
        {
            get
            {
                // The monitor is the wrapper object itself, so this getter waits while any other
                // member of the same instance is running. Returning from inside the lock still
                // releases the monitor.
                lock (this)
                {
                    try
                    {
                        return m_model.VersionReporter;
                    }
                    catch (Exception rx)
                    {
                        // The message is formatted twice. For an exception message "boom", the
                        // inner Format with an empty name gives "Error in :boom". The outer Format
                        // then prefixes the member name, giving "Error inVersionReporter :Error in
                        // :boom".
                        m_logs.LogInfo(string.Format(err_fmt, "VersionReporter", string.Format(err_fmt, "", rx.Message)));
                        return null;
                    }
                }; 
            }
        }

        /// <summary>
        /// Void forward, so the caller gets no status back and a failure shows only in the log.
        /// </summary>
        public void CreateCalculator()
        {
            lock (this)
            {
                try
                {
                    m_model.CreateCalculator();
                    return;
                }
                catch (Exception rx)
                {
                    // Uses the same two-level formatting as VersionReporter, so the logged text
                    // carries the "Error in" prefix twice.
                    m_logs.LogInfo(string.Format(err_fmt, "CreateCalculator", string.Format(err_fmt, "", rx.Message)));
                } 
            }; 
        }

        /// <summary>
        /// Returns the inner model's calculator, or null if fetching it threw.
        /// </summary>
        public ICaldeLio.IScannerCalculator GetCalculator()
        {
            lock (this)
            {
                try
                {
                   return m_model.GetCalculator();
                    
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetCalculator", string.Format(err_fmt, "", rx.Message))); 
                } 
            };
            // Reached only after the catch has run, because a successful call already returned
            // from inside the lock.
            return null; 
        }
        
        /// <summary>
        /// False covers both a false result from the inner model and an exception. The return value
        /// alone cannot tell the two apart; only the log shows which one happened.
        /// </summary>
        public bool SavePreferences(byte[] _prefs, string fn)
        {
            lock (this)
            {
                try
                {
                    return m_model.SavePreferences(_prefs, fn); 
                }
                catch (Exception rx)
                {
                    // From here on the message is formatted once. With a message "access denied"
                    // the line reads "Error inSavePreferences :access denied".
                    m_logs.LogInfo(string.Format(err_fmt, "SavePreferences", rx.Message));
                } 
            }; return false; 
        }

        /// <summary>
        /// Same pattern as SavePreferences, with no arguments; false on failure.
        /// </summary>
        public bool SaveCurrentPreferences()
        {
            lock (this)
            {

                try
                {
                    return m_model.SaveCurrentPreferences(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SaveCurrentPreferences", rx.Message))  ;
                }
            }; return false; 
        }

        /// <summary>
        /// Void forward; an exception during power-down is logged and the method simply returns.
        /// </summary>
        public void PowerDown()
        {
            lock (this)
            {
                try
                {
                    m_model.PowerDown();
                    return;
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "PowerDown", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Returns the inner result, or false when Unmount threw.
        /// </summary>
        public bool Unmount()
        {
            lock (this)
            {
                try
                {
                    return m_model.Unmount();
                    
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "Umount", rx.Message)); 
                }
            }; return false; 
        
        }

        /// <summary>
        /// Void forward; any exception is logged and swallowed, so the caller continues as if the
        /// call had finished.
        /// </summary>
        public void ShutDown()
        {
            lock (this)
            {
                try
                {
                    m_model.ShutDown();
                    return;
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "ShutDown", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Null on failure, so callers must handle a missing name whether it came from the inner
        /// model or from an exception.
        /// </summary>
        public string GetScanFileName()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetScanFileName(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetScanFileName", rx.Message)); 

                }
            };
            return null; 
        }
        /// <summary>
        /// fileName is passed through unchecked; a rejection by the inner model surfaces only as a
        /// logged exception.
        /// </summary>
        public void SetScanFileName(string fileName)
        {
            lock (this)
            {
                try
                {
                    m_model.SetScanFileName(fileName);
                     
                }
                catch (Exception rx)
                {
                     m_logs.LogInfo(string.Format(err_fmt, "SetScanFileName", rx.Message)); 

                }
            }; 
        }

        /// <summary>
        /// Rectangles and the converter string go to the inner model untouched, so any validation
        /// happens there. A null result here means the conversion threw.
        /// </summary>
        public double[] ConvertPixelsToRegions(SPCRectangle[] inr, string pixConverter)
        {
            lock (this)
            {
                try
                {
                    return m_model.ConvertPixelsToRegions(inr, pixConverter); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "ConvertPixelsToRegions", rx.Message)); 
                }
            }; return null; 
        }
        /// <summary>
        /// Same shape as ConvertPixelsToRegions, with integer point coordinates as input and a
        /// double array or null as output.
        /// </summary>
        public double[] ConvertPixelsToAngles(int[] points, string pixConverter)
        {
            lock (this)
            {
                try
                {
                    return m_model.ConvertPixelsToAngles(points, pixConverter); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "ConvertPixelsToAngles", rx.Message)); 
                }
            }; return null; 
        }
        /// <summary>
        /// The inverse direction of ConvertPixelsToAngles; it returns null rather than an empty
        /// array when the inner call throws.
        /// </summary>
        public int[] ConvertAnglesToPixels(double[] points, string pixConverter)
        {
            lock (this)
            {
                try
                {
                    return m_model.ConvertAnglesToPixels(points, pixConverter); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "ConvertAnglesToPixels", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// A C# default value is taken from the static type at the call site. A call made through a
        /// SPCModelWrapperSync reference without width passes 185, while a call through the
        /// interface uses whatever default the interface declares.
        /// </summary>
        public string GeneratePreviewPixtureContext(int NX, int NY, double width = 185)
        {
            lock (this)
            {
                try
                {
                    return m_model.GeneratePreviewPixtureContext(NX, NY, width); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GeneratePreviewPixtureContext", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// Void forward with no arguments; a failed start of a new scan is only logged.
        /// </summary>
        public void NewScan()
        {
            lock (this)
            {
                try
                {
                    m_model.NewScan(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "NewScan", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// ms is forwarded without a range check, so zero or negative values reach the inner model
        /// as given.
        /// </summary>
        public void BeepOnce(int ms)
        {
            lock (this)
            {
                try
                {
                    m_model.BeepOnce(ms); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "BeepOnce", rx.Message)); 
                }
            };
        }

        /// <summary>
        /// Both durations pass through unchanged. Any pattern started by the inner model keeps
        /// running after this method returns, until BeepStop is called.
        /// </summary>
        public void BeepStart(int mson, int msoff)
        {
            lock (this)
            {
                try
                {
                    m_model.BeepStart(mson, msoff); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "BeepStart", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Void forward; if stopping throws, the failure is logged and nothing else happens here.
        /// </summary>
        public void BeepStop()
        {
            lock (this)
            {
                try
                {
                    m_model.BeepStop(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "BeepStop", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// The lock is held for the whole inner Scan call, so every other member of this wrapper
        /// waits until that call returns or throws.
        /// </summary>
        public bool Scan(ScanModeParams _scanPars)
        {
            lock (this)
            {
                try
                {
                    return m_model.Scan(_scanPars); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "Scan", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// converterString is an out parameter, filled by the inner model on success.
        /// </summary>
        public byte[] GetPreview(out string converterString)
        {
            lock (this)
            {
                try
                {
                    return m_model.GetPreview(out converterString); 
                }
                catch (Exception rx)
                {
                    // An out parameter must be definitely assigned before the method leaves, so
                    // the catch sets it to null before the fallback return of null.
                    converterString = null;
                    m_logs.LogInfo(string.Format(err_fmt, "GetPreview", rx.Message)); 
                }
            }; return null; 
        }

        public string GetPreviewContext()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetPreviewContext(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetPreviewContext", rx.Message)); 
                }
            }; return null; 
        }

        public string GetPreviewAsString()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetPreviewAsString(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetPreviewAsString", rx.Message)); 
                }
            }; return null; 
        }

        public string GetScanDirectory()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetScanDirectory(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetScanDirectory", rx.Message)); 
                }
            }; return null; 
        }

        public bool SetScanDirectory(string _dir)
        {
            lock (this)
            {
                try
                {
                    return m_model.SetScanDirectory(_dir); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetScanDirectory", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// pos and oldSessionID are the only inputs; every other value comes back through out
        /// parameters filled by the inner call in one step, under one lock.
        /// </summary>
        public SPCState GetStateDetails(long pos, out long newPos, out string logData, out int progress, 
            out long paramsTicks, out long imageTicks, out long imageStartedTicks, out long imageUpdateTicks, 
            out string _id, string oldSessionID, out string _sessionID, out melvania.lib.Interfaces.BatteryInfo _bi, 
            out int _scanDelay, out bool _umount)
        {
            lock (this)
            {
                try
                {
                    return m_model.GetStateDetails(pos, out newPos, out logData, out progress, out paramsTicks, 
                        out imageTicks, out imageStartedTicks, out imageUpdateTicks, out _id, oldSessionID,
                        out _sessionID, out _bi, out _scanDelay, out _umount); 
                }
                catch (Exception rx)
                {
                    // C# requires every out parameter to be assigned before the fallback return.
                    // Counts and ticks get 0, strings get null, _umount gets false, and _bi gets a
                    // newly constructed BatteryInfo.
                    newPos = 0; logData = null; progress = 0;
                    paramsTicks = 0; imageTicks = 0; imageStartedTicks = 0; imageUpdateTicks = 0;
                    _id = null; _sessionID = null; _bi = new melvania.lib.Interfaces.BatteryInfo();
                    _scanDelay = 0; _umount = false;

                    // After logging, the method reports SPCState.NoScannerConnected. GetState
                    // falls back to SPCState.NoConnection instead, so the two methods report a
                    // failure with different states.
                    m_logs.LogInfo(string.Format(err_fmt, "GetStateDetails", rx.Message)); 
                }
            }; return SPCState.NoScannerConnected; 
        }

        /// <summary>
        /// Returns the inner configuration string, or null if reading it threw.
        /// </summary>
        public string GetScannerDefaultConfig()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetScannerDefaultConfig(); 

                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetScannerDefaultConfig", rx.Message)); 

                }
            }; return null; 
        }

        /// <summary>
        /// Null on failure, which a caller can pass back into SetPreferences or SavePreferences
        /// unchanged.
        /// </summary>
        public byte[] GetPreferences()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetPreferences(); 
                }
                catch (Exception rx)
                {
                  
                    m_logs.LogInfo(string.Format(err_fmt, "GetPreferences", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// The byte array is handed over as is; whether it is copied or kept is up to the inner
        /// model.
        /// </summary>
        public void SetPreferences(byte[] _pref)
        {
            lock (this)
            {
                try
                {
                    m_model.SetPreferences(_pref);
                     
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetPreferences", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// 0 on failure. Since the inner model may also report 0, a zero progress alone does not
        /// show that the call failed.
        /// </summary>
        public int GetProgress()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetProgress(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetProgress", rx.Message)); 
                }
            }; return 0; 
        }

        /// <summary>
        /// data, len and status go through together, and nothing here checks that len fits within
        /// data.
        /// </summary>
        public bool Transfer(byte[] data, int len, int status)
        {
            lock (this)
            {
                try
                {
                    return m_model.Transfer(data, len, status); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "Transfer", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// Returns the inner file name, or null when the call threw.
        /// </summary>
        public string TransferedFileName()
        {
            lock (this)
            {
                try
                {
                    return m_model.TransferedFileName(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "TransferedFileName", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// path is forwarded unchecked; false means either a refusal by the inner model or a logged
        /// exception.
        /// </summary>
        public bool RegisterZendenixFile(string path)
        {
            lock (this)
            {
                try
                {
                    return m_model.RegisterZendenixFile(path); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "RegisterZendenixFile", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// savedTimeStamp is produced by the inner model and must still be assigned on the failure
        /// path.
        /// </summary>
        public void SetParams(TorsaraParams torsaraParams, string _id, out long savedTimeStamp)
        {
            lock (this)
            {
                try
                {
                    m_model.SetParams(torsaraParams, _id, out savedTimeStamp); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetParams", rx.Message)); 
                    // Set after logging because the throwing inner call leaves the out parameter
                    // unassigned, and the method cannot return until it holds a value.
                    savedTimeStamp = 0; 
                }
            }; 
        }

        /// <summary>
        /// Null on failure, so callers must check before reading any field of the returned
        /// parameters.
        /// </summary>
        public TorsaraParams GetParams()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetParams(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetParams", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// The angle is passed through without a range check; any range rule is left to the inner
        /// model.
        /// </summary>
        public void SetPanPosition(double ang)
        {
            lock (this)
            {
                try
                {
                    m_model.SetPanPosition(ang); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetPanPosition", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Void forward; a failed park is only visible in the log.
        /// </summary>
        public void Park()
        {
            lock (this)
            {
                try
                {
                    m_model.Park(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "Park", rx.Message)); 
                }
            };
        }

        /// <summary>
        /// False both when no parking position is set and when the query threw.
        /// </summary>
        public bool ParkingPositionSpecified()
        {
            lock (this)
            {
                try
                {
                    return m_model.ParkingPositionSpecified();
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "ParkingPositionSpecified", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// Void forward; an exception is logged and the method returns normally.
        /// </summary>
        public void FindZero()
        {
            lock (this)
            {
                try
                {
                    m_model.FindZero(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "FindZero", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Returns the inner answer, or false when the call threw.
        /// </summary>
        public bool IsEmbedded()
        {
            lock (this)
            {
                try
                {
                    return m_model.IsEmbedded(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "IsEmbedded", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// Four out values describe the image; the bool result comes straight from the inner call
        /// on success.
        /// </summary>
        public bool GetImageSize(out int NX, out int NY, out int idxF, out int idxB)
        {
            lock (this)
            {
                try
                {
                    return m_model.GetImageSize(out NX, out NY, out idxF, out idxB); 
                }
                catch (Exception rx)
                {
                    // The chained assignment sets all four outputs to 0 so they are definitely
                    // assigned before the fallback false.
                    NX = NY = idxF = idxB = 0;
                    m_logs.LogInfo(string.Format(err_fmt, "GetImageSize", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// Returns the inner rectangle text, or null on failure.
        /// </summary>
        public string GetImageScanRect()
        {

            lock (this)
            {
                try
                {
                    return m_model.GetImageScanRect(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetImageScanRect", rx.Message)); 
                }
            }; return null; 

        }

        /// <summary>
        /// Two out indices plus a bool result, with the same fallback pattern as GetImageSize.
        /// </summary>
        public bool GetImageCurrentIdx(out int ptrF, out int ptrB)
        {
            lock (this)
            {
                try
                {
                    return m_model.GetImageCurrentIdx(out ptrF, out ptrB); 
                }
                catch (Exception rx)
                {
                    // Both indices become 0 before the method returns false, satisfying the
                    // out-parameter rule.
                    ptrF = ptrB = 0; 
                    m_logs.LogInfo(string.Format(err_fmt, "GetImageCurrentIdx", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// ptr goes to the inner model unchecked, so an out-of-range index shows up as a logged
        /// exception and a null line.
        /// </summary>
        public short[] GetScanLine(int ptr)
        {
            lock (this)
            {
                try
                {   
                    return m_model.GetScanLine(ptr); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetScanLine", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// No return value; all of the result travels through nlines and closed.
        /// </summary>
        public void GetImageCurrentNLines(out int nlines, out bool closed)
        {
            lock (this)
            {
                try
                {
                    m_model.GetImageCurrentNLines(out nlines, out closed); 

                }
                catch (Exception rx)
                {
                    // Placeholders of 0 lines and not closed are what a caller sees after a
                    // failure.
                    nlines = 0; closed = false;
                    m_logs.LogInfo(string.Format(err_fmt, "GetImageCurrentNLines", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// idx is forwarded unchecked; xpix and buf come only from the inner model.
        /// </summary>
        public void GetRawScanLine(int idx, out double xpix, out short[] buf)
        {

            lock (this)
            {
                try
                {
                    m_model.GetRawScanLine(idx, out xpix, out buf); 
                }
                catch (Exception rx)
                {
                    // xpix 0 and a null buffer mark the failure, so callers must null-check buf.
                    xpix = 0; buf = null;
                    m_logs.LogInfo(string.Format(err_fmt, "GetRawScanLine", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Same contract as GetRawScanLine, but the line data is returned as compressed bytes.
        /// </summary>
        public void GetCompressedRawScanLine(int idx, out double xpix, out byte[] buf)
        {

            lock (this)
            {
                try
                {
                    m_model.GetCompressedRawScanLine(idx, out xpix, out buf); 
                }
                catch (Exception rx)
                {

                    // Same placeholders as the raw variant, assigned before the method leaves.
                    xpix = 0; buf = null;
                    m_logs.LogInfo(string.Format(err_fmt, "GetCompressedRawScanLine", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// The range idx1 to idx2 is interpreted by the inner model; this wrapper only passes it
        /// on.
        /// </summary>
        public void GetNCompressedRawScanLines(int idx1, int idx2, out double[] xpix, out byte[][] buf)
        {
            lock (this)
            {
                try
                {
                    m_model.GetNCompressedRawScanLines(idx1, idx2, out xpix, out buf); 
                }
                catch (Exception rx)
                {
                    // Both arrays are set to null rather than empty, so callers must null-check
                    // each before indexing.
                    xpix = null; buf = null;
                    m_logs.LogInfo(string.Format(err_fmt, "GetNCompressedRawScanLines", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Void forward; a failed shot is logged and swallowed.
        /// </summary>
        public void ManualShot()
        {
            lock (this)
            {
                try
                {
                    m_model.ManualShot();
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "ManualShot", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// The lock is held for the whole inner call, however long the series of shots takes.
        /// </summary>
        public void MakeSeriesOfShots()
        {
            lock (this)
            {
                try
                {
                    m_model.MakeSeriesOfShots(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "MakeSeriesOfShots", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// 0 on failure, which callers cannot tell apart from having no photos.
        /// </summary>
        public int GetPhotosNumber()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetPhotosNumber(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetPhotosNumber", rx.Message)); 
                }
            }; return 0; 
        }

        /// <summary>
        /// idx is forwarded unchecked; a null result covers an exception from the inner model.
        /// </summary>
        public byte[] GetPhoto(int idx)
        {
            lock (this)
            {
                try
                {
                    return m_model.GetPhoto(idx); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetPhoto", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// Void forward; if erasing throws, the failure is logged and nothing else happens here.
        /// </summary>
        public void EraseTiltData()
        {
            lock (this)
            {
                try
                {
                    m_model.EraseTiltData(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "EraseTiltData", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// 0 on failure, which is indistinguishable from a real reading of 0.
        /// </summary>
        public double GetTiltValue()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetTiltValue(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetTiltValue", rx.Message)); 
                }
            }; return 0; 
        }

        /// <summary>
        /// val is forwarded without a check on allowed modes.
        /// </summary>
        public void SetTiltMode(int val)
        {
            lock (this)
            {

                try
                {
                    m_model.SetTiltMode(val); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetTiltMode", rx.Message)); 
                }
            }
        }

        /// <summary>
        /// Returns the inner mode, or 0 after a logged exception.
        /// </summary>
        public int GetTiltMode()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetTiltMode(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetTiltMode", rx.Message)); 
                }
            }; return 0; 
        }

        /// <summary>
        /// Falls back to CameraStatus.CAMERAOFF when the inner call throws.
        /// </summary>
        public melvania.lib.Interfaces.CameraStatus UpdateCamera()
        {
            lock (this)
            {
                try
                {
                    return m_model.UpdateCamera(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "UpdateCamera", rx.Message)); 
                }
            }; return melvania.lib.Interfaces.CameraStatus.CAMERAOFF; 
        }

        /// <summary>
        /// Same fallback as UpdateCamera: CAMERAOFF when the query fails.
        /// </summary>
        public melvania.lib.Interfaces.CameraStatus GetCameraStatus()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetCameraStatus(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetCameraStatus", rx.Message)); 
                }
            }; return melvania.lib.Interfaces.CameraStatus.CAMERAOFF; 
        }

        /// <summary>
        /// False covers both an unavailable camera and a failed query.
        /// </summary>
        public bool CameraAvailable()
        {
            lock (this)
            {
                try
                {
                    return m_model.CameraAvailable(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "CameraAvailable", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// Any failure of the inner model's own logging is reported through m_logs instead of
        /// reaching the caller.
        /// </summary>
        public void WriteToLog(string clientID, string _msg, LogType _log)
        {
            lock (this)
            {
                try
                {
                    m_model.WriteToLog(clientID, _msg, _log);
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "WriteToLog", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// False means either the connection attempt failed or it threw; the log separates the two
        /// cases.
        /// </summary>
        public bool TryToConnectScanner(int _id)
        {
            lock (this)
            {
                try
                {
                    return m_model.TryToConnectScanner(_id); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "TryToConnectScanner", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// The fallback here is SPCState.NoConnection.
        /// </summary>
        public SPCState GetState()
        {

            lock (this)
            {
                try
                {
                    return m_model.GetState(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetState", rx.Message)); 
                }
            }; return SPCState.NoConnection; 
        }

        /// <summary>
        /// Returns the inner folder, or null on failure.
        /// </summary>
        public string GetWorkFolder()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetWorkFolder(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetWorkFolder", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// _path is forwarded unchecked; a rejection shows only as a logged exception.
        /// </summary>
        public void SetWorkFolder(string _path)
        {
            lock (this)
            {
                try
                {
                    m_model.SetWorkFolder(_path); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetWorkFolder", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// 0 on failure, so callers cannot tell it from a real identifier of 0 without the log.
        /// </summary>
        public int GetScannerID()
        {
            lock (this)
            {
                try
                {
                   return m_model.GetScannerID(); 
                   
                }
                catch (Exception rx)
                {
                   m_logs.LogInfo(string.Format(err_fmt, "GetScannerID", rx.Message)); 
                }
            }; return 0;
        }

        /// <summary>
        /// Null rather than an empty array on failure.
        /// </summary>
        public string[] GetScannerConfigs()
        {
            lock (this)
            {
                try
                {
                    return m_model.GetScannerConfigs(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetScannerConfigs", rx.Message)); 
                }
            }; return null; 
        }

        /// <summary>
        /// The byte array is passed through unchanged; false covers a refusal and an exception
        /// alike.
        /// </summary>
        public bool SetZendenix(byte[] _bxml)
        {

            lock (this)
            {
                try
                {
                    return m_model.SetZendenix(_bxml); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetZendenix", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// 0 on failure, which is also a valid-looking angle.
        /// </summary>
        public double GetPanPosition()
        {
            lock (this)
            {

                try
                {
                    return m_model.GetPanPosition(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetPanPosition", rx.Message)); 
                }
            }; return 0; 
        }

        /// <summary>
        /// Void forward; a failed zero-setting is only logged.
        /// </summary>
        public void SetZero()
        {
            lock (this)
            {
                try
                {
                    m_model.SetZero(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetZero", rx.Message)); 
                }
            }; 
        }

        /// <summary>
        /// Returns the inner result, or false if the call threw.
        /// </summary>
        public bool ScanFromPreset()
        {
            lock (this)
            {
                try
                {
                    return m_model.ScanFromPreset(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "ScanFromPreset", rx.Message)); 
                }
            }; return false;
        }

        /// <summary>
        /// Stop waits for the monitor like every other member, so it cannot begin while another
        /// call through this wrapper, such as Scan, still holds the lock.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                try
                {
                    m_model.Stop(); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "Stop", rx.Message)); 
                }
            }; return; 
        }

        /// <summary>
        /// False covers both a fan that is off and a failed query.
        /// </summary>
        public bool GetFanStatus()
        {

            lock (this)
            {
                try
                {
                   return  m_model.GetFanStatus();
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "GetFanStatus", rx.Message)); 
                }
            }; return false; 
        }

        /// <summary>
        /// val is passed straight to the inner model; a failure is logged and the method returns
        /// normally.
        /// </summary>
        public void SetFanStatus(bool val)
        {
            lock (this)
            {
                try
                {
                    m_model.SetFanStatus(val); 
                }
                catch (Exception rx)
                {
                    m_logs.LogInfo(string.Format(err_fmt, "SetFanStatus", rx.Message)); 
                }
            }; return;
        }
    }
}
