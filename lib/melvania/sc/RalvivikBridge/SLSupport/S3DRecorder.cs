/*
 * Records scan data to files in one of several modes. Aggregate and AggregateC write through a rec
 * file, opened via ScanWriterN or attached, and run a chain from ScanUtil.BuildScanChain. Dump
 * modes stream raw data from a dump helper to m_fn, and the other modes run an extract-stop chain
 * writing to m_fn. Configure through a constructor, Init or Attach, then set Length and options,
 * then call Start, which blocks until the chain ends; ch is set only during that run, which is
 * what Busy reports and Stop signals.
 */
using melvania.sc.HWCore;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using norlania.lib.math.scan;

namespace melvania.sc.RalvivikBridge.SLSupport
{
	public class S3DRecorder
	{
		
		private string m_fn;
		private double[][] m_areas;
		private string fn_to;
		private string fn_from;
		
		public double[][] Areas {
			get { return m_areas; }
			set { m_areas = value; }
		}
		
		private RecordMode m_mode = RecordMode.Aggregate;
		
		public RecType rtype = RecTypes.WorkType(0);
		
		protected ulong len;
		protected IncrementEventHandler inc;
		protected ChainSegment ch;
		
		protected IRecFile rfile;
		protected ScanWriterN w;
		
		/// <summary>
		/// Only values above zero limit the run by mirror rotations; the default -1 means no limit.
		/// </summary>
		protected int maxrot = -1;
		
		public S3DRecorder(string fn, string _fn_to, ulong len, IncrementEventHandler inc, RecordMode mode)
		{
			fn_to = _fn_to;
			this.len = len;
			this.inc = inc;
			m_mode = mode;
			
			if (UseRecFile)
			{
				Open(fn);
			}
			else
			{
				m_fn = fn;
			}
		}
		
		public S3DRecorder(string fn, string _fn_to, ulong len, IncrementEventHandler inc)
		{
			fn_to = _fn_to;
			this.len = len;
			this.inc = inc;
			
			Open(fn);
			
		}
		
		public S3DRecorder(string fn, string _fn_to, ulong len) : this(fn, _fn_to, len, (IncrementEventHandler)null)
		{
		}
		
		/// <summary>
		/// Opens no file, so in the default Aggregate mode Start throws until Init or Attach
		/// supplies a rec file and Length is nonzero.
		/// </summary>
		public S3DRecorder()
		{
			len = 0;
			inc = null;
			w = null;
			rfile = null;
		}
		
		public bool UseRecFile
		{
			get { return m_mode == RecordMode.Aggregate || m_mode == RecordMode.AggregateC; }
		}
		
		public void Open(string fn)
		{
			Close();
			IRecFile rf = ScanWriterN.OpenDiskC3DFile(fn);
			w = new ScanWriterN(rf);
			w.SaveParameters();
			rfile = w.recfile;
		}
		
		public void Init(string fn, string _fn_to, string _fn_from, RecordMode mode)
		{
			fn_to = _fn_to;
			fn_from = _fn_from;
			m_mode = mode;
			
			if (UseRecFile)
			{
				Open(fn);
			}
			else
			{
				Close();
				
				m_fn = fn;
			}
		}
		
		/// <summary>
		/// Closes only the recorder's own writer and borrows the rec file; w stays null, so a later
		/// Close leaves the attached writer open.
		/// </summary>
		public void Attach(ScanWriterN wr)
		{
			Close();
			rfile = wr.recfile;
		}
		
		public void Attach(IRecFile rf)
		{
			Close();
			rfile = rf;
		}
		
		public ScanWriterN Writer
		{
			get { return w; }
		}
		
		public IRecFile RFile
		{
			get { return rfile; }
		}
		
		public bool Busy
		{
			get { return ch != null; }
		}
		
		public ulong Length
		{
			get
			{
				return len;
			}
			
			set
			{
				len = value;
			}
		}
		
		public IncrementEventHandler Progress
		{
			set
			{
				inc = value;
			}
			get
			{
				return inc;
			}
		}
		
		public RecordMode Mode
		{
			get
			{
				return m_mode;
			}
			
			set
			{
				m_mode = value;
			}
		}
		
