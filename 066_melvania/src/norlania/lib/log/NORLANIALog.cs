/*
 * Routes log messages at six levels to string-accepting handlers chosen in the application's
 * appSettings, and provides text writers that fan out, timestamp and lazily open log files.
 * NORLANIALogOrigin builds each message from an optional level prefix and origin name,
 * tab-separated, followed by the text, then calls the static handler for that level. Handlers and
 * prefixes are resolved once, when the type initializes, while the two print switches are read per
 * instance. FormLogs keeps an info writer and an error writer and opens the error file on first
 * use through PrefixedWriter, which stamps each line with the time. LogEx duplicates every write
 * to two writers.
 */
using System;
using System.Text;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace norlania.lib.log
{
	/// Writes messages to the Logs
	public class NORLANIALogOrigin : IBSILog
	{
		// event handlers, custom set WriteLines in App.config
		public static event LogWriteLine TraceWriteLine = GetWriteLineProc("norlania.lib.log.TraceWriteLine", NORLANIALog.EmptyWriteLine);
		/// <summary>
		/// Like every level handler here, this is resolved from its appSettings key when the type
		/// initializes. A missing or unresolvable entry leaves the EmptyWriteLine fallback, so the
		/// field starts non-null.
		/// </summary>
		public static event LogWriteLine DebugWriteLine = GetWriteLineProc("norlania.lib.log.DebugWriteLine", NORLANIALog.EmptyWriteLine);
		public static event LogWriteLine InfoWriteLine = GetWriteLineProc("norlania.lib.log.InfoWriteLine", NORLANIALog.EmptyWriteLine);
		public static event LogWriteLine WarnWriteLine = GetWriteLineProc("norlania.lib.log.WarnWriteLine", NORLANIALog.EmptyWriteLine);
		public static event LogWriteLine ErrorWriteLine = GetWriteLineProc("norlania.lib.log.ErrorWriteLine", NORLANIALog.EmptyWriteLine);
		public static event LogWriteLine FatalWriteLine = GetWriteLineProc("norlania.lib.log.FatalWriteLine", NORLANIALog.EmptyWriteLine);

		// custom set prefix
		private static string DebugPrefix = GetString("norlania.lib.log.DebugPrefix", LogMessageType.DEBUG.ToString());
		/// <summary>
		/// Prefixes default to the LogMessageType member names, such as "TRACE", unless appSettings
		/// overrides them.
		/// </summary>
		private static string TracePrefix = GetString("norlania.lib.log.TracePrefix", LogMessageType.TRACE.ToString());
		private static string InfoPrefix = GetString("norlania.lib.log.InfoPrefix", LogMessageType.INFO.ToString());
		private static string WarnPrefix = GetString("norlania.lib.log.WarnPrefix", LogMessageType.WARN.ToString());
		private static string ErrorPrefix = GetString("norlania.lib.log.ErrorPrefix", LogMessageType.ERROR.ToString());
		private static string FatalPrefix = GetString("norlania.lib.log.FatalPrefix", LogMessageType.FATAL.ToString());

		/// <summary>
		/// Read per instance, unlike the static handlers. Only the text "true", in any letter case,
		/// turns a switch on; any other present value turns it off.
		/// </summary>
		private bool PrintPrefix = NORLANIALogOrigin.GetBool("norlania.lib.log.PrintPrefix", true);
		private bool PrintOrigin = NORLANIALogOrigin.GetBool("norlania.lib.log.PrintOrigin", true);

		// used for messages coming from
		private string logOrigin;
		/// <summary>
		/// The origin string is printed after the level prefix when PrintOrigin is on.
		/// </summary>
		public NORLANIALogOrigin(string _str)
		{
			logOrigin = _str;
		}

		// Retrieves and checks try: Key = methodName, Value = methodInfo
		private static LogWriteLine GetWriteLineProc(string key, LogWriteLine defVal)
		{
			// The setting names a public static method taking one string, optionally followed by a
			// comma and an assembly name. For example, "Ns.Sink.Write, SinkAsm" splits into type
			// "Ns.Sink", method "Write" and suffix ", SinkAsm", which Type.GetType then resolves.
			try
			{
				string methodName = ConfigurationManager.AppSettings[key];
				if (methodName == null)
					return defVal;

				// Only Public Static will be discerned.

				// get declared AssemblyQualifiedType
				string assemblyQualifiedName = "";						// Defaults to current assembly
				int commaIndex = methodName.IndexOf(",");
				string methodTypeName;
				if (commaIndex != -1)									// Strip type from method
				{														// Method will be included with Type
					methodTypeName = methodName.Substring(0, commaIndex);
					// The suffix keeps its leading comma so it can be appended directly to the
					// type name to form an assembly-qualified name.
					assemblyQualifiedName = methodName.Substring(commaIndex);
				}
				else
				{														// Method will be just the method name
					// Without an assembly part, Type.GetType looks only in this library's assembly
					// and the core library.
					methodTypeName = methodName;
				}

				// Gives the MethodInfo from the (methodName, Type) duple [AssemblyName+"."+Type aka nameSpace.Type]
				commaIndex = methodTypeName.LastIndexOf(".");
				// A name with no dot gives index -1, so Substring(0, -1) throws and the catch
				// returns the default.
				string shortMethodName = methodTypeName.Substring(commaIndex + 1);
				string baseTypeName = methodTypeName.Substring(0, commaIndex);
				Type t = Type.GetType(baseTypeName + assemblyQualifiedName);
				// A missing type or method surfaces as an exception here or in CreateDelegate,
				// which also ends in the default.
				MethodInfo mi = t.GetMethod(shortMethodName
					, BindingFlags.Static | BindingFlags.Public
					, null
					, new Type[] { typeof(string) }
					, null
					);

				// Generate Delegate methodInfo
				Delegate d = Delegate.CreateDelegate(typeof(LogWriteLine), mi);
				if (d != null)
					return (LogWriteLine)d;

				return defVal;
			}
			catch (Exception)
			{
				return defVal;
			}
		}

		private static String GetString(string key, string defVal)
		{
			try
			{
				string str = ConfigurationManager.AppSettings[key];
				return str == null ? defVal : str;
			}
			catch (Exception)
			{
				return defVal;
			}
		}

		private String GetPrefix(string prefix)
		{
			// For example, prefix "INFO" and origin "Db" with both switches on give "INFO", tab,
			// "Db", tab. With both switches off, the message is passed on with no prefix.
			return (PrintPrefix ? prefix + "\t" : "") + (PrintOrigin ? logOrigin + "\t" : "");
		}

		private static bool GetBool(string key, bool defVal)
		{
			try
			{
				string str = ConfigurationManager.AppSettings[key];
				return str == null ? defVal : str.ToUpper() == "TRUE";
			}
			catch (Exception)
			{
				return defVal;
			}
		}

		private bool IsRecursion()
		{
			// Frame 0 is this method and frame 1 its caller. The caller counts as recursive if the
			// same method appears again in any deeper frame. With fewer than 3 frames there is no
			// deeper frame to scan.
			StackTrace st = new StackTrace();
			if (st.FrameCount < 3)
				return false;
			IntPtr parentMethod = st.GetFrame(1).GetMethod().MethodHandle.Value;
			for (int k = 2; k < st.FrameCount; k++)
			{
				System.Reflection.MethodBase mb = st.GetFrame(k).GetMethod();
				if (mb.MethodHandle.Value == parentMethod)
					return true;
			}
			return false;
		}
		#region IBSILog Members

		public void Trace(object message)
		{
			// The message object is concatenated, so a null message adds nothing and any other
			// object contributes its ToString text.
			if (TraceWriteLine != null)
				TraceWriteLine(GetPrefix(TracePrefix) + message);
		}

		public void Trace(object message, Exception t)
		{
			// The exception text follows the message after one space, in full ToString form
			// including its stack trace.
			if (TraceWriteLine != null)
				TraceWriteLine(GetPrefix(TracePrefix) + message + " " + t.ToString());
		}

		public void TraceFormat(string format, params object[] args)
		{
			if (TraceWriteLine != null)
				TraceWriteLine(GetPrefix(TracePrefix) + string.Format(format, args));
		}

		public bool IsTraceEnabled
		{
			get
			{
				// Delegates compare by target and method, so a freshly built EmptyWriteLine
				// delegate equals the fallback. The level counts as enabled only when its handler
				// is something else or has extra handlers attached.
				return TraceWriteLine != null && TraceWriteLine != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Debug(object message, Exception exception)
		{
			if (DebugWriteLine != null)
				DebugWriteLine(GetPrefix(DebugPrefix) + message + " " + exception.ToString());
		}

		public void Debug(object message)
		{
			if (DebugWriteLine != null)
				DebugWriteLine(GetPrefix(DebugPrefix) + message);
		}

		public void DebugFormat(IFormatProvider provider, string format, params object[] args)
		{
			// The provider overloads format with the given culture; the others use the current
			// culture.
			if (DebugWriteLine != null)
				DebugWriteLine(GetPrefix(DebugPrefix) + string.Format(provider, format, args));
		}

		public void DebugFormat(string format, object arg0, object arg1, object arg2)
		{
			if (DebugWriteLine != null)
				DebugWriteLine(GetPrefix(DebugPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void DebugFormat(string format, object arg0, object arg1)
		{
			if (DebugWriteLine != null)
				DebugWriteLine(GetPrefix(DebugPrefix) + string.Format(format, arg0, arg1));
		}

		public void DebugFormat(string format, object arg0)
		{
			if (DebugWriteLine != null)
				DebugWriteLine(GetPrefix(DebugPrefix) + string.Format(format, arg0));
		}

		public void DebugFormat(string format, params object[] args)
		{
			if (DebugWriteLine != null)
				DebugWriteLine(GetPrefix(DebugPrefix) + string.Format(format, args));
		}

		public bool IsDebugEnabled
		{
			get
			{
				return DebugWriteLine != null && DebugWriteLine != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Error(object message, Exception exception)
		{
			if (ErrorWriteLine != null)
				ErrorWriteLine(GetPrefix(ErrorPrefix) + message + " " + exception.ToString());
		}

		public void Error(object message)
		{
			if (ErrorWriteLine != null)
				ErrorWriteLine(GetPrefix(ErrorPrefix) + message);
		}

		public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (ErrorWriteLine != null)
				ErrorWriteLine(GetPrefix(ErrorPrefix) + string.Format(provider, format, args));
		}

		public void ErrorFormat(string format, object arg0, object arg1, object arg2)
		{
			if (ErrorWriteLine != null)
				ErrorWriteLine(GetPrefix(ErrorPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void ErrorFormat(string format, object arg0, object arg1)
		{
			if (ErrorWriteLine != null)
				ErrorWriteLine(GetPrefix(ErrorPrefix) + string.Format(format, arg0, arg1));
		}

		public void ErrorFormat(string format, object arg0)
		{
			if (ErrorWriteLine != null)
				ErrorWriteLine(GetPrefix(ErrorPrefix) + string.Format(format, arg0));
		}

		public void ErrorFormat(string format, params object[] args)
		{
			if (ErrorWriteLine != null)
				ErrorWriteLine(GetPrefix(ErrorPrefix) + string.Format(format, args));
		}

		public bool IsErrorEnabled
		{
			get
			{
				return ErrorWriteLine != null && ErrorWriteLine != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Fatal(object message, Exception exception)
		{
			if (FatalWriteLine != null)
				FatalWriteLine(GetPrefix(FatalPrefix) + message + " " + exception.ToString());
		}

		public void Fatal(object message)
		{
			if (FatalWriteLine != null)
				FatalWriteLine(GetPrefix(FatalPrefix) + message);
		}

		public void FatalFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (FatalWriteLine != null)
				FatalWriteLine(GetPrefix(FatalPrefix) + string.Format(provider, format, args));
		}

		public void FatalFormat(string format, object arg0, object arg1, object arg2)
		{
			if (FatalWriteLine != null)
				FatalWriteLine(GetPrefix(FatalPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void FatalFormat(string format, object arg0, object arg1)
		{
			if (FatalWriteLine != null)
				FatalWriteLine(GetPrefix(FatalPrefix) + string.Format(format, arg0, arg1));
		}

		public void FatalFormat(string format, object arg0)
		{
			if (FatalWriteLine != null)
				FatalWriteLine(GetPrefix(FatalPrefix) + string.Format(format, arg0));
		}

		public void FatalFormat(string format, params object[] args)
		{
			if (FatalWriteLine != null)
				FatalWriteLine(GetPrefix(FatalPrefix) + string.Format(format, args));
		}

		public bool IsFatalEnabled
		{
			get
			{
				return FatalWriteLine != null && FatalWriteLine != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Info(object message, Exception exception)
		{
			if (InfoWriteLine != null)
				InfoWriteLine(GetPrefix(InfoPrefix) + message + " " + exception.ToString());
		}

		public void Info(object message)
		{
			if (InfoWriteLine != null)
				InfoWriteLine(GetPrefix(InfoPrefix) + message);
		}

		public void InfoFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (InfoWriteLine != null)
				InfoWriteLine(GetPrefix(InfoPrefix) + string.Format(provider, format, args));
		}

		public void InfoFormat(string format, object arg0, object arg1, object arg2)
		{
			if (InfoWriteLine != null)
				InfoWriteLine(GetPrefix(InfoPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void InfoFormat(string format, object arg0, object arg1)
		{
			if (InfoWriteLine != null)
				InfoWriteLine(GetPrefix(InfoPrefix) + string.Format(format, arg0, arg1));
		}

		public void InfoFormat(string format, object arg0)
		{
			if (InfoWriteLine != null)
				InfoWriteLine(GetPrefix(InfoPrefix) + string.Format(format, arg0));
		}

		public void InfoFormat(string format, params object[] args)
		{
			if (InfoWriteLine != null)
				InfoWriteLine(GetPrefix(InfoPrefix) + string.Format(format, args));
		}

		public bool IsInfoEnabled
		{
			get
			{
				return InfoWriteLine != null && InfoWriteLine != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Warn(object message, Exception exception)
		{
			if (WarnWriteLine != null)
				WarnWriteLine(GetPrefix(WarnPrefix) + message + " " + exception.ToString());
		}

		public void Warn(object message)
		{
			if (WarnWriteLine != null)
				WarnWriteLine(GetPrefix(WarnPrefix) + message);
		}

		public void WarnFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (WarnWriteLine != null)
				WarnWriteLine(GetPrefix(WarnPrefix) + string.Format(provider, format, args));
		}

		public void WarnFormat(string format, object arg0, object arg1, object arg2)
		{
			if (WarnWriteLine != null)
				WarnWriteLine(GetPrefix(WarnPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void WarnFormat(string format, object arg0, object arg1)
		{
			if (WarnWriteLine != null)
				WarnWriteLine(GetPrefix(WarnPrefix) + string.Format(format, arg0, arg1));
		}

		public void WarnFormat(string format, object arg0)
		{
			if (WarnWriteLine != null)
				WarnWriteLine(GetPrefix(WarnPrefix) + string.Format(format, arg0));
		}

		public void WarnFormat(string format, params object[] args)
		{
			if (WarnWriteLine != null)
				WarnWriteLine(GetPrefix(WarnPrefix) + string.Format(format, args));
		}

		public bool IsWarnEnabled
		{
			get
			{
				return WarnWriteLine != null && WarnWriteLine != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		#endregion IBSILog Members
	}

	public class FormLogs
	{
		/// <summary>
		/// Starts as TextWriter.Null, so info output is discarded until a caller assigns a writer.
		/// </summary>
		public TextWriter logInf = TextWriter.Null;
		/// <summary>
		/// Stays null until a writer is assigned or the getter opens logErrName.
		/// </summary>
		private TextWriter m_logErr = null;
		public string logErrName;
		public TextWriter logErr
		{
			get
			{
				// Reading the property opens the file when no real writer is set and a name is
				// known, so the first LogTrace or LogError creates the file. With no name, the
				// getter returns the null or Null writer as it is.
				if ((m_logErr == null || m_logErr == TextWriter.Null) && logErrName != null)
				{
					CreateLogErr();
				}
				return m_logErr;
			}
			set
			{
				m_logErr = value;
			}
		}
		public void FlushLogErr()
		{
			// Uses the field rather than the property, so flushing never opens the error file.
			if (m_logErr != null)
			{
				m_logErr.Flush();
			}
		}

		private void CreateLogErr()
		{
			if (logErrName != null)
			{
				// Appends to an existing file using code page 1251. The Synchronized wrapper
				// serializes calls from several threads, and PrefixedWriter stamps and flushes
				// each line.
				StreamWriter ew = new StreamWriter(logErrName, true, System.Text.Encoding.GetEncoding(1251));
				logErr = TextWriter.Synchronized(new PrefixedWriter(ew));
			}
		}
		/// <summary>
		/// Trace lines go only to the error writer.
		/// </summary>
		public void LogTrace(string str)
		{
			if (logErr != null)
			{
				logErr.WriteLine(str);
			}
		}
		/// <summary>
		/// Errors go to both writers, info first.
		/// </summary>
		public void LogError(string str)
		{
			if (logInf != null)
			{
				logInf.WriteLine(str);
			}
			if (logErr != null)
			{
				logErr.WriteLine(str);
			}
		}
		public void LogInfo(string str)
		{
			if (logInf != null)
			{
				logInf.WriteLine(str);
			}
		}
	}

	public class LogEx : TextWriter
	{
		/// <summary>
		/// Each call goes to m_w1 and then to m_w2, so an exception from the first skips the
		/// second. These Null initializers are replaced by the constructor arguments.
		/// </summary>
		private TextWriter m_w1 = TextWriter.Null;
		private TextWriter m_w2 = TextWriter.Null;

		public LogEx(TextWriter t1, TextWriter t2)
		{
			m_w1 = t1;
			m_w2 = t2;
		}

		public override System.Text.Encoding Encoding
		{
			get
			{
				// Reports only the first writer's encoding, even if the second one differs.
				return m_w1.Encoding;
			}
		}

		public override void Flush()
		{
			m_w1.Flush();
			m_w2.Flush();
		}

		public override void Write(char c)
		{
			m_w1.Write(c);
			m_w2.Write(c);
		}

		public override void Write(string str)
		{
			m_w1.Write(str);
			m_w2.Write(str);
		}

		public override void WriteLine(string str)
		{
			m_w1.WriteLine(str);
			m_w2.WriteLine(str);
		}

		public override void Write(string format, object arg0)
		{
			m_w1.Write(format, arg0);
			m_w2.Write(format, arg0);
		}

		public override void Write(string format, object arg0, object arg1)
		{
			m_w1.Write(format, arg0, arg1);
			m_w2.Write(format, arg0, arg1);
		}

		public override void Write(string format, params object[] args)
		{
			m_w1.Write(format, args);
			m_w2.Write(format, args);
		}
	}

	public class PrefixedWriter : TextWriter
	{
		private TextWriter outStream;

		/// We need to also know the stream we're writing to.
		public PrefixedWriter(TextWriter _out)
		{
			outStream = _out;
		}

		public override System.Text.Encoding Encoding
		{
			get
			{
				return outStream.Encoding;
			}
		}

		/// WriteLine isn't exposed by the TextWriter, but Write and Writeline both perform buffering and eventually call
		///   Write or WriteLine, so only intercept these methods.
		public override void WriteLine(String message)
		{
			// For example, at 14:05:09.123 the message "x" becomes "---14:05.09.123---$ x",
			// because the format puts a dot before the seconds. Each line is flushed at once.
			outStream.WriteLine(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message));
			outStream.Flush();
		}

		/// StreamWriter uses Write to output a newline, so avoid adding additional newlines.
		public override void Write(String message)
		{
			// Null or empty text is dropped without writing a stamp.
			if (string.IsNullOrEmpty(message))
				return;
			// Text ending in a newline already closes its line, so it is stamped and written
			// unchanged. Any other text goes through WriteLine, which adds a newline, so "abc"
			// becomes a full line of its own.
			if (message[message.Length - 1] == '\n')
			{
				outStream.Write(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message));
			}
			else
			{
				WriteLine(message);
			}
			outStream.Flush();
		}
	}

	public class EncryptLog
	{
		/// <summary>
		/// Process-wide static switch shared by every caller; true unless changed.
		/// </summary>
		public static bool Encrypt = true;
	}
}
