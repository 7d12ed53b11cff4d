/*
 * Static logging and timing helpers shared across the process. HWEnv keeps two process-wide
 * writers. The first is Log, which writes only to TextWriter.Null until SetStream installs a real
 * writer. The second is an error log that opens lazily from ErrorLogPath or falls back to
 * Console.Out. WriteErrorLine first fires the ErrCall hook, then writes to the error log and
 * mirrors the line into Log unless ErrorLogForwarded is set. The Set...Error... methods close the
 * current error writer and null it, so the next ErrorLog read opens the new target. TimeStamp is a
 * countdown timer measured against DateTime.Now, and Stop freezes its remaining and elapsed times.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using norlania.lib.system;
using norlania.lib.log;
namespace melvania.lib.HWEnv
{
	public class HWEnv
	{
		/// <summary>
		/// When true, the single-string WriteLine and WriteErrorLine return at once. The formatting
		/// overloads still build their text before reaching that check, and Write and Flush ignore
		/// it.
		/// </summary>
		public static bool SkipLog = false;
		/// <summary>
		/// When true, WriteErrorLine writes only to the error log and does not copy the line into
		/// Log.
		/// </summary>
		public static bool ErrorLogForwarded = false;
		/// <summary>
		/// The file stream at the bottom of the error-log chain: it is wrapped by
		/// _errorLogPrefixedWriter, which is wrapped by the synchronized _errorLog. CloseErrorLog
		/// closes them from the outside in.
		/// </summary>
		static StreamWriter _errorLogWriter = null;
		static PrefixedWriter _errorLogPrefixedWriter = null;
		public static TextWriter Log = TextWriter.Null;
		/// <summary>
		/// Starts as TextWriter.Null, not null, so the ErrorLog getter opens no file until a
		/// Set...Error... method has reset this field to null.
		/// </summary>
		static TextWriter _errorLog = TextWriter.Null;
		public static CultureInfo FormatProvider;
		public static ErrorCallBack ErrCall = null;
		/// <summary>
		/// Set while ErrCall runs, so an error line written from inside the callback does not
		/// invoke the callback again.
		/// </summary>
		static bool bErrCalled = false;
		public static string ErrorLogPath = null;

		public static void CloseErrorLog()
		{
			try
			{
				if( _errorLog != null )
				{
					_errorLog.Close();
					_errorLog.Dispose();
				}

				if( _errorLogPrefixedWriter != null )
				{
					_errorLogPrefixedWriter.Close();
					_errorLogPrefixedWriter.Dispose();
				}
				if( _errorLogWriter != null )
				{
					_errorLogWriter.Close();
					_errorLogWriter.Dispose();
				}
			}
			catch( Exception exp )
			{
				Console.WriteLine( exp.Message );
				Console.WriteLine( exp.StackTrace );
			}
		}

		public static TextWriter ErrorLog
		{
			get
			{
				// The field is read once. When it is null, an append-mode file writer is built
				// from ErrorLogPath, or Console.Out is used when no path is set.
				TextWriter ew = _errorLog;
				try
				{
					if( ew == null )
					{
						if( ErrorLogPath != null )
						{
							_errorLogWriter = new StreamWriter( ErrorLogPath, true );
							_errorLogPrefixedWriter = new PrefixedWriter( _errorLogWriter );
							_errorLog = ew = TextWriter.Synchronized( _errorLogPrefixedWriter );
						}
						else
						{
							_errorLog = ew = Console.Out;
						}
					}
				}
				catch( Exception e )
				{
					// If the file cannot be opened, the message goes to the console and the check
					// below falls back to Console.Out, so the getter does not hand back null.
					try
					{
						Console.WriteLine( "Error in ErrorLog {0}", e.Message );
					}
					catch
					{
					}
				}
				if( ew == null )
					_errorLog = ew = Console.Out;
				return ew;
			}
			set
			{
				_errorLog = value;
			}
		}

		public static void SetStream( TextWriter txt )
		{
			// The synchronized wrapper lets threads share Log. The en-US culture fixes how the
			// formatting overloads render numbers and dates.
			Log = TextWriter.Synchronized( txt );
			FormatProvider = new CultureInfo("en-US", false);
		}

		public static void ExeDetails()
		{
			Assembly executingAssembly = Assembly.GetEntryAssembly();
			AssemblyName executingName = executingAssembly.GetName();

			WriteLine( "--- Executable details ---" );
			WriteLine( " Command line: " + Environment.CommandLine );
			WriteLine( " Executable: " + executingName.Name + ", " + executingName.Version );
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			WriteLine( "-- List of assemblies:" );
			SortedDictionary<string, Assembly> asmList = new SortedDictionary<string, Assembly>();
			foreach( Assembly assembly in assemblies )
			{
				AssemblyName name = assembly.GetName();
				// The entry assembly is left out. The rest are keyed by "name, version", so the
				// SortedDictionary prints them in alphabetical order.
				if( name.Name == executingName.Name && name.Version == executingName.Version )
					continue;
				else asmList.Add( name.Name + ", " + name.Version, assembly );
			}
			foreach( KeyValuePair<string,Assembly> nm in asmList )
			{
				WriteLine(nm.Key);
			}
			WriteLine( "------------------" );
		}

		public static void TraceError( System.Exception e )
		{
			WriteLine( "--EXCEPTION--: {0}", e.Message );
			WriteLine( e.StackTrace );

		}

		public static void TraceCurrentPosition(string _tr)
		{
			Log.WriteLine(" ------------------------Tracing Calls");
			Log.WriteLine(_tr);
			Log.WriteLine("\n");
			Log.Flush();
		}

		public static void WriteLine( string fmt )
		{
			if( SkipLog ) return;
			// Monitor locks are reentrant, so the formatting overloads can hold this lock and call
			// back here on the same thread.
			lock (Log) {
                Log.WriteLine(fmt);
                Log.Flush();
            }
		}
		public static void WriteLine( string fmt, object obj )
		{
			lock (Log)
			{
				// FormatProvider stays null until SetStream runs, and until then string.Format
				// uses the current culture.
				HWEnv.WriteLine( string.Format(FormatProvider, fmt, obj ) );
			}
		}
		public static void WriteLine( string fmt, params object[] objs )
		{
			lock (Log)
			{
				HWEnv.WriteLine( string.Format( FormatProvider, fmt, objs ) );
			}
		}
		public static void Write( string fmt )
		{
			lock (Log)
			{
				Log.Write( fmt );
			}
		}
		public static void Flush()
		{
			lock (Log)
			{
				Log.Flush();
			}
		}

		public static void SetErrorLogFile( string fn )
		{
			string folder = Path.GetDirectoryName( fn );
			try
			{
				if( _errorLog != null )
				{
					_errorLog.Close();
				}
				_errorLog = null;
				ErrorLogPath = null;
				// Unlike SetErrorLogPath, this deletes any existing file so logging starts fresh.
				// The path is kept only when its folder exists; otherwise ErrorLog falls back to
				// Console.Out.
				if( File.Exists( fn ) ) File.Delete( fn );
				if( Directory.Exists( folder ) )
				{
					ErrorLogPath = fn;
				}
			}
			catch( Exception exp )
			{
				Console.WriteLine( exp.Message );
				Console.WriteLine( exp.StackTrace );
			}
		}

		public static void SetErrorLogPath( string fn, int id=0 )
		{
			string folder = Path.GetDirectoryName( fn );
			try
			{
				if( _errorLog != null )
				{
					_errorLog.Close();
				}
				_errorLog = null;
				ErrorLogPath = null;
				if( Directory.Exists( folder ) )
				{
					// Only the folder of fn is used. For example, fn "logs/run.txt" with id 3
					// gives "logs/Error3.elog", opened in append mode on the next ErrorLog read.
					ErrorLogPath = Path.Combine(folder, "Error" + id + ".elog");
				}
			}
			catch
			{ }
		}

		public static void SetScannerErrorLog( int id )
		{
			// Reading ErrorLog here may itself open the current file, which is then closed right
			// below.
			if( ErrorLog == null || ErrorLogPath == null )
			{
				WriteLine( "*****Null path in SetScannerErrorLog" );
				return;
			}
			string folder = Path.GetDirectoryName( ErrorLogPath );
			try
			{
				if( _errorLog != null )
				{
					_errorLog.Close();
				}
				_errorLog = null;
				if( Directory.Exists( folder ) )
				{
					// The file name is swapped within the current folder. If that folder no longer
					// exists, ErrorLogPath keeps its old value and that file is reopened next
					// time.
					ErrorLogPath = Path.Combine(folder, "Error" + id + ".elog" );
				}
			}
			catch
			{
				// On any failure both fields are cleared, so later error lines go to Console.Out.
				_errorLog = null;
				ErrorLogPath = null;
			}
		}

		public static void WriteErrorLine( string fmt )
		{
			if( SkipLog ) return;
			// Exceptions from the callback are swallowed, and finally resets the guard, so one
			// failing callback does not block later calls.
			if( ErrCall != null && !bErrCalled )
			{
				try
				{
					bErrCalled = true;
					ErrCall();
				}
				catch( System.Exception )
				{
				}
				finally
				{
					bErrCalled = false;
				}
			}
			// Each use of ErrorLog goes through the getter, which creates the writer on first use
			// after a path change.
			lock (ErrorLog)
			{
				ErrorLog.WriteLine(fmt);
				ErrorLog.Flush();
				if( !ErrorLogForwarded ) WriteLine(fmt);
			}
		}
		public static void WriteErrorLine( string fmt, object obj )
		{
			string s = string.Format( fmt, obj );
			// These overloads format with the current culture rather than FormatProvider and add a
			// "***** " prefix. For example, "{0} failed" with "Motor" becomes "***** Motor
			// failed".
			s = string.Format( "***** {0}", s );
			WriteErrorLine( s );
		}
		public static void WriteErrorLine( string fmt, params object[] objs )
		{
			string s = string.Format( fmt, objs );
			s = string.Format( "***** {0}", s );
			WriteErrorLine( s );
		}
	}
	public class TimeStamp
	{
		int m_sec;
		double m_ticks;
		TimeSpan m_delay, m_left = TimeSpan.Zero, m_elapsed = TimeSpan.Zero;
		DateTime m_start, m_finish, m_stoptime;
		double tickselapsed;
		bool m_stopped;

		/// <summary>
		/// A shared zero-delay instance whose finish time is fixed when the type initializes, so it
		/// reports expired from then on.
		/// </summary>
		public static TimeStamp Zero = new TimeStamp( 0 );

		//time in milliseconds
		public TimeStamp( long mseconds ) : this( new TimeSpan( mseconds * 10000 ) )
		{ }

		public TimeStamp( TimeSpan _delay )
		{
			m_delay = _delay;
			m_ticks = _delay.Ticks;
			// m_sec holds the delay in milliseconds: a tick is 100 ns, so 10000 ticks make one
			// millisecond.
			m_sec = (int)( m_ticks / 10000.0 );
			m_start = DateTime.Now;
			m_finish = m_start.Add( m_delay );
		}

		public void Start()
		{
			m_start = DateTime.Now;
			m_finish = m_start.Add( m_delay );
			m_stopped = false;
		}

		public void Stop()
		{
			m_stopped = true;
			m_stoptime = DateTime.Now;
			// Stop freezes the remaining and elapsed times, so IsExpired and TimeLeft stop
			// following the clock until Start or the TimeLeft setter runs.
			m_left = m_finish.Subtract( m_stoptime );
			m_elapsed = m_stoptime.Subtract( m_start );
			if( m_elapsed.Ticks < 0 )
			{
				tickselapsed = m_elapsed.Ticks;
			}
		}
		/// <summary>
		/// The time span after which the time stamp expires
		/// </summary>
		public TimeSpan Delay
		{
			get
			{
				return m_delay;
			}
			set
			{
				m_delay = value;
			}
		}
		public bool IsExpired
		{
			get
			{
				if( m_stopped )
				{
					// A stopped stamp counts as expired when no time was left at Stop.
					return m_left <= TimeSpan.Zero;
				}
				bool retval;
				DateTime currtime = DateTime.Now;
				retval = DateTime.Compare( currtime, m_finish ) >= 0;
				if( retval == true )
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// The number of milliseconds between the start and the last stop
		/// of the time stamp
		/// </summary>
		public double Elapsedmsec
		{
			get
			{
				return m_elapsed.Ticks / 10000.0;
			}
		}
		public TimeSpan TimeLeft
		{
			get
			{
				if( m_stopped ) return m_left;
				// While running this is never negative: once the finish time has passed, zero is
				// returned.
				return IsExpired ? TimeSpan.Zero : m_finish.Subtract( DateTime.Now );
			}
			set
			{
				// Setting TimeLeft restarts the stamp with the new span as its delay and clears
				// any stopped state.
				m_start = DateTime.Now;
				m_stopped = false;
				m_delay = value;
				m_finish = DateTime.Now.Add( value );
			}
		}

		public void Wait()
		{
			if( TimeLeft.CompareTo( TimeSpan.Zero ) > 0 )
			{
				try 
				{ 
					// TimeLeft is read again here and may have shrunk since the check.
					// Thread.Sleep throws for a negative span, and that exception is logged
					// instead of propagated.
					System.Threading.Thread.Sleep( TimeLeft ); 
				} 
				catch( Exception ex ) 
				{ 
					HWEnv.WriteErrorLine( "TimeLeft is not positive {0} {1}", TimeLeft, ex ); 
				}
			}
		}
		public void Add( TimeSpan delay )
		{
			// Pushes the finish time back without changing Delay, so a later Start uses the
			// original delay again.
			m_sec += (int)delay.TotalMilliseconds;
			m_finish = m_finish.Add( delay );
		}
		public void Max( TimeStamp ts )
		{
			// Example: with 2 s left here and 5 s left on ts, this stamp restarts with 5 s. If
			// this one has more time left, nothing changes.
			if( TimeLeft < ts.TimeLeft )
				TimeLeft = ts.TimeLeft;
		}
		public string ToStringmSec()
		{
			// Returns only the milliseconds component, 0 to 999, of the last elapsed time: 1.25 s
			// gives "250".
			return m_elapsed.Milliseconds.ToString();
		}
		public DateTime StartingTime
		{
			get
			{
				return m_start;
			}
		}
	}

}
