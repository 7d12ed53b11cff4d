using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;

namespace melvania.lib.StreamFormats
{
	/// <summary>
	/// Groups records from all convolution sources into layers keyed by time mark. A full layer is
	/// processed in source order.
	/// </summary>
	public class ADCConvBufferProcessor                            : ConvRecordsProcessor
	{
		// the stream processor manager instantiates one of these per buffer allotment
		// and initiates the processing
		// a dedicated thread in the ProcessorManager calls Buffer Received => ProcessorBuffer
		// in the Manager => Val_IF all the way down to here. Once consumed consumer buffers are enqueued
		// to the free queue of the manager...
		// Usage cycle: Ingest Buffer => call reset/verify asynchronous => call ProcessBuffer
		public ADCConvBufferProcessor()
		{}

        public override StreamFormatDescriptor StreamFormat
        {
            set
            { // must verify the input format before accepting it
                base.StreamFormat = value; // do the default checks, for structured streams - this should point to the v2
				// lets initialize the Convolution Records
				// Create stacks that allow the processor to work on a per cycle basis
				m_RecordPool = new Stack(cAlignmentDepth*(NumberOfSources));
				m_LayersPool = new Stack(cAlignmentDepth);
                RecordStreamDescriptorV2 rsdV2 = value as RecordStreamDescriptorV2;
                // set appropriate processor for each type
                foreach (DictionaryEntry de in rsdV2.Records)
                {
					RecordV2FormatDescriptor rdV2 = de.Value as RecordV2FormatDescriptor;
					ProcessRecordFormat(rdV2);
                } // end of te for each
                // Both pools are filled after ProcessRecordFormat has run, so NumberOfSources here
                // includes every source.
                for (int i = 0; i < cAlignmentDepth * (NumberOfSources); i++)
                {
                    m_RecordPool.Push(new BYRecord());
                }
                for (int i = 0; i < cAlignmentDepth; i++)
                {
                    m_LayersPool.Push(new ConvLayer(NumberOfSources));
                }
            } // end of set
        } // end of StreamFormat Set

