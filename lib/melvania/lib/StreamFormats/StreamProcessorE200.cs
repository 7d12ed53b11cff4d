using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;

namespace melvania.lib.StreamFormats
{
	// The StructuredProcessorBase class is used to perform common operations on structured streams
	// The rocessor Class is initialized with the StreamFormatDescriptor. It checks the StreamFormatDescriptor
	// that the descriptors are valid for the derived Structured Stream Processor.
	// The descriptors are used to structure the buffer of data once its been copied from the incoming FIFO.

	public class StructuredStreamProcessor : StreamProcessorBase, IStructuredStreamProcessorBY
    {
        public override StreamFormatDescriptor StreamFormat
        {
            set
            { // must verify the input format before accepting it
                // The base setter runs first so its checks reject a bad descriptor before any
                // extractor or record cache is built.
                base.StreamFormat = value; // do the default checks, for structured streams - this should point to the v2
                // Throws for anything that is not a RecordStreamDescriptorV2 with at least one
                // record, so the cast below cannot fail.
                VerifyRecordDescriptors(value); // verify record related stuff, virtual, derived classes can override
                // extra initializations for derived stream, create appropriate extractors, processors etc per desc
                m_Descriptor = (RecordStreamDescriptorV2)value;
                m_Extractor = new RecordV2Extractor();
                m_Extractor.StreamFormat = value; // do work
                // at this point its safe to cache the record descriptors
                foreach (DictionaryEntry de in m_Descriptor.Records)
                {
                    RecordV2FormatDescriptor rdV2 = (RecordV2FormatDescriptor)de.Value;
                    int src = rdV2.getSourceID;
                    // Each source ID may appear once; a second descriptor for the same ID throws
                    // rather than silently replacing the first.
                    if (m_RecordFormats[src] == null) // get the appropriate record type, cache it, but only once
					{
						m_RecordFormats[src] = rdV2;
					}
					else
					{
						throw new ApplicationException(string.Format("RecordStreamProcessor : Duplicate Format for Record ID: {0}", src));
					}
                    // A processor registered before the format arrives gets its record format
                    // here; one registered later gets it in SetProcessor.
                    if (m_RecordProcessors[src] != null)
                    {
                        m_RecordProcessors[src].RecordFormat = rdV2;
                    }
                }
            } // end of set
        } // end of StreamFormat Set

		protected RecordV2Extractor m_Extractor;
		protected BYRecord m_Record = new BYRecord(); // default initialization
		/// <summary>
		/// Indexed by source ID, so 256 slots cover every ID that SetProcessor accepts (0 to 0xff).
		/// </summary>
		protected IRecordProcessorBY[] m_RecordProcessors = new IRecordProcessorBY[256];
		protected RecordV2FormatDescriptor[] m_RecordFormats = new RecordV2FormatDescriptor[256];
		// BY stream format gives us all the information about the stream we are going to process
		// created by the file provider or socket provider .... and given to the stream processor
		protected uint ind = 0; // index, within the buffer of data being processed.
		public int ErrNonIDRecords = 0; // what it says
		public ArrayList m_errors = new ArrayList();
		public UInt64 m_Read = 0;
		public int LogCount = 0; // & what it says
		public int NumberOfSources = 0;
		public RecordStreamDescriptorV2 m_Descriptor;

        /// <summary>
        /// Registers one processor per source ID. IDs above 0xff and repeated IDs throw.
        /// NumberOfSources counts registrations, not formats.
        /// </summary>
        public virtual void SetProcessor(IRecordProcessorBY _proc, int _id)
        {
			if (_id>0xff)
			{
				throw new ApplicationException(string.Format("Invalid RecordProcessor ID {0}",_id));
			}
			if (m_RecordProcessors[_id] != null)
			{
				throw new ApplicationException(string.Format("Duplicate RecordProcessor ID {0}",_id));
			}
			else m_RecordProcessors[_id] = _proc;
			// Covers the case where the stream format was set before this processor was
			// registered.
			if (m_RecordFormats[_id] != null)
			{
				m_RecordProcessors[_id].RecordFormat = m_RecordFormats[_id];
			}
			NumberOfSources++;
        }

		public override void Reset()
		{
			base.Reset();
			// Reset needs StreamFormat to have been set first, because m_Extractor is only created
			// there.
			m_Extractor.Reset();
			ind = 0;
			m_Record = new BYRecord();
			m_errors = new ArrayList();
			LogCount = 0;
			m_Read = 0;
			ErrNonIDRecords = 0;
		}