		public int MaxRotations
		{
			get
			{
				return maxrot;
			}
			
			set
			{
				maxrot = value;
			}
		}
		public void Close()
		{
			if (w != null)
			{
				w.Close();
				w = null;
			}
		}
		
		
		public void Start()
		{
			if (ch != null) return;
			if (UseRecFile)
			{
				// Aggregate recording needs a nonzero length and a rec file from Open or Attach.
				if ((len==0 || rfile == null))
				{
					throw new System.ApplicationException("Invalid recorder parameters");
				}
				IMCBspModule dig = Scan.Modules.GetCommunicationModule().m_digital;
				bool cmp = m_mode == RecordMode.AggregateC;
				cmp = true;
				rtype = cmp ? RecTypes.WorkTypeMFC(0) : RecTypes.WorkTypeMF(0);
				
				ScanRecordParams sparm =
						new ScanRecordParams
								{
								sFromFile = fn_from,
								len = len,
								sToFile = fn_to,
								rFile = rfile,
								rType = rtype,
								areas = m_areas,
								SlowProcess = new C7ProcBuffersV2(1)
								};
				
				try
				{
					ch = ScanUtil.BuildScanChain(sparm, new Updater(inc));
					ch.RunSync();
				}
				finally
				{
					// Clearing ch in finally keeps Busy false and makes Stop a no-op after the
					// run, even when building or running throws.
					ch = null;
				}
				
			}
			else
			{
				if (m_mode == RecordMode.Dump || m_mode == RecordMode.DumpWithFormat)
				{
					StreamScanHelper sh = null;
					IMCBspModule m = Scan.Modules.GetCommunicationModule().m_digital;
					sh = new DumpHelperBA83(m, RecordSourceCode.CDS_D);
					
					(sh as DumpHelperBA83).SetRefDividerC = false;
					OperationModeManager.Instance.SetFreqPass(0);
					ScanStopChain src = new ScanStopChain(sh, len);
					
					// StopFilter.Margin is static, so zeroing it here also holds for any chain run
					// afterwards.
					StopFilter.Margin = 0;
					
					try
					{
						ch = new StreamWriteSegment(src, m_fn);
						
						ch.RunSync();
					}
					finally
					{
						ch = null;
					}
					
					return;
				}
				else
				{
					
					// Other modes: an ADC chain builder supplies the extract-stop chain if
					// present; otherwise BA83 chains read fn_from when it is set and scan live
					// when it is null.
					FBADCChainBuilder fb = ModuleManager.Instance.Fblocks[FBRole.ADC] as FBADCChainBuilder;
					
					IFilterBuilder fbf = fb as IFilterBuilder;
					ScanChainBase src = null;
					if (fbf != null)
					{
						StreamScanHelper sh = null;
						Scan.OpModes.PrepareForScan(out sh);
						src = fbf.ScanExtractStopChain(fn_from, m_fn, len, sh);
					}
					else
					{
						StreamScanHelper sh = null;
						Scan.OpModes.PrepareForScanNoADC(out sh);
						if (fn_from != null)
							src = new BA83FileExtractStopChain(sh, len, fn_from, m_fn);
						else
							src = new BA83ScanExtractStopChain(sh, len, m_fn);
					}
					StopFilter.Margin = 0;
					try
					{
						ch = new StreamTerminatorSegment(src);
						// The mirror-angle callback is replaced by the rotation counter only for
						// this run, and the previous one is restored in finally even if the run
						// throws.
						if (maxrot > 0)
						{
							RotationCounter rc = new RotationCounter(maxrot);
							AngleCallback ba = AngleInformer.Instance().OnMirrorAngle;
							try
							{
								AngleInformer.Instance().OnMirrorAngle = rc.GetCallback();
								ch.RunSync();
							}
							finally
							{
								AngleInformer.Instance().OnMirrorAngle = ba;
							}
						}
						else
							ch.RunSync();
					}
					finally
					{
						ch = null;
					}
				}
			}
		}
		
		public void Stop()
		{
			if (ch == null) return;
			// Only signals the running chain's stop event; with no run active it does nothing.
			ch.StopEvent.Set();
		}
	}
	
	
	/// <summary>
	/// Counts mirror wraparounds, seen as an angle lower than the previous one, and OnAngle returns
	/// false once more than nr of them have occurred.
	/// </summary>
	public class RotationCounter
	{
		protected int nr;
		protected int pa = -1;
		
		public RotationCounter(int nr)
		{
			this.nr = nr;
		}
		
		public bool OnAngle(int a, int t)
		{
			bool ret = true;
			// With nr 1 and angles 100, 200, 50, 300, 20: the drop to 50 makes nr 0 and returns
			// true, the drop to 20 makes nr -1 and returns false, as does every later drop. pa
			// starts at -1, so the first angle counts only if negative.
			if (a < pa)
			{
				if (--nr < 0)
				{
					ret = false;
				}
			}
			pa = a;
			return ret;
		}
		
		public AngleCallback GetCallback()
		{
			return new AngleCallback(this.OnAngle);
		}
		
	}
	
}