		protected virtual void ProcessRecordFormat(RecordV2FormatDescriptor _rec) // called from StreamFormat.set and thats about it
		{
			if (!(_rec is ConvolutionRecordV2Descriptor))
			{
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}",
					_rec.getVersion,_rec.GetType()));
			}
					
			ConvolutionRecordV2Descriptor rdV2 = _rec as ConvolutionRecordV2Descriptor;
			// The check lets IDs from m_BaseID up to m_BaseID+MaxConvolutionNodes through, which
			// is 5 values.
			if (rdV2.getSourceID < m_BaseID || rdV2.getSourceID > m_BaseID + MaxConvolutionNodes)
			{
				throw new ApplicationException("Invalid Source ID in Convolution Fromat Descriptor");
			}
			// Every source must share the same m_WW, the expected time-mark step; a mismatch
			// throws.
			if (!m_WWInitialized) // get from all satellite formats
			{
				m_WW = rdV2.m_WW;
				m_WWInitialized = true;
			}
			else if ( m_WW != rdV2.m_WW)
			{
				throw new ApplicationException(string.Format("ConvolutionProcessor: Unequal m_WW unsupported {0} {1}",rdV2.m_WW,m_WW));
			}

		}
	


		protected ConvLayer InitLayer(BYRecord _rec)
		{
			// Takes a layer from the pool. An empty pool throws, which happens when more than
			// cAlignmentDepth layers are open at once.
			ConvLayer tl = m_LayersPool.Pop() as ConvLayer;
			tl.AddRecord(_rec);
			m_Layers.Add(_rec.TimeMark,tl);
			return tl;
		}

		// with convolution records, no need to keep track of buffer boundaries, as hold on to a sequence or layer
		// and also more importantly to the incoming buffer-ptr.
		// Think in terms of layers  -
		// basic unit is the layer - one record per source sharing the same time mark
		protected void AddRecord(BYRecord _rec)
		{
			ConvLayer tl = m_Layers[_rec.TimeMark] as ConvLayer;
			bool timetocomplete=false;
			if (tl == null) // first record in its layer .. assumes that all data is present in the stream
			{
				tl = InitLayer(_rec);
				// With a single source the first record already completes its layer.
				timetocomplete = NumberOfSources==1; // only one source, the layer is complete
			}
			else
			{
				timetocomplete = tl.AddRecord(_rec);
			}
			if (timetocomplete)
			{
				CompleteLayer(tl);
			}
		}

		// virtual
		// one record per source in each layer
		protected virtual void CompleteLayer(ConvLayer _tl)
		{
			// Breaks are only counted here; the result does not change how the layer is handled.
			CheckTimeSequenceBreak(_tl.TimeMark);
			// Cloning the Keys in case we need to remove the elements within the iteratio
            ICollection KeyColl = ((Hashtable)m_Layers.Clone()).Keys; // cloning to avoid exceptions within the foreach below
			int diff = 0;
			// check for old layers
			foreach (uint time in KeyColl)
			{
				// Any open layer with an earlier time mark will never complete, so it is discarded
				// and its records go back to the pool. The casts to int mean a time mark that
				// wraps past uint limits compares wrongly.
				diff = (int)_tl.TimeMark - (int)time;
				if (diff > 0)
				{
					ConvLayer tlo = m_Layers[time] as ConvLayer;
					DisposeLayer(tlo);
					ErrOldLayers++;
					prevBreak = time; // move the start-of-break-period pointer
				}
				
			}
			// so we process the current layer
			for (int i=0;i<_tl.Count;i++)
			{
				BYRecord rec = _tl.m_Nodes[i];
				ProcessRecord(rec);// here is the key => process the newly formed full record
			}
			m_CompleteLayers++;
			DisposeLayer(_tl);
		}

		public bool CheckTimeSequenceBreak(uint _cur)
		{
			// A layer is continuous when its mark is exactly m_WW past the previous one. For
			// example, with m_WW 4 and a previous mark of 100, only 104 continues the sequence.
			bool discontinuity = _cur!=(prevMarker+m_WW);
			bool ret = false;
			if (SequenceStarted)
			{ // if the last sequence was complete, watch for a break in sequence
 				if (discontinuity )
				{
					ret = true;
					ErrSequence++;
				}
			}
			prevMarker = _cur; //  start of new sequence or breaking a sequence, this is it, initialize the pointer
			SequenceStarted = true;
			return ret;

		}

		protected void DisposeLayer(ConvLayer _tl)
		{
			m_Layers.Remove(_tl.TimeMark);
			// Records return to the record pool before the layer returns to the layer pool, so
			// both pools can be reused.
			_tl.Reset(m_RecordPool);
			m_LayersPool.Push(_tl);
		}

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
				if (ind == _count) // no more data in buffer
				{
					break;
				}
				// A record left incomplete at the end of one buffer is kept in m_TempRecord and
				// finished from the next buffer.
				if (m_TempRecord == null) // careful with sizes of queues
				{
					m_TempRecord = m_RecordPool.Pop() as BYRecord;
				}
				BYRecord cur = m_TempRecord;
				m_Extractor.ExtractRecord(_buf, ref ind, cur, _count);
				if (cur.state != RecordState.RecordComplete)
				{
					return true; // we are done in this buffer
				}
				else 
				{ // at this point we have got a full record
					m_TempRecord = null; // have to create a new TempRecord
					// Converts the source ID to a slot. IDs below m_BaseID come out negative and
					// are rejected, and the record goes back to the pool.
					short sid = (short)(cur.SourceID - (ulong)m_BaseID);
					if (sid < 0 || sid >= NumberOfSources)
					{
						ErrNonIDRecords++;
						cur.Reset();
						m_RecordPool.Push(cur);
					}
					else
					{
						AddRecord(cur); // go for it..
					}
				}

			} // end of extraction loop
			return true;
		}

		public override void PrintStatistics(TextWriter _log)
		{
			_log.WriteLine("ADCConvBufferProcessor Statistics");
			_log.WriteLine("Complete Layers {0}, SeqBreaks {1} NonIDRecs {2}, Old {3} left {4}",
				m_CompleteLayers,ErrSequence,ErrNonIDRecords,ErrOldLayers,m_Layers.Count);
			base.PrintStatistics(_log);
		}

		public int m_ChannelsPerNode = 4; // returned by Processor up the chain
		protected const int cAlignmentDepth = 7; // number of layers/records per source held in the pools
		public const int MaxConvolutionNodes = 4; // hard coded/enumerated by hardware
		public uint m_WW; // cache it, comes with descriptor, input buffer count == sum of all node pairs
		protected Stack m_RecordPool;
		protected Stack m_LayersPool;
		protected BYRecord m_TempRecord;
		protected uint prevMarker;
		protected bool SequenceStarted;
		protected int m_CompleteLayers = 0; // for stats ... total number of layers
		protected int ErrSequence=0; // how many breaks in time Mark sequence
		protected int ErrOldLayers = 0; // how many old layers did we discard
		private bool m_WWInitialized = false;
		protected uint prevBreak;
		// internals
		protected Hashtable m_Layers = new Hashtable(); // layers by time mark
		// need a hash to inform us of old layer objects

		// BY Satellite layer - by its nature is the same in all BY systems
		protected class ConvLayer
		{
			public int Count = 0;
			public uint TimeMark;
			public BYRecord[] m_Nodes;

			public ConvLayer(int _nodes)
			{
				m_Nodes = new BYRecord[_nodes];
			}

			public void Reset(Stack _pool)
			{
				Count = 0;
				TimeMark = 0;
				for (int i=0;i<m_Nodes.Length;i++)
				{
					if (m_Nodes[i]!=null)
					{
						m_Nodes[i].Reset();
						_pool.Push(m_Nodes[i]);
						m_Nodes[i] = null;
					}
				}
			}

			// multiNode
			public bool AddRecord(BYRecord _rec) // one record per source to be added.
			{
				short sid = (short)(_rec.SourceID - (ulong)m_BaseID);
				// Two records with the same source and time mark in one layer throw.
				if (m_Nodes[sid]!=null)
				{
					throw new ApplicationException("Duplicate TimeMark/ID in Convolution Processor");
				}
				m_Nodes[sid] = _rec;
				if (Count==0) // first record
				{
					TimeMark = _rec.TimeMark;
				}
				Count++;
				if (Count == (m_Nodes.Length)) // complete the layer, flush and start again
				{
					return true; // complete the layer
				}
				return false;
			}
		} // end of ConvLayer
	} //end of Convolution 4 To n

	public class ADCConvBufferExtractor				: ADCConvBufferProcessor
	{
		private OnChartBufferComplete BufferSwapper;
		public uint m_PointsPerBuffer; // how many floats in Float buffer .. 
		public IWordMemRW[][] Buffers; // [source][channel]
		protected int m_Channels; // how many channels expected based on id
		protected RecordsV2Processor m_RProcessor; // use one of these objects and cache it, along with appropriate sizes
		// Buffers are detached non synchronized objects
		// at boundary swapper creates new buffers and handsover to us
		// we hand over them to the record processors in exchange for a new set of buffers
		protected OnRecordBufferComplete m_RecordSwapper;
		protected bool[] swapped;
		protected int nswapped;
		protected uint comcount=0;
		protected IWordMemRW[] rawbufs;
		protected IWordMemRW dummybuf = null;

		public int IDIndex(uint id)
		{
			// Maps a source ID to a zero-based slot. For example, 0x81 maps to 1.
			return (int)id - m_BaseID;
		}


		public ADCConvBufferExtractor(OnChartBufferComplete _sw)
		{
			BufferSwapper = _sw;
			m_PointsPerBuffer = 1024;
			m_RecordSwapper = RecordBufferSwapper;
			m_RProcessor = new ConvolutionRecordsV2ChartConvert(m_RecordSwapper);
			m_ChannelsPerNode = m_RProcessor.ChannelsPerNode;
		}


		protected override void ProcessRecordFormat(RecordV2FormatDescriptor _rec) // called from StreamFormat.set and thats about it
		{
			base.ProcessRecordFormat(_rec);
			// Each accepted format adds one node's worth of channels. This is 5, from
			// ConvolutionRecordsV2ChartConvert.
			m_Channels += m_ChannelsPerNode;
			SetProcessor(new ConvolutionRecordsV2ChartConvert(m_RecordSwapper), _rec.getSourceID); // we set processors based on the format
		}
				
		protected override void SetRecordProcessor(short id)
		{
			// we cannot create a processor without a buffer, processors are set in ProcessRecordFormat
		}
		
		// called back by the record processors when their buffers are full or a sequence breaks
		// once all sources have handed in their buffers, they are passed on to the consumer
		protected IWordMemRW[] RecordBufferSwapper(IWordMemRW[] _buf, uint count, uint _id)
		{
			// some sanity checking...
			if (nswapped == 0)
			{
				// The first source to hand in a buffer sets the fill count. Every other source in
				// the same cycle must match it.
				comcount = count; // the common cycle length, any length mis-matches are an error
			}
			else if (comcount != count)
			{
				throw new ApplicationException("Internal error: source payload count mismatch");
			}
			int sid = IDIndex(_id);
			if (swapped[sid])
			{
				throw new ApplicationException("Internal error: source id duplicated");
			}
			int nbufs = _buf.Length;
			if (nbufs != m_ChannelsPerNode)
			{
				throw new ApplicationException("Internal error: channels count mismatch");
			}
			// good to go on a source basis
			swapped[sid] =true;
			nswapped++;
			Buffers[sid] = _buf;
			// The consumer swap happens only after every source has handed in its buffers, so all
			// sources switch buffers together.
			if (nswapped >=NumberOfSources) // have to stay in lock step
			{ // all of the node pair sources have showed up
				FlatBuffers(); // ready for swapping by the consumer of the buffer
				rawbufs = BufferSwapper(rawbufs,comcount); // consumer of the buffer i.e. the UI to  use and inform us of a new one
				StructBuffers(); // structure as required by multi source
				SetRecordOutputBuffers();
				// reset for next time around
				for (int i=0;i<swapped.Length;i++)
				{
					swapped[i] = false;
				}
				nswapped =0;
				return Buffers[sid]; // give it back, thats all!
			}
			// return the dummy buf - in all other cases, awaiting the remaining sources
			IWordMemRW[] ret = new IWordMemRW[nbufs];
			if (dummybuf==null)
			{
				dummybuf=new IWordArray(new uint[comcount]);
			}
			ret[0]=dummybuf;
			return ret;
		}

		// set externally to supply the initial output buffers
		public void SetOutputBuffers(IWordMemRW[] _bufs)
		{
			// Expects NumberOfSources*ChannelsPerNode buffers laid out source by source. For
			// example, with 2 sources, source 1 channel 0 is rawbufs[5].
			rawbufs = _bufs;
			StructBuffers();
			SetRecordOutputBuffers();
			swapped = new bool[NumberOfSources];
			nswapped =0;
		}

		public void Flush()
		{
			// called from the layer above to flush out any accumulated value 
			for (int i=0;i<NumberOfSources;i++)
			{
				IRecordProcessorBY rp = this.m_RecordProcessors[m_BaseID + i];
				if (rp == null)
				{
					throw new ApplicationException("Internal error: record processor missing");
				}
				rp.Flush();
			}
		}

		public void SetRecordOutputBuffers()
		{
			for (int i=0;i<NumberOfSources;i++)
			{
				IRecordProcessorBY rp = this.m_RecordProcessors[m_BaseID + i];
				if (rp == null)
				{
					throw new ApplicationException("Internal error: record processor missing");
				}
				rp.SetOutputBuffers(Buffers[i]);
			}
		}

		public void StructBuffers()
		{
			Buffers = new IWordMemRW[NumberOfSources][];
			for (int i=0;i<NumberOfSources;i++)
			{
				Buffers[i]=new IWordMemRW[m_ChannelsPerNode];
				for (int j=0;j<m_ChannelsPerNode;j++)  // zero based of course
				{
					// Flat index i*m_ChannelsPerNode+j. FlatBuffers uses the same index, so the
					// two layouts convert back and forth.
					Buffers[i][j] = rawbufs[i*m_ChannelsPerNode+j];
				}
			}
		}

		public void FlatBuffers()
		{
			// re-organize the buffers (structured) prior to External (consumer) calling
			for (int i=0;i<NumberOfSources;i++)
			{
				for (int j=0;j<m_ChannelsPerNode;j++)  // zero based of course
				{
					rawbufs[i*m_ChannelsPerNode+j]=Buffers[i][j];
				}
			}
		}
	} // SumDif Extractor

	public class ConvolutionRecordsV2ChartConvert         : ConvolutionRecordsV2Processor
	{
		private uint BufferPointer=0;
		private OnRecordBufferComplete BufferSwapper=null;
		private uint BufferCount;
		public IWordMemRW[] ConvBuffers = new IWordMemRW[5];

		public ConvolutionRecordsV2ChartConvert(OnRecordBufferComplete _sw)
		{
			BufferSwapper = _sw;
		}
 
		public override bool ProcessRecord(BYRecord _rec)
		{
			// base.ProcessRecord returns false on a time break. The old buffer is then handed off
			// before this record is written into a fresh one.
			bool ret = !base.ProcessRecord(_rec);
			// ret=> time-break, Current Record didnt make it into our buffer
			if (ret) // handle sequence breaks
			{
				ConvBuffers=BufferSwapper(ConvBuffers,BufferPointer,this.m_Id); // new buffers
				ResetOutputBuffer(); // recycle current buffers
			}
			UnpackRecord(_rec);
			BufferPointer++;
			// Once BufferPointer reaches the buffer's capacity, the buffer is handed off and
			// BufferCount is taken from the new one.
			if (BufferPointer== BufferCount) // buffer full
			{
				Flush();
			}
			return true;
		}

		public override void Flush()
		{
			ConvBuffers=BufferSwapper(ConvBuffers,BufferPointer,this.m_Id);
			BufferCount = ConvBuffers[0].Count;
			ResetOutputBuffer();
		}

		public override void ResetOutputBuffer()
		{
			BufferPointer = 0;
		}

		public override void SetOutputBuffers(IWordMemRW[] _bufs)
		{
			for (int i=0;i<_bufs.Length;i++)
			{
				// Copies at most 5 buffers because ConvBuffers is fixed at 5 slots; more would
				// overflow it.
				ConvBuffers[i] = _bufs[i];
			}
			BufferCount = ConvBuffers[0].Count;
		}
		
		public override int ChannelsPerNode
		{ get {return 5;} }


		private void UnpackRecord(BYRecord _rec)
		{
			double uv0 = Math.Sqrt(_rec.PayLoad[0] * _rec.PayLoad[0] + _rec.PayLoad[1] * _rec.PayLoad[1]);
			double uv1 = Math.Sqrt(_rec.PayLoad[2] * _rec.PayLoad[2] + _rec.PayLoad[3] * _rec.PayLoad[3]);
			// Atan2 is given the first value as y and the second as x, so a pair of (0,1) gives
			// phase 0.
			double p0 = Math.Atan2(_rec.PayLoad[0], _rec.PayLoad[1]);
			double p1 = Math.Atan2(_rec.PayLoad[2], _rec.PayLoad[3]);

			ConvBuffers[0][BufferPointer] = (uint)(int)uv0;
			// Phase is stored as a fraction of pi times 1e5, for example pi/2 becomes 50000.
			// Negative values keep their bit pattern through the int-to-uint cast.
			ConvBuffers[1][BufferPointer] = (uint)(int)((p0 / Math.PI) * 100000.0);
			ConvBuffers[2][BufferPointer] = (uint)(int)uv1;
			ConvBuffers[3][BufferPointer] = (uint)(int)((p1 / Math.PI) * 100000.0);
			// Data buffers hold magnitudes and phases as fractions of PI * 1.e5
			ConvBuffers[4][BufferPointer] = (uint)(int)(((p0 - p1)/Math.PI) * 100000.0);
		}
	} // end of BufferedSumDif
}