		// override to do any specific initializations/checks for derived processors
		// called from StreamFormat before initializing anything
		protected virtual void VerifyRecordDescriptors(StreamFormatDescriptor _d)
		{
			if (!(_d is RecordStreamDescriptorV2))
			{
				throw new ApplicationException(string.Format("Incompatible StreamFormat Descriptor  {0}",_d.GetType()));
			}
			RecordStreamDescriptorV2 rsd = _d as RecordStreamDescriptorV2;

			if (rsd.Records.Count == 0)
			{
				throw new ApplicationException(string.Format("StructuredStreamProcessor: No record descriptors"));
			}
			// At least validate RecordFormatDescriptor for V2

			foreach (DictionaryEntry de in rsd.Records)
			{
				RecordFormatDescriptor rec = (RecordFormatDescriptor)de.Value;

				if (!(rec is RecordV2FormatDescriptor))
				{
					throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}",
						rec.getVersion,rec.GetType()));
				}
			}
		}

		/// <summary>
		/// Splits the buffer into records and hands each complete one to its source processor.
		/// Throws if no StreamFormat has been set.
		/// </summary>
		public override bool ProcessBuffer(IWordMem _buf, uint _count)
		{
			if (m_FormatDescriptor==null)
			{
				throw new ApplicationException("StructuredStreamProcessor: no StreamFormat");
			}
			ind = 0;
			m_Read += _count;
			// start on extraction lops
			while(true)
			{
				// ExtractRecord advances ind. A record cut off at the buffer end stays incomplete
				// in m_Record and is not dispatched.
				m_Extractor.ExtractRecord(_buf, ref ind, m_Record, _count);
				if (m_Record.state == RecordState.RecordComplete)
				{
					ProcessRecord(m_Record);   // for each complete record , call the processors
				}
				// The loop ends only when the extractor has consumed exactly _count words.
				if (ind==_count) // no more data in buffer
					break;
				// Reset comes after the end check, so an incomplete record at the buffer end keeps
				// its state when the loop exits.
				m_Record.Reset();
			} // end of extraction loop
			return true;
		}

		public virtual void ProcessRecord(BYRecord _rec)
		{
			// Records from sources with no registered processor are dropped without being counted.
			if (this.m_RecordProcessors[_rec.SourceID]==null)
			{
				return;
			}
			this.m_RecordProcessors[_rec.SourceID].ProcessRecord(_rec);
		}

		// Log Complete Processor Stats
		public override void PrintStatistics(TextWriter _log)
		{
			_log.WriteLine("\tStructuredStreamProcessor Statistics: Total data processed: {0}, records with unexpeced ID's {1}",
				m_Read,ErrNonIDRecords);
			foreach(string s in m_errors)
			{
				_log.WriteLine(s);
			}
			m_Extractor.PrintStatistics(_log);
			// The loop stops at 254, so a processor registered at ID 255 prints no statistics.
			for (int i=0;i<255;i++)
			{
				if (m_RecordProcessors[i]!=null)
					m_RecordProcessors[i].PrintStatistics(_log);
			}
		}

	} // end of Structured Stream Processors

	public class ConvRecordsProcessor : StructuredStreamProcessor
	{
		public ConvRecordsProcessor()
		{
		}

		/// <summary>
		/// Source IDs for convolution records start here. For example, source 0x82 maps to slot 2.
		/// </summary>
		public const short m_BaseID = 0x80;

		protected override void VerifyRecordDescriptors(StreamFormatDescriptor _d)
		{
			base.VerifyRecordDescriptors(_d);

			if (!(_d is RecordStreamDescriptorV2))
			{
				throw new ApplicationException(string.Format("Incompatible StreamFormat Descriptor  {0}",_d.GetType()));
			}

			RecordStreamDescriptorV2 rsd = _d as RecordStreamDescriptorV2;

			// At least validate RecordFormatDescriptor for V2

			foreach (DictionaryEntry de in rsd.Records)
			{
				RecordFormatDescriptor rec = (RecordFormatDescriptor)de.Value;

				// Only convolution and combined record descriptors are accepted. Processors are
				// created only for the convolution kind.
				if (!(rec is ConvolutionRecordV2Descriptor) && !(rec is CombinedRecordV2Descriptor))
				{
					throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}",
						rec.getVersion,rec.GetType()));
				}
			}
		}

		protected virtual void SetRecordProcessor(short id)
		{
			SetProcessor(new ConvolutionRecordsV2Processor(), id);
		}

		public override StreamFormatDescriptor StreamFormat
		{
			set
			{ // must verify the input format before accepting it
				// The base setter validates the descriptor and caches the record formats.
				// SetRecordProcessor then hands each processor its format through SetProcessor.
				base.StreamFormat = value; // do the default checks, for structured streams - this should point to the v2
				// set appropriate processor for each type
				RecordStreamDescriptorV2 rsd = value as RecordStreamDescriptorV2;
				foreach (DictionaryEntry de in rsd.Records)
				{
					if (de.Value is ConvolutionRecordV2Descriptor)
					{
						ConvolutionRecordV2Descriptor rdV2 = de.Value as ConvolutionRecordV2Descriptor;
						SetRecordProcessor(rdV2.getSourceID);
					}
				}
			} // end of set
		} // end of StreamFormat Set
	}

	public class RecordsProcessorBY			: IRecordProcessorBY
	{
		public RecordsProcessorBY()
		{
		}
		// Base class for any record processors => used by structured stream processors
		// such as E200
		// E200 chunks a buffer into different well defined records, or segments which have
		// different record processors.
		// BY classes provide common services, this class, for instance takes a descriptor
		// and initializes itself with appropriate values.

		public uint m_Id; // well known as well defined in the E200, this is which we use to search/hash into Structured Processor
		// to get the appropriate record processor
		// these fields are most likely too derived specific
		protected RecordFormatDescriptor m_RecordFormat;
		public DeviceType m_DeviceType;
        public int LogCount = 0;
		public int errcount = 0;
		// basic statistics
		public int m_RecordCount = 0;
		public ArrayList m_errors = new ArrayList();
		// no processing method as its not responsible for processing anything other than individual records
		// listers and other clients are responsible for initializing it right, it does not initialize anything
		public virtual void Reset()
		{
			errcount = 0;
			m_errors = new ArrayList();
			LogCount = 0;	
			m_RecordCount = 0;
		}

        public virtual RecordFormatDescriptor RecordFormat
        {
            set
            { // we accept the record format, validate it as per our requirements and do something
				// The format is stored before it is validated, so a rejected format still remains
				// in m_RecordFormat.
				m_RecordFormat = value;
                VerifyRecordDescriptors(value);
            }
        }

		protected virtual void VerifyRecordDescriptors(RecordFormatDescriptor _rec)
		{
			if (!(_rec is RecordV2FormatDescriptor))
			{
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}",
					_rec.getVersion,_rec.GetType()));
			}
			RecordV2FormatDescriptor recv2 = (_rec as RecordV2FormatDescriptor);
			// Takes the source ID and device type from the descriptor. PrintStatistics reports
			// under this ID.
			m_Id = (uint)recv2.getSourceID;
			m_DeviceType = recv2.getDeviceType;
		}

		// called from Structured Processor/Derived ... once we know number of processors etc
		// called by the derived Structured Processor - to create a chart writer if necessary
		public virtual void SetOutputBuffers(IWordMemRW[] _bufs)
		{

		}

		// process incoming records per device type/id
		public virtual bool ProcessRecord(BYRecord _rec)
		{
			m_RecordCount++;
			return true;
		}
		// methods method - implies buffers are being updated 
        public virtual void PrintStatistics(TextWriter _log)
        {
			_log.WriteLine(string.Format("\t\tRecordProcessor for ID:{0}/{1}: RecordCount: {2} ErrorCount {3} ",
				m_Id,m_DeviceType,m_RecordCount,errcount));
			foreach(string s in m_errors)
			{
				_log.WriteLine(s);
			}
        }

		public virtual void Flush()
		{}
	}

	/// <summary>
	/// Tracks runs of records whose time marks continue without a break. At each break it flushes
	/// output and records the longest run seen.
	/// </summary>
	public abstract class RecordsV2Processor		: RecordsProcessorBY
	{
		protected RecordsV2Processor()
		{
		}
		// prevMarker is the time Counter
		public uint prevMarker = 0;
		public uint prevPayLoadCount = 0;
		public bool SequenceStarted = false;
		public uint CurrentQuadCount = 0; // total number of quads 
		public uint CurrentSequenceLength = 0; // Count of time sequences in terms of quads not uint64
		public uint MaxSequenceLength = 0;
		public Int64 MaxQuadCount=0;
		public int segmentBreaks=0;
		public int ErrorBadPayloadCount=0;

		public abstract int ChannelsPerNode
		{
			get;
		}
		
		public override void Reset()
		{
			base.Reset();
			ErrorBadPayloadCount=0;
			prevMarker = 0;
			prevPayLoadCount = 0;
			SequenceStarted = false;
			CurrentQuadCount = 0; 
			CurrentSequenceLength = 0; 
			MaxSequenceLength = 0;
			MaxQuadCount = 0;
			segmentBreaks=0;
		}		

		public virtual void ResetOutputBuffer()
		{}

		public override void PrintStatistics(TextWriter _log)
		{
			base.PrintStatistics(_log);
			_log.WriteLine(string.Format("\t{0} MaxSequenceLength: {1}  MaxSequenceQuadCount {2} ",GetType(),MaxSequenceLength,MaxQuadCount));
			_log.WriteLine(string.Format("\t\tTimeSequenceBreaks :{0} Invalid Length {1}",segmentBreaks,ErrorBadPayloadCount));
			_log.Flush();
		}

        protected override void VerifyRecordDescriptors(RecordFormatDescriptor _rec)
        {
            // validate type
            base.VerifyRecordDescriptors(_rec);
            if (!(_rec is RecordV2FormatDescriptor))
            {
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}",
					_rec.getVersion,_rec.GetType()));
			}
		}

		// Structured processor will call it once after every buffer has been consumed 
		public virtual void OnInputBufferBoundary()
		{} 

		// virtual so that derived Processors can override for of reset when time boundaries are hit
		public virtual bool CheckTimeSequenceBreak(BYRecord _rec)
		{
			return false;
		}

		// verify that the payload fillcount is what we expect based on device id
		// virtual as we could override this
		protected virtual bool CheckRecordLength(BYRecord _rec)
		{
			return true;
		}

		/// <summary>
		/// Returns false only when a time-sequence break occurred. The record then starts a new
		/// sequence and has not been stored by this base.
		/// </summary>
		public override bool ProcessRecord(BYRecord _rec)
		{
			base.ProcessRecord(_rec);
			// The first record of a stream only seeds the sequence counters and the output buffer;
			// it is never checked for a break.
			if (!SequenceStarted) // initialize
			{
				ResetOutputBuffer();
				SequenceStarted = true;
				prevMarker = _rec.TimeMark;
				prevPayLoadCount = _rec.PayLoadFillCount;
				CurrentSequenceLength = 1;
				CurrentQuadCount = _rec.PayLoadFillCount;
				return true;
			}
			// Check if the currentRecord was "normal"..i.e., same as the previous record
			bool done = false;
			// catch this first for display purposes,
			if (!CheckRecordLength(_rec))
			{
				// A record of the wrong length is counted and skipped, and the sequence counters
				// are left unchanged.
				ErrorBadPayloadCount++;
				done = true; // may not have to do this just return true
				return true;
			}
			if (!done)  // catch it first and log it
				done = CheckTimeSequenceBreak(_rec); // derived processors can do it if required

			if (!done) // not done yet!
			{
				CurrentQuadCount += _rec.PayLoadFillCount;
				prevMarker = _rec.TimeMark;
				prevPayLoadCount = _rec.PayLoadFillCount;
				CurrentSequenceLength++;
				return true; // we are done until we get to the next TimeSequence, where CheckTimeSequenceBreak returns false
			}
			segmentBreaks++;
			// break the current sequence/space, write current buffer,start a new sequence
			Flush();
			// reset the space
			prevMarker = _rec.TimeMark;
			prevPayLoadCount = _rec.PayLoadFillCount;
			// update MaxSequenceLength
			MaxSequenceLength = Math.Max(MaxSequenceLength,CurrentSequenceLength);
			CurrentSequenceLength = 1;
			MaxQuadCount = Math.Max(MaxQuadCount,CurrentQuadCount);
			CurrentQuadCount = _rec.PayLoadFillCount;
			return false; // did not handle this record
		}

		protected void LogTimeSequenceBreak(BYRecord _rec)
		{
			// Logs at most 10 breaks and skips the first one. A run of exactly 16384 quads is not
			// logged.
			if ((MaxSequenceLength!=0) && (LogCount<10) && (CurrentQuadCount!=16384)) // at the end of the stream, typically a small record is found, this is the last record
			// and all that follows
			{
				LogCount++;
				m_errors.Add(string.Format("\t TimeMarkBreak: Current Length = {0}, CurrentQuad {1}",CurrentSequenceLength,CurrentQuadCount));
				m_errors.Add(string.Format("\t PrevRecord Length {0}, TimeMark {1}",prevPayLoadCount,prevMarker));
				m_errors.Add(string.Format("\t CurrentRecord Length {0}, TimeMark {1}",_rec.PayLoadFillCount,_rec.TimeMark));
			}

		}
	} // end of Records Processor


	public class ConvolutionRecordsV2Processor          : RecordsV2Processor
	{
		public uint m_WW;

		public ConvolutionRecordsV2Processor()
        {}
 
		public override int ChannelsPerNode
		{
			get { return 0; }
		}

		public override void Reset()
		{
			base.Reset();
		}

		protected override bool CheckRecordLength(BYRecord _rec)
		{
			// A convolution record is valid only when it carries exactly 4 payload words.
			return _rec.PayLoadFillCount==4;
		}

		protected override void VerifyRecordDescriptors(RecordFormatDescriptor _rec)
		{
			base.VerifyRecordDescriptors(_rec);

			if (!(_rec is ConvolutionRecordV2Descriptor))
			{
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}",
					_rec.getVersion,_rec.GetType()));
			}
			ConvolutionRecordV2Descriptor cd = _rec as ConvolutionRecordV2Descriptor;
			m_WW = cd.m_WW;
		}
	}
}
