/*
 * Checks that a record stream describes dump records, then drives a per-record processor that
 * validates records and counts full dump buffers. DumpRecordsProcessor accepts only a
 * RecordStreamDescriptorV2 in which each record descriptor is a DumpRecordDescriptor. It copies
 * the channel count and source id from that descriptor and allows only one registered processor.
 * DumpRecordsV2Analyzer registers a DumpRecordsV2Processor under that id when a stream format is
 * assigned. The processor takes its buffer size, marker factor and channels from the record
 * descriptor, rejects records that do not fit the marker factor, and counts a full buffer each
 * time the quad count reaches the buffer size.
 */
using System;
using System.Collections;
using System.IO;

namespace melvania.lib.StreamFormats
{
    public abstract class DumpRecordsProcessor : StructuredStreamProcessor
    {
        /// <summary>
        /// Channel count taken from the last dump descriptor visited in VerifyRecordDescriptors;
        /// Channels returns this same field.
        /// </summary>
        public int m_Channels;
        /// <summary>
        /// Source id taken from that same descriptor; the analyzer registers its processor under
        /// this id.
        /// </summary>
        public short m_Id;

        public int Channels
        {
            get { return m_Channels; }
        }

        public DumpRecordsProcessor()
            : base()
        {
        }
		
        public override void SetProcessor( IRecordProcessorBY _proc, int _id)
        {
            // Only one processor may be registered: once NumberOfSources is nonzero, any further
            // call throws, whatever the id.
            if(NumberOfSources != 0)
                throw new ApplicationException("DumpRecordsV2Analyzer -- Only a single SourceID supported");
            base.SetProcessor(_proc, _id);
        }
		
        protected override void VerifyRecordDescriptors( StreamFormatDescriptor _d)
        {
            base.VerifyRecordDescriptors( _d );
            // The stream descriptor is checked after the base verification; any descriptor that is
            // not of the version 2 record type stops setup with an exception.
            if(!(_d is RecordStreamDescriptorV2))
                throw new ApplicationException(String.Format("Incompatible StreamFormat Descriptor  {0}", _d.GetType()));

            RecordStreamDescriptorV2 descr = _d as RecordStreamDescriptorV2;
			
            // Hashtable order is unspecified, so with several dump descriptors the channel count
            // and id come from whichever one is visited last; with a single descriptor they are
            // just its values.
            foreach(DictionaryEntry de in descr.Records)
            {
                RecordFormatDescriptor entry = de.Value as RecordFormatDescriptor;
                if( !(entry is DumpRecordDescriptor))
                    throw new ApplicationException(String.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", entry.getVersion, entry.GetType()));
                DumpRecordDescriptor drec = entry as DumpRecordDescriptor;
                m_Channels = drec.getADCChannels;
                m_Id = drec.getSourceID;
            }
        }
    }

    public class DumpRecordsV2Analyzer : DumpRecordsProcessor
    {
        public DumpRecordsV2Analyzer():base()
        {
        }		
        public override StreamFormatDescriptor StreamFormat
        {
            set 
            { 
                base.StreamFormat = value; 
                // SetProcessor passes m_Id, and m_Id is assigned only in VerifyRecordDescriptors,
                // so the processor is registered under whatever value m_Id holds after the base
                // setter has run.
                SetProcessor( new DumpRecordsV2Processor(), m_Id);
            }
        }
    }

    public class DumpRecordsV2Processor : RecordsV2Processor
    {
        public override int ChannelsPerNode 
        { get {return m_Channels; } }
        /// <summary>
        /// Number of quads in one full dump buffer, read from the record descriptor; BA83 sets
        /// 0x4000.
        /// </summary>
        public uint m_DumpBufferSize;
        public int m_Channels;
        /// <summary>
        /// Time markers advance one step for every MarkerFactor payload quads; it must be nonzero,
        /// because it is used as a divisor below.
        /// </summary>
        protected UInt32 MarkerFactor;
        /// <summary>
        /// Number of completed dump buffers since the last Reset.
        /// </summary>
        public uint FullBuffers;
        /// <summary>
        /// Set to 1 by InputBufferBoundary and cleared by each ProcessRecord call.
        /// </summary>
        public uint IncompleteSegments;

