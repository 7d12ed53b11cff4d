/*
 * Provides named loggers that format messages for six levels and hand them to per-level
 * LogWriteLine delegates held in static fields, so every logger shares the same sinks. GetLogger
 * returns one NORLANIALogOrigin per name, cached under a lock, and a logger only adds its level
 * prefix and its name before calling the delegate for that level. Each delegate starts as a public
 * static method named in the application settings, or as EmptyWriteLine. LogToWriteLine and
 * LogToFile add handlers to the levels in a mask through lock-free compare-and-swap loops. Prefix
 * texts, and whether prefix and name are printed, also come from the settings.
 */
namespace norlania.lib.log
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using System.Configuration;

    using System.IO;
    using System.Diagnostics;

    using System.Reflection;
    

    #endregion
    #region NORLANIALog
    #region public class NORLANIALog
    public class NORLANIALog
    {
        /// <summary>
        /// GetLogger locks this dictionary for each lookup and insert; keys are compared
        /// case-sensitively by the default string comparer.
        /// </summary>
        public static Dictionary<string, NORLANIALogOrigin> Loggers = new Dictionary<string, NORLANIALogOrigin>();

        #region GetLogger
        /// <summary>
        /// Type.Name has no namespace, so types of the same name in different namespaces share one
        /// logger.
        /// </summary>
        public static IBSILog GetLogger(Type _type)
        {
            return GetLogger(_type.Name);
        }
        /// <summary>
        /// A null name makes the dictionary throw ArgumentNullException.
        /// </summary>
        public static IBSILog GetLogger(string _str)
        {
            NORLANIALogOrigin _origin;
            lock (Loggers)
            {
            // Lookup and insert happen under one lock, so two threads asking for a new name at the
            // same moment get the same instance.
            if (!Loggers.TryGetValue(_str,out _origin))
            {
                _origin = new NORLANIALogOrigin(_str);
                Loggers.Add(_str,_origin);
            }
            }
            return _origin;
        }
        #endregion
        #region Log To
          #region LogAllToFile
        public static void LogAllToFile(string path, bool useDate)
        {
            LogToFile(LogMessageType.ALL, path, useDate);
        }
        #endregion
        #region LogToFile
        /// <summary>
        /// A bare file name such as "app.log" has an empty directory part and is placed in the full
        /// path of the current directory. Each property set recomputes the LogWriter path, and the
        /// last one, UseDate, fixes it. With useDate true the file is the directory, a separator, a
        /// yyMMdd_HHmm_ss stamp of this moment, "_" and the name. Each call subscribes another
        /// LogWriter, kept alive only by the delegates.
        /// </summary>
        public static void LogToFile(LogMessageType messageTypes, string path, bool useDate)
        {
                string dir = Path.GetDirectoryName(path);
                if (dir == "")
                    dir = Path.GetFullPath(".");
                
                LogWriter w = new LogWriter() { LogDirectory = dir, LogName = Path.GetFileName(path), UseDate = useDate };
                // LogWriter.WriteLine catches its own exceptions and after a failure switches to
                // TextWriter.Null, so a broken file drops its later lines without stopping the
                // other handlers in the chain.
                LogToWriteLine(messageTypes, w.WriteLine);            
        }
        #endregion
        #region LogToWriteLine
        /// <summary>
        /// Each level bit is tested on its own, so one mask can subscribe proc to several levels;
        /// subscribing the same proc twice to one level makes it run twice per message.
        /// </summary>
        public static void LogToWriteLine(LogMessageType messageTypes, LogWriteLine proc)
        {
            // Goes through the events' compare-and-swap add, so it may run while other threads log
            // or subscribe.
            if ((messageTypes & LogMessageType.FATAL) != 0)
                NORLANIALogOrigin.FatalWriteLine += proc;
            if ((messageTypes & LogMessageType.ERROR) != 0)
                NORLANIALogOrigin.ErrorWriteLine += proc;
            if ((messageTypes & LogMessageType.WARN) != 0)
                NORLANIALogOrigin.WarnWriteLine += proc;
            if ((messageTypes & LogMessageType.INFO) != 0)
                NORLANIALogOrigin.InfoWriteLine += proc;
            if ((messageTypes & LogMessageType.TRACE) != 0)
                NORLANIALogOrigin.TraceWriteLine += proc;
            if ((messageTypes & LogMessageType.DEBUG) != 0)
                NORLANIALogOrigin.DebugWriteLine += proc;
        }
        #endregion
        #endregion
        #region Configure
        
        #region private static bool GetBool(string key,bool defVal) 
        /// <summary>
        /// A missing key or a failing configuration read gives defVal; a present value is true only
        /// if it reads TRUE ignoring case, so "1" or "yes" give false.
        /// </summary>
        private static bool GetBool(string key, bool defVal)
        {
            try
            {
                string val = ConfigurationManager.AppSettings[key];
                if (val == null)
                    return defVal;
                return val.ToUpper() == "TRUE";
            }
            catch (Exception)
            {
                return defVal;
            }
        }
        #endregion
        /// <summary>
        /// Read once, when the class's static fields are initialized; Configure or the setter can
        /// change it afterwards.
        /// </summary>
        private static bool useNorlaniaLog = GetBool("norlania.lib.log.use",false);
        
        public static bool UseNorlaniaLog
        {
            get { return NORLANIALog.useNorlaniaLog; }
            set { NORLANIALog.useNorlaniaLog = value; }
        }
        public static void Configure()
        {
            // Only sets the flag: no settings are reread and no level delegate changes.
            useNorlaniaLog = true;
        }
        #endregion

        #region EmptyWriteLine
        /// <summary>
        /// Default handler for every level; the Is…Enabled properties treat a level whose delegate
        /// is exactly this method as disabled.
        /// </summary>
        public static void EmptyWriteLine(string str)
        {
        }
        #endregion
    }
    #endregion
    #region public class NORLANIALogOrigin
    /// <summary>
    /// Per-name logger: an instance holds its name and two print flags, while sinks and prefix
    /// texts are static, so subscribing a sink changes the output of every logger.
    /// </summary>
    public class NORLANIALogOrigin : IBSILog
    {
        #region Logging Methods

        #region Trace
        #region events & delegates
        /// <summary>
        /// Delegates are immutable, so add builds a combined copy and stores it only if the field
        /// still holds the value it started from. If another thread changed the field meanwhile,
        /// the loop retries with the newer value, so concurrent subscribers keep each other's
        /// handlers.
        /// </summary>
        public static event LogWriteLine TraceWriteLine
        {
            add
            {
                LogWriteLine oldEvent = traceWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Combine(assumedValue, value);
                    // CompareExchange returns the field as it was before the call; a result equal
                    // to assumedValue means this thread's copy was stored.
                    oldEvent = Interlocked.CompareExchange(ref traceWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);
            }
            remove
            {
                LogWriteLine oldEvent = traceWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    // Delegate.Remove drops the last occurrence of value; removing every handler,
                    // EmptyWriteLine included, leaves null, and the log calls then skip the level.
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Remove(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref traceWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);

            }
        } 
        #endregion
        #region public void Trace(object message)
        public void Trace(Object message)
        {
            // The text is prefix, name, then message, and a null message adds nothing. With prefix
            // "TRACE" and name "Worker", Trace("start") passes "TRACE\tWorker\tstart".
            if (traceWriteLine != null)
                traceWriteLine(GetPrefix(TracePrefix) + message);
        }
        #endregion
        #region public void Trace(object message, Exception t)
        public void Trace(Object message, Exception t)
        {
            // Exception.ToString adds type, message and stack trace after a space; t must not be
            // null.
            if (traceWriteLine != null)
                traceWriteLine(GetPrefix(TracePrefix) + message + " " + t.ToString());
        }
        #endregion
        #region public void TraceFormat(string format, params object[] args)
        public void TraceFormat(String format, params object[] args)
        {
            // String.Format uses the current culture here and throws FormatException on a bad
            // format or too few args.
            if (traceWriteLine != null)
                traceWriteLine(GetPrefix(TracePrefix) + String.Format(format,args));
        }	
        #endregion
        #region public bool IsTraceEnabled
        public bool IsTraceEnabled
        {
            // Adding a handler appends it to the delegate's list, and a list of two no longer
            // equals the lone EmptyWriteLine, so any subscription makes this true. The message
            // string is built even when EmptyWriteLine is the only handler, and this check lets
            // callers skip that work.
            get { return (traceWriteLine != null) && (traceWriteLine != NORLANIALog.EmptyWriteLine); }
        }
        #endregion
        #endregion // Trace

        #region Debug
        #region events & delegates
        /// <summary>
        /// Same compare-and-swap subscription as TraceWriteLine, applied to debugWriteLine.
        /// </summary>
        public static event LogWriteLine DebugWriteLine
        {
            add
            {
                LogWriteLine oldEvent = debugWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Combine(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref debugWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);
            }
            remove
            {
                LogWriteLine oldEvent = debugWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Remove(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref debugWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);

            }
        } 
        #endregion

        public void Debug(Object message, Exception exception)
        {
            // exception must not be null; its ToString output follows the message after a space.
            if (debugWriteLine != null)
                debugWriteLine(GetPrefix(DebugPrefix) + message + " " + exception.ToString());
        }
        public void Debug(Object message)
        {
            if (debugWriteLine != null)
                debugWriteLine(GetPrefix(DebugPrefix) + message);
        }
        /// <summary>
        /// provider governs number and date formatting of args, e.g. CultureInfo.InvariantCulture
        /// prints 1.5 where some cultures print 1,5.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, String format, params object[] args)
        {
            if (debugWriteLine != null)
                debugWriteLine(GetPrefix(DebugPrefix) + String.Format(provider, format, args));
        }
        /// <summary>
        /// The fixed-arity overloads pass straight through to the matching String.Format overload
        /// and give the same text as the params form.
        /// </summary>
        public void DebugFormat(String format, Object arg0, Object arg1, Object arg2)
        {
            if (debugWriteLine != null)
                debugWriteLine(GetPrefix(DebugPrefix) + String.Format(format, arg0, arg1, arg2));
        }
        public void DebugFormat(String format, Object arg0, Object arg1)
        {
            if (debugWriteLine != null)
                debugWriteLine(GetPrefix(DebugPrefix) + String.Format(format, arg0, arg1));
        }
        public void DebugFormat(String format, Object arg0)
        {
            if (debugWriteLine != null)
                debugWriteLine(GetPrefix(DebugPrefix) + String.Format(format, arg0));
        }
        public void DebugFormat(String format, params object[] args)
        {
            if (debugWriteLine != null)
                debugWriteLine(GetPrefix(DebugPrefix) + String.Format(format, args));
        }
        public bool IsDebugEnabled
        {
            // Disabled only while debugWriteLine is null or exactly EmptyWriteLine, as for trace.
            get { return (debugWriteLine != null) && (debugWriteLine != NORLANIALog.EmptyWriteLine); }
        }
        #endregion // Debug

        #region Info
        #region events & delegates
        
        /// <summary>
        /// Same compare-and-swap subscription as TraceWriteLine, applied to infoWriteLine.
        /// </summary>
        public static event LogWriteLine InfoWriteLine
        {
            add
            {
                LogWriteLine oldEvent = infoWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Combine(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref infoWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);
            }
            remove
            {
                LogWriteLine oldEvent = infoWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Remove(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref infoWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);

            }
        } 
        #endregion

        #region public void Info(object message, Exception exception)
        /// <summary>
        /// exception must not be null; its text follows the message after a space.
        /// </summary>
        public void Info(Object message, Exception exception)
        {
            if (infoWriteLine != null)
                infoWriteLine(GetPrefix(InfoPrefix) + message + " " + exception.ToString());
        }
        #endregion
        #region public void Info(object message)
        /// <summary>
        /// The prefix comes from InfoPrefix, by default the name of LogMessageType.INFO.
        /// </summary>
        public void Info(Object message)
        {
            if (infoWriteLine != null)
                infoWriteLine(GetPrefix(InfoPrefix) + message);
        } 
        #endregion
        #region public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        /// <summary>
        /// Formats with provider rather than the current culture.
        /// </summary>
        public void InfoFormat(IFormatProvider provider, String format, params object[] args)
        {
            if (infoWriteLine != null)
                infoWriteLine(GetPrefix(InfoPrefix) + String.Format(provider, format, args));
        }
        #endregion
        #region public void InfoFormat(string format, object arg0, object arg1, object arg2)
        public void InfoFormat(String format, Object arg0, Object arg1, Object arg2)
        {
            if (infoWriteLine != null)
                infoWriteLine(GetPrefix(InfoPrefix) + String.Format(format, arg0, arg1, arg2));
        }
        #endregion
        #region public void InfoFormat(string format, object arg0, object arg1)
        public void InfoFormat(String format, Object arg0, Object arg1)
        {
            if (infoWriteLine != null)
                infoWriteLine(GetPrefix(InfoPrefix) + String.Format(format, arg0, arg1));
        }
        #endregion
        #region public void InfoFormat(string format, object arg0)
        public void InfoFormat(String format, Object arg0)
        {
            if (infoWriteLine != null)
                infoWriteLine(GetPrefix(InfoPrefix) + String.Format(format, arg0));
        }
        #endregion
        #region public void InfoFormat(string format, params object[] args)
        public void InfoFormat(String format, params object[] args)
        {
            if (infoWriteLine != null)
                infoWriteLine(GetPrefix(InfoPrefix) + String.Format(format, args));
        }
        #endregion
        #region public bool IsInfoEnabled
        public bool IsInfoEnabled
        {
            // Same rule as IsTraceEnabled, applied to infoWriteLine.
            get { return (infoWriteLine != null) && (infoWriteLine != NORLANIALog.EmptyWriteLine); }
        }
        #endregion
        #endregion // Info

        #region Warn
        #region events & delegates
        /// <summary>
        /// Same compare-and-swap subscription as TraceWriteLine, applied to warnWriteLine.
        /// </summary>
        public static event LogWriteLine WarnWriteLine
        {
            add
            {
                LogWriteLine oldEvent = warnWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Combine(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref warnWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);
            }
            remove
            {
                LogWriteLine oldEvent = warnWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Remove(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref warnWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);

            }
        } 
        #endregion

        public void Warn(Object message, Exception exception)
        {
            // exception must not be null; its text follows the message after a space.
            if (warnWriteLine != null)
                warnWriteLine(GetPrefix(WarnPrefix) + message + " " + exception.ToString());
        }
        public void Warn(Object message)
        {
            if (warnWriteLine != null)
                warnWriteLine(GetPrefix(WarnPrefix) + message);
        }
        public void WarnFormat(IFormatProvider provider, String format, params object[] args)
        {
            if (warnWriteLine != null)
                warnWriteLine(GetPrefix(WarnPrefix) + String.Format(provider, format, args));
        }
        public void WarnFormat(String format, Object arg0, Object arg1, Object arg2)
        {
            if (warnWriteLine != null)
                warnWriteLine(GetPrefix(WarnPrefix) + String.Format(format, arg0, arg1, arg2));
        }
        public void WarnFormat(String format, Object arg0, Object arg1)
        {
            if (warnWriteLine != null)
                warnWriteLine(GetPrefix(WarnPrefix) + String.Format(format, arg0, arg1));
        }
        public void WarnFormat(String format, Object arg0)
        {
            if (warnWriteLine != null)
                warnWriteLine(GetPrefix(WarnPrefix) + String.Format(format, arg0));
        }
        public void WarnFormat(String format, params object[] args)
        {
            if (warnWriteLine != null)
                warnWriteLine(GetPrefix(WarnPrefix) + String.Format(format, args));
        }
        public bool IsWarnEnabled
        {
            // Same rule as IsTraceEnabled, applied to warnWriteLine.
            get { return (warnWriteLine != null) && (warnWriteLine != NORLANIALog.EmptyWriteLine); }
        }
        #endregion // Warn

        #region Error
        #region events & delegates
        /// <summary>
        /// Same compare-and-swap subscription as TraceWriteLine, applied to errorWriteLine.
        /// </summary>
        public static event LogWriteLine ErrorWriteLine
        {
            add
            {
                LogWriteLine oldEvent = errorWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Combine(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref errorWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);
            }
            remove
            {
                LogWriteLine oldEvent = errorWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Remove(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref errorWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);

            }
        } 
        #endregion

        public void Error(Object message, Exception exception)
        {
            // As for the other levels, the message and the exception text are joined by one space,
            // and exception must not be null.
            if (errorWriteLine != null)
                errorWriteLine(GetPrefix(ErrorPrefix) + message + " " + exception.ToString());
        }
        public void Error(Object message)
        {
            if (errorWriteLine != null)
                errorWriteLine(GetPrefix(ErrorPrefix) + message);
        }
        public void ErrorFormat(IFormatProvider provider, String format, params object[] args)
        {
            if (errorWriteLine != null)
                errorWriteLine(GetPrefix(ErrorPrefix) + String.Format(provider, format, args));
        }
        public void ErrorFormat(String format, Object arg0, Object arg1, Object arg2)
        {
            if (errorWriteLine != null)
                errorWriteLine(GetPrefix(ErrorPrefix) + String.Format(format, arg0, arg1, arg2));
        }
        public void ErrorFormat(String format, Object arg0, Object arg1)
        {
            if (errorWriteLine != null)
                errorWriteLine(GetPrefix(ErrorPrefix) + String.Format(format, arg0, arg1));
        }
        public void ErrorFormat(String format, Object arg0)
        {
            if (errorWriteLine != null)
                errorWriteLine(GetPrefix(ErrorPrefix) + String.Format(format, arg0));
        }
        public void ErrorFormat(String format, params object[] args)
        {
            if (errorWriteLine != null)
                errorWriteLine(GetPrefix(ErrorPrefix) + String.Format(format, args));
        }
        public bool IsErrorEnabled
        {
            // Same rule as IsTraceEnabled, applied to errorWriteLine.
            get { return (errorWriteLine != null) && (errorWriteLine != NORLANIALog.EmptyWriteLine); }
        }
        #endregion // Error

        #region Fatal
        #region events & delegates
        /// <summary>
        /// Same compare-and-swap subscription as TraceWriteLine, applied to fatalWriteLine.
        /// </summary>
        public static event LogWriteLine FatalWriteLine
        {
            add
            {
                LogWriteLine oldEvent = fatalWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Combine(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref fatalWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);
            }
            remove
            {
                LogWriteLine oldEvent = fatalWriteLine;
                LogWriteLine assumedValue;
                do
                {
                    assumedValue = oldEvent;
                    LogWriteLine newEvent = (LogWriteLine)Delegate.Remove(assumedValue, value);
                    oldEvent = Interlocked.CompareExchange(ref fatalWriteLine, newEvent, assumedValue);
                } while (oldEvent != assumedValue);

            }
        } 
        #endregion

        public void Fatal(Object message, Exception exception)
        {
            // exception must not be null; its text follows the message after a space.
            if (fatalWriteLine != null)
                fatalWriteLine(GetPrefix(FatalPrefix) + message + " " + exception.ToString());
        }
        public void Fatal(Object message)
        {
            if (fatalWriteLine != null)
                fatalWriteLine(GetPrefix(FatalPrefix) + message);
        }
        /// <summary>
        /// Uses provider for formatting instead of the current culture.
        /// </summary>
        public void FatalFormat(IFormatProvider provider, String format, params object[] args)
        {
            if (fatalWriteLine != null)
                fatalWriteLine(GetPrefix(FatalPrefix) + String.Format(provider, format, args));
        }
        public void FatalFormat(String format, Object arg0, Object arg1, Object arg2)
        {
            if (fatalWriteLine != null)
                fatalWriteLine(GetPrefix(FatalPrefix) + String.Format(format, arg0, arg1, arg2));
        }
        public void FatalFormat(String format, Object arg0, Object arg1)
        {
            if (fatalWriteLine != null)
                fatalWriteLine(GetPrefix(FatalPrefix) + String.Format(format, arg0, arg1));
        }
        public void FatalFormat(String format, Object arg0)
        {
            if (fatalWriteLine != null)
                fatalWriteLine(GetPrefix(FatalPrefix) + String.Format(format, arg0));
        }
        public void FatalFormat(String format, params object[] args)
        {
            if (fatalWriteLine != null)
                fatalWriteLine(GetPrefix(FatalPrefix) + String.Format(format, args));
        }
        public bool IsFatalEnabled
        {
            // Same rule as IsTraceEnabled, applied to fatalWriteLine.
            get { return (fatalWriteLine != null) && (fatalWriteLine != NORLANIALog.EmptyWriteLine); }
        }
        #endregion // Fatal		
        #endregion // Logging Methods


        #region new methods
        #region private static LogWriteLine GetWriteLineProc(string key, LogWriteLine defVal)
        /// <summary>
        /// The setting names a public static method with one string parameter, written as
        /// Type.Method or Type.Method, Assembly. The text from the first comma on, comma included,
        /// is appended back to the class part. So "My.Sink.Write, MyLib" splits into method "Write"
        /// and type "My.Sink, MyLib" for Type.GetType.
        /// </summary>
        private static LogWriteLine GetWriteLineProc(string key, LogWriteLine defVal)
        {
            try
            {
                string val = ConfigurationManager.AppSettings[key];
                // A missing key keeps defVal, which is a lone EmptyWriteLine at every call site
                // below.
                if (val == null)
                    return defVal;
                
                //определяем по сроке вызываемый метод
                string assemblyName = "",methodName;
                // Only the first comma splits; any later commas of an assembly-qualified name stay
                // in the assembly part.
                int i = val.IndexOf(",");
                if (i != -1) 
                {
                    methodName = val.Substring(0, i);
                    assemblyName = val.Substring(i);
                }
                else
                    methodName = val;
                // Without a dot LastIndexOf gives -1 and Substring(0, -1) throws, so the catch
                // returns defVal.
                i = methodName.LastIndexOf(".");
                string proc = methodName.Substring(i + 1);
                string className = methodName.Substring(0, i);

                // An unknown type (GetType gives null), a missing method or a failed binding to
                // LogWriteLine all throw into the catch, which returns defVal.
                Type type = Type.GetType(className+assemblyName);
                MethodInfo method = type.GetMethod(proc,
                    BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(string) }, null);
                Delegate d = Delegate.CreateDelegate(typeof(LogWriteLine), method);
                if (d != null)
                    return (LogWriteLine)d;
                return defVal;
            }
            catch (Exception)
            {
                return defVal;
            }

        }
 	#endregion
        #region private static string GetString(string key,string defVal)
        /// <summary>
        /// A missing key or a failing read gives defVal; a present value is returned unchanged.
        /// </summary>
        private static string GetString(string key, string defVal)
        {
            try
            {
                string val = ConfigurationManager.AppSettings[key];
                if (val == null)
                    return defVal;
                return val;
            }
            catch (Exception)
            {
                return defVal;
            }
        }
        #endregion
        #region private string GetPrefix(string prefix)
        private string GetPrefix(string prefix)
        {
                // Each printed part ends in a tab: prefix "WARN" and name "Db" give "WARN\tDb\t",
                // and with both flags off the message stands alone.
                return  (PrintPrefix ? prefix + "\t" : "") + (PrintOrigin ? (logOrigin + "\t") : "");
        }
        #endregion

        #region static LogWriteLine traceWriteLine, debugWriteLine, infoWriteLine, warnWriteLine, errorWriteLine, fatalWriteLine
        /// <summary>
        /// These run once, in text order, before the fields are first read. Each level starts as
        /// the configured method or a lone EmptyWriteLine, so a configured method makes that
        /// level's Is…Enabled true from the start.
        /// </summary>
        static LogWriteLine traceWriteLine = GetWriteLineProc("norlania.lib.log.TraceWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
        static LogWriteLine debugWriteLine = GetWriteLineProc("norlania.lib.log.DebugWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
        static LogWriteLine infoWriteLine = GetWriteLineProc("norlania.lib.log.InfoWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
        static LogWriteLine warnWriteLine = GetWriteLineProc("norlania.lib.log.WarnWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
        static LogWriteLine errorWriteLine = GetWriteLineProc("norlania.lib.log.ErrorWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
        static LogWriteLine fatalWriteLine = GetWriteLineProc("norlania.lib.log.FatalWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
        #endregion
        #region static string DebugPrefix,TracePrefix,InfoPrefix, WarnPrefix, ErrorPrefix, FatalPrefix;
        /// <summary>
        /// Prefixes default to the LogMessageType member names, and a setting can replace each one.
        /// </summary>
        static string
            DebugPrefix = GetString("norlania.lib.log.DebugPrefix", LogMessageType.DEBUG.ToString()),
            TracePrefix = GetString("norlania.lib.log.TracePrefix", LogMessageType.TRACE.ToString()),
            InfoPrefix = GetString("norlania.lib.log.InfoPrefix", LogMessageType.INFO.ToString()),
            WarnPrefix = GetString("norlania.lib.log.WarnPrefix", LogMessageType.WARN.ToString()),
            ErrorPrefix = GetString("norlania.lib.log.ErrorPrefix", LogMessageType.ERROR.ToString()),
            FatalPrefix = GetString("norlania.lib.log.FatalPrefix", LogMessageType.FATAL.ToString());
        #endregion
        #region private static bool GetBool(string key,bool defVal) 
        /// <summary>
        /// Same rule as NORLANIALog.GetBool: defVal on a missing key or a failure, otherwise true
        /// only for TRUE in any case.
        /// </summary>
        private static bool GetBool(string key, bool defVal)
        {
            try
            {
                string val = ConfigurationManager.AppSettings[key];
                if (val == null)
                    return defVal;
                return val.ToUpper() == "TRUE";
            }
            catch (Exception)
            {
                return defVal;
            }
        }
        #endregion
        /// <summary>
        /// These are instance fields, so the settings are read again for each new logger, and each
        /// logger keeps the values seen at its creation.
        /// </summary>
        bool PrintPrefix = GetBool("norlania.lib.log.PrintPrefix", true);
        bool PrintOrigin = GetBool("norlania.lib.log.PrintOrigin", true);
        #region private bool IsRecursion()
        /// <summary>
        /// Frame 0 is this method and frame 1 its caller; frames from 2 upward are compared with
        /// the caller, so Error → Helper → Error yields true. With fewer than three frames there is
        /// nothing above the caller to compare.
        /// </summary>
        private bool IsRecursion()
        {
            StackTrace st = new StackTrace();
            if (st.FrameCount<3)
                return false;//если нет рекурсии
            MethodBase mb = st.GetFrame(1).GetMethod();
            IntPtr mbPtr = mb.MethodHandle.Value;
            for (int i = 2; i<st.FrameCount; ++i)
            {
                MethodBase mi=st.GetFrame(i).GetMethod();
                // Method handles identify the method itself, so any earlier call of the same
                // method counts, whether or not it was on the same instance.
                if (mi.MethodHandle.Value == mbPtr)
                    return true;
            }
            return false;
        }
        #endregion

        #region logOrigin
        /// <summary>
        /// The name given to GetLogger, printed after the prefix when PrintOrigin is true.
        /// </summary>
        private string logOrigin;
        #endregion

        #region constructor
        public NORLANIALogOrigin(string _str)
        {
            // Constructing directly bypasses NORLANIALog.Loggers, so only loggers obtained through
            // GetLogger are shared by name.
            logOrigin = _str;
        }
        #endregion
        #endregion
    }
    #endregion
    #endregion
}
