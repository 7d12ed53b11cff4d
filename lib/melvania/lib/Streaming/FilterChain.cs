/*
 * Holds a named list of filters, wires their pins from rule strings or by linking list neighbours,
 * and runs the chain. CompleteConnection first orders the list so sources come first and filters
 * without outputs come last. If pins are still free and each filter has at most one free pin per
 * direction, it connects each filter's outputs to the next filter's free inputs and copies format
 * and packet size downstream. Start needs a fully connected chain and starts filters from the
 * tail, while Stop stops them, optionally logs statistics and disconnects. ScanChainBase builds
 * its components before running and always sets the shared cancel event and waits for the filters
 * before stopping.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using melvania.lib.HWEnv;
using melvania.lib.StreamFormats;
using System.IO;

namespace melvania.lib.Streaming
{
	public class FilterChain : IFilterChain
	{
		/// <summary>
		/// Manual-reset event exposed as StopEvent; Cancel and ScanChainBase.Stop set it before
		/// waiting for the filters.
		/// </summary>
		protected ManualResetEventSlim m_Cancel;
		public ManualResetEventSlim StopEvent { get { return m_Cancel; } }
		public virtual bool IsFileChain { get { return false; } }
		/// <summary>
		/// ChainElement entries whose order decides auto-connection neighbours and start order.
		/// </summary>
		private ArrayList m_Filters = new ArrayList();

		public FilterChain()
		{
			m_Cancel = new ManualResetEventSlim(false);
		}
		public BaseFilter this[int idx]
		{
			get
			{
				return ((ChainElement)(m_Filters[idx])).m_Filter;
			}
		}
		public BaseFilter this[string name]
		{
			get
			{
				// Exact, case-sensitive linear search that returns null for an unknown name, which
				// AddConnection uses to skip such statements.
				foreach (ChainElement e in m_Filters)
					if (e.m_Name == name)
						return e.m_Filter;
				return null;
			}
		}
		/// <summary>
		/// Adds Filter to chain with unique given filter name
		/// </summary>
		/// <param name="name">unique for this chain name</param>
		public bool AddFilter(string name, BaseFilter filter)
		{
			// A duplicate name is rejected with false and leaves the list unchanged.
			foreach (ChainElement e in m_Filters)
				if (e.m_Name == name)
					return false;
			ChainElement chel = new ChainElement(name, filter);
			// Filters with no input pins go to the front, so adding A (no inputs), B, then C (no
			// inputs) gives C, A, B.
			if (filter.InPins.Count == 0)
				m_Filters.Insert(0, chel);
			else
				m_Filters.Add(chel);
			return true;
		}
		/// <summary>
		/// Removes filter with given name from chain
		/// </summary>
		/// <param name="name"></param>
		public void RemoveFilter(string name)
		{
			foreach (ChainElement e in m_Filters)
				if (e.m_Name == name)
				{
					// The break is required, because enumerating the ArrayList further after
					// Remove would throw InvalidOperationException.
					m_Filters.Remove(e);
					break;
				}
		}
		/// <summary>
		/// Orders filter list in order source(s)->output(s)
		/// </summary>
		public void OrderChain()
		{
			// Sinks are collected first and removed afterwards because the list cannot change
			// inside the foreach; AddRange keeps their order, so S, K1, F, K2 becomes S, F, K1,
			// K2.
			ArrayList restl = new ArrayList();
			// move filters without output pins to tail
			foreach (ChainElement element in m_Filters)
				if (element.m_Filter.OutPins.Count == 0)
				    restl.Add(element);
			foreach (ChainElement element in restl)
				m_Filters.Remove(element);
			m_Filters.AddRange(restl);

		}
		/// <summary>
		/// Adds set of connection rules to current chain.
		/// Example of rules string: fff.bsp=bbb.ddd;xxx.bsp=yyy.ddd;
		/// Format of every single statement: filter_name.output_pin=filter_name.inpin
		/// </summary>
		/// <param name="rulesstring">Connection rules</param>
		/// <returns>Number of completed connections</returns>
		public int AddConnection(string rulesstring)
		{
			int cnt = 0;
			// Each statement must end with ';' and use only word characters; non-matching text,
			// such as a last rule without ';', is silently ignored.
			Regex rx = new Regex(@"(?<lfilter>\w+)\.(?<lpin>\w+)=(?<rfilter>\w+)\.(?<rpin>\w+);", RegexOptions.Compiled);
			MatchCollection connections = rx.Matches(rulesstring);
			foreach (Match conn_e in connections)
			{
				BaseFilter lfilter = this[conn_e.Result("${lfilter}")];
				BaseFilter rfilter = this[conn_e.Result("${rfilter}")];
				if (lfilter != null && rfilter != null)
				{
					string rv = conn_e.Result("${lpin}");
					string rk = "";
					// If the left pin is not an output of the left filter, the sides are swapped,
					// so 'b.in=a.out;' acts like 'a.out=b.in;'; the statement is dropped if the
					// swapped side has no such output either.
					if (lfilter.OutPins.ContainsKey(rv))
						rk = conn_e.Result("${rpin}");
					else
					{
						rk = rv;
						rv = conn_e.Result("${rpin}");
						BaseFilter tfilter = lfilter;
						lfilter = rfilter;
						rfilter = tfilter;
						if (!lfilter.OutPins.ContainsKey(rv))
							continue;
					}
					// A missing input pin name also skips the statement without counting it.
					if (rfilter.InPins.ContainsKey(rk))
					{
						((IPin)lfilter.OutPins[rv]).Connect((IPin)rfilter.InPins[rk]);
						cnt++;
					}
				}
			}
			return cnt;
		}
		/// <summary>
		/// Checks if all the filter chain completely connected
		/// In other words every input and output pin should be connected
		/// </summary>
		/// <returns>if all the export has been connected</returns>
		public bool CheckChainConnected()
		{
			// Any unconnected pin, input or output, on any filter fails the check; an empty chain
			// passes.
			foreach (ChainElement chel in m_Filters)
			{
				foreach (IPin pin in chel.m_Filter.OutPins.Values)
					if (pin.ConnectedTo == null)
						return false;
				foreach (IPin pin in chel.m_Filter.InPins.Values)
					if (pin.ConnectedTo == null)
						return false;
			}
			return true;
		}
		/// <summary>
		/// Prints statistics about connections
		/// </summary>
		public void PrintUnConnected()
		{
			foreach (ChainElement chel in m_Filters)
			{
				foreach (BaseOutputPin pin in chel.m_Filter.OutPins.Values)
					if (pin.ConnectedTo == null)
						HWEnv.HWEnv.WriteLine(string.Format("Unable to autoconnect: Filter: {0} Pin {1}", chel.m_Name, pin.Name));
				foreach (IPin pin in chel.m_Filter.InPins.Values)
					if (pin.ConnectedTo == null)
						HWEnv.HWEnv.WriteLine(string.Format("Unable to autoconnect: Filter: {0} Pin {1}", chel.m_Name, pin.Name));
			}
		}

		/// <summary>
		/// Checks if each pin in filter chain has not more than one disconnected output pin
		/// and one input pi,
		/// In other words if it is possible to autoconnect filterchain
		/// </summary>
		/// <returns>True - if autoconnection is possible</returns>
		public bool CheckAutoConnection()
		{
			foreach (ChainElement chel in m_Filters)
			{
				int cntr = 0;
				// Counting runs only when a filter has more than one pin in that direction, so a
				// lone free pin always passes; two free outputs or two free inputs on one filter
				// fail.
				if (chel.m_Filter.OutPins.Count > 1)
					foreach (IPin pin in chel.m_Filter.OutPins.Values)
						if (pin.ConnectedTo == null)
							cntr++;
				if (cntr > 1)
					return false;
				cntr = 0;
				if (chel.m_Filter.InPins.Count > 1)
					foreach (IPin pin in chel.m_Filter.InPins.Values)
						if (pin.ConnectedTo == null)
							cntr++;
				if (cntr > 1)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Simple autoconnection of filterchain
		/// </summary>
		private void AutoConnectChain()
		{
			// Relies on the OrderChain order: each filter's outputs link to the next filter in the
			// list, and the last filter's outputs are never visited.
			ChainElement[] fltlist = (ChainElement[])m_Filters.ToArray(typeof(ChainElement));
			for (int i = 0; i < fltlist.Length - 1; i++)
				foreach (BaseOutputPin pin in fltlist[i].m_Filter.OutPins.Values)
				{
					if (pin.Format == null)
						throw new ApplicationException(string.Format("Failed to propagate pin {0} for {1} because of null Format descriptor", pin.Name, fltlist[i].m_Name));
					// An already connected output keeps its peer, which still receives format and
					// packet size below; otherwise the first free input of the next filter is
					// used.
					IPin connpin = pin.ConnectedTo;
					if (connpin != null)
					{
						connpin = pin.ConnectedTo;
						object o = connpin.Host;
					}
					else
					{
						foreach (IPin inpin in fltlist[i + 1].m_Filter.InPins.Values)
							if (inpin.ConnectedTo == null)
							{
								connpin = inpin;
								break;
							}
					}
					if (connpin == null)
						throw new ApplicationException(string.Format("Failed to propagate pin {0} for {1} because no suitable link found", pin.Name, fltlist[i].m_Name));
					connpin.PacketSize = pin.PacketSize;
					connpin.Format = pin.Format;
					pin.Reconnect(connpin);
					// A zero output packet size is taken from the input after Reconnect; if that
					// is also zero an exception is thrown.
					if (pin.PacketSize == 0)
						if (connpin.PacketSize != 0)
							pin.PacketSize = connpin.PacketSize;
						else
							throw new ApplicationException(string.Format("Failed to propagate pin {0} for {1} because of zero PacketSize", pin.Name, fltlist[i].m_Name));

				}
		}
		private void DisconnectChain()
		{
			foreach (ChainElement chel in m_Filters)
			{
				foreach (IPin pin in chel.m_Filter.OutPins.Values)
					pin.Disconnect();
			}
		}
		public bool CompleteConnection()
		{
			OrderChain();
			bool result = CheckChainConnected();
			// Auto-connection runs only when pins are still free and CheckAutoConnection passes,
			// and the result is checked again afterwards.
			if (!result && CheckAutoConnection())
			{
				AutoConnectChain();
				result = CheckChainConnected();
			}
			return result;

		}
		public virtual void Start()
		{
			bool ready = CompleteConnection();
			if (ready)
			{
				ChainElement[] fltlist = (ChainElement[])m_Filters.ToArray(typeof(ChainElement));
				// Two passes in reverse list order: every filter gets _Start, sinks first and
				// sources last, before any filter gets Start in the same order.
				for (int i = fltlist.Length - 1; i >= 0; i--)
					fltlist[i].m_Filter._Start();
				for (int i = fltlist.Length - 1; i >= 0; i--)
					fltlist[i].m_Filter.Start();
			}
			else
			{
				// An unconnected chain is reported, its output pins are disconnected, and an
				// exception is thrown instead of starting.
				PrintUnConnected();
				DisconnectChain();
				throw new ApplicationException("Attempt to run unconnected chain");
			}
		}

		public virtual void Stop()
		{
			// The first filter whose Stopped is above zero ends the method at once; earlier
			// filters already had _Stop, and the Stop pass, statistics and disconnect are skipped.
			foreach (ChainElement chel in m_Filters)
				if (chel.m_Filter.Stopped > 0)
					return;
				else
					chel.m_Filter._Stop();
			foreach (ChainElement chel in m_Filters)
				chel.m_Filter.Stop();

			if(HWDebugging.Trace.PrintStreamStatistics)
				PrintStatistics(HWEnv.HWEnv.Log);

			DisconnectChain();
		}

		public void SyncWaitComplete()
		{
			foreach (ChainElement chel in m_Filters)
			{
				chel.m_Filter.SyncWaitStop();
			}
		}
		public void Cancel()
		{
			try
			{
				// Sets the event, then waits for every filter; Stop runs in finally even if
				// waiting throws.
				m_Cancel.Set();
				SyncWaitComplete();
			}
			finally
			{
				Stop();
			}
		}
		public void RunSync()
		{
			try
			{
				RunAsync();
				SyncWaitComplete();
			}
			catch (System.Exception e)
			{
				// Exceptions are written to diagnostics and not rethrown, and Stop still runs.
				HWDebugging.DiagnosticMessage(e.ToString());
			}
			finally
			{
				Stop();
			}
		}
		public virtual void RunAsync()
		{
			try
			{
				Start();
			}
			catch (System.Exception e)
			{
				HWDebugging.DiagnosticMessage(e.ToString()); 
				Stop();
			}
		}

		public virtual void PrintStatistics(TextWriter _log)
		{
			foreach (ChainElement chel in m_Filters)
			{
				string srep = string.Format("\tStatistics for Filter {0} ", chel.m_Name);
				// srep builds up across input pins and is written only for queue pins, so a queue
				// pin's line also lists the pins before it.
				foreach (BaseInputPin ip in chel.m_Filter.InPins.Values)
				{
					if (ip.m_Allocator == null)
						srep = string.Format("{0} :   InPin {1}-empty Allocator", srep, ip.Name);
					else
						srep = string.Format("{0} :   InPin {1} MaxSamples {2}", srep, ip.Name, ip.SampleCount);
					if (ip is BaseInputQueuePin)
					{
						BaseInputQueuePin qp = ip as BaseInputQueuePin;
						_log.WriteLine(string.Format(" {0} ; \tMax Queue Length {1}", srep, qp.MaxLength));
					}
				}
				chel.m_Filter.PrintStatistics(_log);
			}
		}
		public virtual void BuildChainComponents()
		{
		}

		/// <summary>
		/// Value type: the foreach loops get copies, and ArrayList.Remove matches an entry by
		/// comparing name and filter.
		/// </summary>
		private struct ChainElement
		{
			public string m_Name;
			public BaseFilter m_Filter;
			public ChainElement(string name, BaseFilter filter)
			{
				m_Name = name;
				m_Filter = filter;
			}
		};
	}

	public abstract class ScanChainBase : FilterChain
	{
		public string m_Name = "";
		protected BaseFormattedStreamFilter m_HeadFilter;
		protected StreamFormatDescriptor m_Format;
		public abstract StreamFormatDescriptor StreamFormat { set; }

		/// <summary>
		/// More simpler form of Streaming Task Execution
		/// </summary>
		public override void RunAsync()
		{	
			// Builds components and connects before Start, which calls CompleteConnection again.
			BuildChainComponents();
			CompleteConnection();
			try
			{
				Start();
			}
			catch (System.Exception e)
			{
				HWDebugging.DiagnosticMessage(e.ToString());
				Stop();
			}
		}
		/// <summary>
		/// Always terminates detached thread(s) to be sure deadlock will never occur
		/// </summary>
		public override sealed void Stop()
		{
			// Sealed so every subclass sets cancel and waits for all filters before the base stop
			// sequence.
			m_Cancel.Set();
			SyncWaitComplete();
			base.Stop();
		}
	
		public override void PrintStatistics(TextWriter _log)
		{
			_log.WriteLine(string.Format(" Statistics for Chain {0} of type {1}", m_Name, GetType()));
			base.PrintStatistics(_log);
		}
	}
}