        public override void Reset()
        {
            base.Reset();
            // Only this class's counters are cleared here; base state is left to base.Reset.
            FullBuffers = 0;
            IncompleteSegments = 0;
        }

        /// <summary>
        /// Performs checks on a Record.
        /// </summary>
        /// <returns>
        /// true if the check succeeds (maintains loss of state)
        /// false if check fails, and we must restart the stream.
        /// </returns>
        protected override bool CheckRecordLength( BYRecord _rec )
        {
            // A record passes only when its fill count is a whole number of marker steps, e.g. 64
            // quads with factor 2 gives 32 steps; BA83 records must also hold exactly 64 quads.
            if( _rec.PayLoadFillCount % MarkerFactor  != 0)
                return false;

            if(m_DeviceType == DeviceType.BA83)
                if(_rec.PayLoadFillCount != 64)
                    return false;
            return true;
        }

        public override bool CheckTimeSequenceBreak(BYRecord _rec)
        {
            // The new time mark must equal the previous marker plus the steps this record covers,
            // e.g. previous 100, 64 quads and factor 2 expect 132; any other value is reported as
            // a break.
            bool breakFound = (_rec.TimeMark != prevMarker + (_rec.PayLoadFillCount / MarkerFactor));
            if(!breakFound)
                return false;

            return true;
        }

        public override void PrintStatistics(TextWriter _log)
        {
            base.PrintStatistics( _log );
            _log.WriteLine(String.Format("\tDumpRecordsProcessor FullBuffers  :{0} IncompleteSegments {1}", FullBuffers, IncompleteSegments));
            _log.Flush();
        }

        protected override void VerifyRecordDescriptors( RecordFormatDescriptor _rec)
        {
            base.VerifyRecordDescriptors( _rec );
            if(!(_rec is DumpRecordDescriptor))
                throw new ApplicationException(String.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", _rec.getVersion, _rec.GetType()));
            DumpRecordDescriptor drec = _rec as DumpRecordDescriptor;
            // All three values must be set before records arrive: the buffer size drives the
            // full-buffer test, MarkerFactor drives the length and time checks, and the channel
            // count is returned by ChannelsPerNode.
            m_DumpBufferSize = (UInt32)drec.getDumpBufferSize;
            MarkerFactor = drec.getTimeMarkerFactor;
            m_Channels = drec.getADCChannels;
        }

        /// <summary>
        /// End of a block in this processor is equivalent to end of Record
        /// This check should ideally be subclassed to RecordV2Processor 
        /// Don't pass this down for now as each subclass may have differences
        /// </summary>
        public virtual void InputBufferBoundary()
        {
            // When a block ends short of a full dump buffer, the incomplete flag is raised until
            // the next ProcessRecord clears it.
            if (this.CurrentQuadCount != m_DumpBufferSize)
                IncompleteSegments = 1;
        }
		
        /// <summary>
        /// Parses a complete sync-ed record
        /// </summary>
        /// <returns>
        /// true if processing continues successfully, false otherwise
        /// </returns>
        public override bool ProcessRecord( BYRecord _rec)
        {
            bool ret = base.ProcessRecord(_rec);
            // The flag is cleared before the result is checked, so even a rejected record clears
            // it.
            IncompleteSegments = 0;

            if(!ret)
                return ret;

            // When the quad count reaches the buffer size, e.g. 16384 for BA83, the buffer is
            // counted, its length becomes the maximum, and the quad count, sequence length and
            // prevMarker are zeroed so that the next buffer starts a new sequence.
            if(CurrentQuadCount == m_DumpBufferSize)
            {
                FullBuffers ++;
                this.MaxSequenceLength = this.CurrentSequenceLength;
                this.MaxQuadCount = this.m_DumpBufferSize;
                this.SequenceStarted = false;
                this.CurrentQuadCount = 0;
                this.CurrentSequenceLength = 0;
                prevMarker = 0;
                prevPayLoadCount = _rec.PayLoadFillCount;
            }
            return true;
        }
    }
}
