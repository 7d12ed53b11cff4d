/*
 * Routes log lines at six levels to delegate chains chosen from app settings, and provides text
 * writers for file logging. Each NORLANIALogOrigin builds a line from an optional level prefix, an
 * optional origin tag and the message, then invokes that level's static delegate, so every
 * instance shares the same handlers. Handlers come from the config keys at type initialization and
 * can be added or removed through the static events. FormLogs pairs an info writer with an error
 * writer that it opens lazily in append mode, wrapped in a timestamping PrefixedWriter. LogEx
 * copies each write to two writers.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.Text;
using System.IO;
using System.Reflection;

namespace norlania.lib.log {
	public class NORLANIALogOrigin: IBSILog {
		/// <summary>
		/// Tag written after the level prefix when PrintOrigin is true, e.g. a module name; fixed
		/// per instance by the constructor.
		/// </summary>
		string logOrigin;
		
		public NORLANIALogOrigin(string _str) => logOrigin = _str;
		/// <summary>
		/// These chains are static and read once when the type initializes; if the key is absent or
		/// unusable, the chain starts as a delegate on NORLANIALog.EmptyWriteLine rather than null.
		/// </summary>
		private static LogWriteLine hi = GetWriteLineProc("norlania.lib.log.TraceWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
		private static LogWriteLine hj = GetWriteLineProc("norlania.lib.log.DebugWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
		private static LogWriteLine hk = GetWriteLineProc("norlania.lib.log.InfoWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
		private static LogWriteLine hl = GetWriteLineProc("norlania.lib.log.WarnWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
		private static LogWriteLine hm = GetWriteLineProc("norlania.lib.log.ErrorWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));
		private static LogWriteLine hn = GetWriteLineProc("norlania.lib.log.FatalWriteLine", new LogWriteLine(NORLANIALog.EmptyWriteLine));

		/// <summary>
		/// Defaults to the enum member's name, e.g. "DEBUG", when the key is absent.
		/// </summary>
		static string DebugPrefix = GetString("norlania.lib.log.DebugPrefix", LogMessageType.DEBUG.ToString());
		static string TracePrefix = GetString("norlania.lib.log.TracePrefix", LogMessageType.TRACE.ToString());
		static string InfoPrefix = GetString("norlania.lib.log.InfoPrefix", LogMessageType.INFO.ToString());
		static string WarnPrefix = GetString("norlania.lib.log.WarnPrefix", LogMessageType.WARN.ToString());
		static string ErrorPrefix = GetString("norlania.lib.log.ErrorPrefix", LogMessageType.ERROR.ToString());
		static string FatalPrefix = GetString("norlania.lib.log.FatalPrefix", LogMessageType.FATAL.ToString());

		/// <summary>
		/// Unlike the prefixes, these flags are instance fields, so app settings are read again for
		/// every new instance.
		/// </summary>
		bool PrintPrefix = GetBool("norlania.lib.log.PrintPrefix", true);
		bool PrintOrigin = GetBool("norlania.lib.log.PrintOrigin", true);

		/// <summary>
		/// Adding or removing changes the shared static chain, so a subscriber receives trace lines
		/// from every instance.
		/// </summary>
		public static event LogWriteLine TraceWriteLine {
			add { hi += value; }
			remove { hi -= value; }
		}
		public static event LogWriteLine DebugWriteLine {
			add { hj += value; }
			remove { hj -= value; }
		}
		public static event LogWriteLine InfoWriteLine {
			add { hk += value; }
			remove { hk -= value; }
		}
		public static event LogWriteLine WarnWriteLine {
			add { hl += value; }
			remove { hl -= value; }
		}
		public static event LogWriteLine ErrorWriteLine {
			add { hm += value; }
			remove { hm -= value; }
		}
		public static event LogWriteLine FatalWriteLine {
			add { hn += value; }
			remove { hn -= value; }
		}


		/// <summary>
		/// Expects a setting such as "A.B.Writer.Out, Lib": the first comma splits off ", Lib"
		/// (comma kept), the last dot splits "A.B.Writer" from "Out", and Type.GetType("A.B.Writer,
		/// Lib") is searched for a public static Out(string). An unknown type (null), a setting
		/// with no dot (Substring with -1) or no matching method all throw inside the try and yield
		/// defVal.
		/// </summary>
		static LogWriteLine GetWriteLineProc(string key, LogWriteLine defVal)
		{
			try
			{
				string s = ConfigurationManager.AppSettings[key];
				if (s == null) return defVal;

				string asmName = "";
				int p = s.IndexOf(",");
				string proc;
				if (p != -1){
					proc = s.Substring(0, p);
					asmName = s.Substring(p);
				} else proc = s;

				p = proc.LastIndexOf(".");
				string procName = proc.Substring(p + 1);
				string typeName = proc.Substring(0, p);
				Type type = Type.GetType(typeName + asmName);
				MethodInfo mi = type.GetMethod(procName, BindingFlags.Static | BindingFlags.Public, null, new Type[]{typeof(string)}, null);
				Delegate d = Delegate.CreateDelegate(typeof(LogWriteLine), mi);
				return (d != null)?(LogWriteLine)d:defVal;
			}
			catch(Exception)
			{
				return defVal;
			}
		}

		/// <summary>
		/// A present but empty value is returned as is, so it replaces the default prefix.
		/// </summary>
		static string GetString(string key, string defVal)
		{
			try
			{
				string s = ConfigurationManager.AppSettings[key];
				if (s == null) return defVal;
				return s;
			}
			catch(Exception)
			{
				return defVal;
			}
		}
		/// <summary>
		/// With both flags true, origin "Db" and prefix "WARN" this gives "WARN\tDb\t"; with both
		/// false it gives "".
		/// </summary>
		string GetPrefix(string prefix) {
			return ((PrintPrefix)?prefix + "\t":"") + ((PrintOrigin)?logOrigin + "\t":"");
		}

		/// <summary>
		/// Only a case-insensitive "TRUE" gives true; any other present value, such as "1" or
		/// "yes", gives false.
		/// </summary>
		static bool GetBool(string key, bool defVal)
		{
			try
			{
				string s = ConfigurationManager.AppSettings[key];
				if (s == null) return defVal;
				return s.ToUpper() == "TRUE";
			}
			catch(Exception)
			{
				return defVal;
			}
		}

		/// <summary>
		/// Frame 0 is this method and frame 1 its caller; returns true when the caller's method
		/// handle appears again in any deeper frame, i.e. the caller is already on the stack.
		/// </summary>
		bool IsRecursion()
		{
			StackTrace st = new StackTrace();
			if (st.FrameCount < 3) return false;
			IntPtr ip = st.GetFrame(1).GetMethod().MethodHandle.Value;
			for (int i = 2; i < st.FrameCount; i++)
			{
				MethodBase mb = st.GetFrame(i).GetMethod();
				if (mb.MethodHandle.Value == ip) return true;
			}
			return false;
		}



		#region IBSILog Members

		public void Trace(object message)
		{
			// A null message adds nothing to the concatenation, so the handler gets just the
			// prefix.
			if (hi != null) hi(GetPrefix(TracePrefix) + message);
		}

		public void Trace(object message, Exception t)
		{
			// The exception is appended after a space via its ToString; a null exception leaves a
			// trailing space.
			if (hi != null) hi(GetPrefix(TracePrefix) + message + " " + t);
		}

		public void TraceFormat(string format, params object[] args)
		{
			// Formatting runs only when a chain exists; a null format or a bad placeholder throws
			// out of this method uncaught.
			if (hi != null) hi(GetPrefix(TracePrefix) + string.Format(format, args));
		}

		public bool IsTraceEnabled
		{
			get
			{
				// Delegate equality compares target and method list, so a chain holding only the
				// default delegate counts as disabled, while any added handler makes the combined
				// chain unequal and enabled.
				if (hi == null) return false;
				return hi != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		/// <summary>
		/// The Debug, Error, Fatal, Info and Warn members repeat the Trace pattern, each with its
		/// own chain and prefix.
		/// </summary>
		public void Debug(object message, Exception exception)
		{
			if (hj != null) hj(GetPrefix(DebugPrefix) + message + " " + exception);
		}

		public void Debug(object message)
		{
			if (hj != null) hj(GetPrefix(DebugPrefix) + message);
		}

		/// <summary>
		/// The provider controls culture-sensitive formatting of the arguments, e.g. the decimal
		/// separator.
		/// </summary>
		public void DebugFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (hj != null) hj(GetPrefix(DebugPrefix) + string.Format(provider, format, args));
		}

		public void DebugFormat(string format, object arg0, object arg1, object arg2)
		{
			if (hj != null) hj(GetPrefix(DebugPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void DebugFormat(string format, object arg0, object arg1)
		{
			if (hj != null) hj(GetPrefix(DebugPrefix) + string.Format(format, arg0, arg1));
		}

		public void DebugFormat(string format, object arg0)
		{
			if (hj != null) hj(GetPrefix(DebugPrefix) + string.Format(format, arg0));
		}

		public void DebugFormat(string format, params object[] args)
		{
			if (hj != null) hj(GetPrefix(DebugPrefix) + string.Format(format, args));
		}

		/// <summary>
		/// Same rule as IsTraceEnabled, applied to the debug chain.
		/// </summary>
		public bool IsDebugEnabled
		{
			get
			{
				if (hj == null) return false;
				return hj != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Error(object message, Exception exception)
		{
			// Error lines go only to the error chain; nothing is copied to the other levels.
			if (hm != null) hm(GetPrefix(ErrorPrefix) + message + " " + exception);
		}

		public void Error(object message)
		{
			if (hm != null) hm(GetPrefix(ErrorPrefix) + message);
		}

		public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (hm != null) hm(GetPrefix(ErrorPrefix) + string.Format(provider, format, args));
		}

		public void ErrorFormat(string format, object arg0, object arg1, object arg2)
		{
			if (hm != null) hm(GetPrefix(ErrorPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void ErrorFormat(string format, object arg0, object arg1)
		{
			if (hm != null) hm(GetPrefix(ErrorPrefix) + string.Format(format, arg0, arg1));
		}

		public void ErrorFormat(string format, object arg0)
		{
			if (hm != null) hm(GetPrefix(ErrorPrefix) + string.Format(format, arg0));
		}

		public void ErrorFormat(string format, params object[] args)
		{
			if (hm != null) hm(GetPrefix(ErrorPrefix) + string.Format(format, args));
		}

		public bool IsErrorEnabled
		{
			get
			{
				if (hm == null) return false;
				return hm != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Fatal(object message, Exception exception)
		{
			if (hn != null) hn(GetPrefix(FatalPrefix) + message + " " + exception);
		}

		public void Fatal(object message)
		{
			if (hn != null) hn(GetPrefix(FatalPrefix) + message);
		}

		public void FatalFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (hn != null) hn(GetPrefix(FatalPrefix) + string.Format(provider, format, args));
		}

		public void FatalFormat(string format, object arg0, object arg1, object arg2)
		{
			if (hn != null) hn(GetPrefix(FatalPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void FatalFormat(string format, object arg0, object arg1)
		{
			if (hn != null) hn(GetPrefix(FatalPrefix) + string.Format(format, arg0, arg1));
		}

		public void FatalFormat(string format, object arg0)
		{
			if (hn != null) hn(GetPrefix(FatalPrefix) + string.Format(format, arg0));
		}

		public void FatalFormat(string format, params object[] args)
		{
			if (hn != null) hn(GetPrefix(FatalPrefix) + string.Format(format, args));
		}

		/// <summary>
		/// Same rule as IsTraceEnabled, applied to the fatal chain.
		/// </summary>
		public bool IsFatalEnabled
		{
			get
			{
				if (hn == null) return false;
				return hn != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Info(object message, Exception exception)
		{
			if (hk != null) hk(GetPrefix(InfoPrefix) + message + " " + exception);
		}

		public void Info(object message)
		{
			if (hk != null) hk(GetPrefix(InfoPrefix) + message);
		}

		public void InfoFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (hk != null) hk(GetPrefix(InfoPrefix) + string.Format(provider, format, args));
		}

		public void InfoFormat(string format, object arg0, object arg1, object arg2)
		{
			if (hk != null) hk(GetPrefix(InfoPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void InfoFormat(string format, object arg0, object arg1)
		{
			if (hk != null) hk(GetPrefix(InfoPrefix) + string.Format(format, arg0, arg1));
		}

		public void InfoFormat(string format, object arg0)
		{
			if (hk != null) hk(GetPrefix(InfoPrefix) + string.Format(format, arg0));
		}

		public void InfoFormat(string format, params object[] args)
		{
			if (hk != null) hk(GetPrefix(InfoPrefix) + string.Format(format, args));
		}

		/// <summary>
		/// Same rule as IsTraceEnabled, applied to the info chain.
		/// </summary>
		public bool IsInfoEnabled
		{
			get
			{
				if (hk == null) return false;
				return hk != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		public void Warn(object message, Exception exception)
		{
			if (hl != null) hl(GetPrefix(WarnPrefix) + message + " " + exception);
		}

		public void Warn(object message)
		{
			if (hl != null) hl(GetPrefix(WarnPrefix) + message);
		}

		public void WarnFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (hl != null) hl(GetPrefix(WarnPrefix) + string.Format(provider, format, args));
		}

		public void WarnFormat(string format, object arg0, object arg1, object arg2)
		{
			if (hl != null) hl(GetPrefix(WarnPrefix) + string.Format(format, arg0, arg1, arg2));
		}

		public void WarnFormat(string format, object arg0, object arg1)
		{
			if (hl != null) hl(GetPrefix(WarnPrefix) + string.Format(format, arg0, arg1));
		}

		public void WarnFormat(string format, object arg0)
		{
			if (hl != null) hl(GetPrefix(WarnPrefix) + string.Format(format, arg0));
		}

		public void WarnFormat(string format, params object[] args)
		{
			if (hl != null) hl(GetPrefix(WarnPrefix) + string.Format(format, args));
		}

		/// <summary>
		/// Same rule as IsTraceEnabled, applied to the warn chain.
		/// </summary>
		public bool IsWarnEnabled
		{
			get
			{
				if (hl == null) return false;
				return hl != new LogWriteLine(NORLANIALog.EmptyWriteLine);
			}
		}

		#endregion

	}


	/// <summary>
	/// Holds an info writer and an error writer; the error writer is opened on first read when a
	/// file name is set.
	/// </summary>
	public class FormLogs
	{
		/// <summary>
		/// Path of the error log file; while it is non-null, reading logErr opens the file if no
		/// real writer is stored.
		/// </summary>
		public string logErrName;
		public TextWriter logInf = TextWriter.Null;


		private TextWriter m_logErr = TextWriter.Null;
		public TextWriter logErr
		{
			set
			{
				m_logErr = value;
			}
			get
			{
				// Assigning null or TextWriter.Null to logErr while logErrName is set makes the
				// next read open the file again.
				if ((m_logErr == null || m_logErr == TextWriter.Null) && logErrName != null) CreateLogErr();
				return m_logErr;
			}
		}

		public void FlushLogErr()
		{
			// Uses the field, not the property, so flushing never opens the file.
			if (m_logErr != null) m_logErr.Flush();
		}

		private void CreateLogErr()
		{
			if (logErrName != null)
			{
				// Opens in append mode with code page 1251; Synchronized serializes calls from
				// several threads onto the one PrefixedWriter.
				StreamWriter sr = new StreamWriter(logErrName, true, Encoding.GetEncoding(1251));
				logErr = TextWriter.Synchronized(new PrefixedWriter(sr));

			}
		}

		public void LogTrace(string str)
		{
			// Reads through the property, so the first trace line may create the error file.
			if (logErr != null) logErr.WriteLine(str);
		}

		public void LogError(string str)
		{
			// Errors go to both writers, info first.
			if (logInf != null) logInf.WriteLine(str);
			if (logErr != null) logErr.WriteLine(str);
		}

		public void LogInfo(string str)
		{
			if (logInf != null) logInf.WriteLine(str);
		}
	}


	/// <summary>
	/// Sends every overridden write to both writers in order, first then second.
	/// </summary>
	public class LogEx: System.IO.TextWriter
	{
		TextWriter m_w1 = TextWriter.Null;
		TextWriter m_w2 = TextWriter.Null;


		public LogEx(TextWriter t1, TextWriter t2)
		{
			m_w1 = t1; m_w2 = t2;
		}

		public override Encoding Encoding
		{
			// Reports only the first writer's encoding, even if the second differs.
			get { return m_w1.Encoding; }
		}


		public override void Flush() { m_w1.Flush(); m_w2.Flush(); }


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
		/// <summary>
		/// Overloads not overridden here go through the base TextWriter implementation, which ends
		/// in these overrides.
		/// </summary>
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

	/// <summary>
	/// Prefixes each line with the local time, e.g. "x" at 14:05:07.123 becomes
	/// "---14:05.07.123---$ x".
	/// </summary>
	public class PrefixedWriter : System.IO.TextWriter {
		System.IO.TextWriter outStream;

		public PrefixedWriter(System.IO.TextWriter _out) => outStream = _out;

		public override System.Text.Encoding Encoding
		{
			get { return outStream.Encoding; }
		}

		public override void WriteLine(string message)
		{
			outStream.WriteLine(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message));
			// Flushing after every line keeps the file current even if the process ends without
			// closing it.
			outStream.Flush();
		}

		public override void Write(string message)
		{
			// A message ending in '\n' is stamped and written without an added newline; any other
			// text, including null or empty, goes through WriteLine, so every Write call ends its
			// line.
			if (!string.IsNullOrEmpty(message) && message[message.Length - 1] == '\n')
				outStream.Write(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message));
			else
				WriteLine(message);
			outStream.Flush();
		}
	}

public class EncryptLog {
		/// <summary>
		/// Public static and mutable, so a change applies process-wide; starts as true.
		/// </summary>
		public static bool Encrypt = true;
}
}
