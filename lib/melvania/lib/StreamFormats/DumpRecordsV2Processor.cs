using System;

namespace melvania.lib.StreamFormats
{
    /// <summary>
    /// Here output buffers are in the StreamFormat for channel display
    /// A double buffering mechanism is required for consistent display.
    /// When a buffer (80 KB) is full, it is given callback for swapping to the GUI.
    /// The GUI owns two buffers, one is displayed and the other is switched 
    /// for subsequent data.
    /// </summary>
    public class DumpRecordsV2Extractor : DumpRecordsV2Processor
    {
        bool freq4;
        UInt32 BufferPointer;
        public IWordMemRW[] DumpBuffers;
        private OnChartBufferComplete BufferSwapper;
        public UInt32 m_PointsPerBuffer;
        private StreamFormatDescriptor m_OutputFormat;
		
        public DumpRecordsV2Extractor(OnChartBufferComplete _sw)
        {
            BufferSwapper = _sw;
            m_OutputFormat = new ChartStreamFormatDescriptorV1(-8192, 8192);
        }
        public StreamFormatDescriptor OutputFormat
        {
            get { return m_OutputFormat; }
        }

        public override RecordFormatDescriptor RecordFormat
        {
            set 
            { 
                base.RecordFormat = value; 
                if(m_Channels == 4)
                {
                    freq4 = true;
                    // In 4-channel mode, two quads make one point across all four channels. 16384
                    // quads therefore give 8192 points per channel.
                    m_PointsPerBuffer = m_DumpBufferSize / 2;	// samples points per channel
                }
                else if(m_Channels == 2)
                {
                    freq4 = false;
                    // In 2-channel mode, each quad holds one point for both channels.
                    m_PointsPerBuffer = m_DumpBufferSize ;	// samples points per channel
                }
						
                // Channel counts other than 2 or 4 leave freq4 and m_PointsPerBuffer unchanged.
                DumpBuffers = new IWordMemRW[m_Channels];
            }
        }

        public override void Flush()
        {
            if(BufferPointer != 0)
            {
                // The GUI callback receives the filled buffers and returns the ones to fill next.
                DumpBuffers = BufferSwapper(DumpBuffers, BufferPointer);
                ResetOutputBuffer();		// offset
            }
        }

        /// <summary>
        /// Tracks which half of a 4-channel point the next quad fills: even quads go to channels 0
        /// and 1, odd quads to channels 2 and 3.
        /// </summary>
        bool EvenQuad = true;
        /// <summary>
        /// Unpacks a Dump record - assuming it parsed correctly.
        /// </summary>
        /// <returns>
        /// true if processing continues successfully, false otherwise
        /// </returns>
        public override bool ProcessRecord( BYRecord _rec)
        {
            bool ret = base.ProcessRecord(_rec);

            if(!ret)
            {
                // After a failed record, buffered data is sent out first, then 200 zero points are
                // written to mark the gap in the display.
                Flush();
                int margin = 4;
                if(!freq4)
                    margin = 2;
                for(int i = 0; i < 200; i ++)
                {
                    for(int j = 0; j < margin; j ++)
                        DumpBuffers[j][BufferPointer] = 0;
                    BufferPointer ++;
                }
                if(freq4)
                    ExtractChannelFromRecord4Ch( _rec );
                else
                    ExtractChannelFromRecord2Ch( _rec );

                if(BufferPointer == m_PointsPerBuffer)	
                    Flush();

                return false;
            }

            if(freq4)
                ExtractChannelFromRecord4Ch( _rec ); 
            else
                ExtractChannelFromRecord2Ch( _rec ); 

            if(BufferPointer == m_PointsPerBuffer)	// assume a full buffer of XX kB is buffered
                Flush();
			
            return true;
        }

        public override void ResetOutputBuffer() 
        { 
            BufferPointer = 0;
            EvenQuad = true;
        }
		
        public override void SetOutputBuffers( IWordMemRW[] _bufs)
        { 
            for(int i = 0; i < _bufs.Length; i ++)
                DumpBuffers[i] = _bufs[i];
        }
		
        /// <summary>
        /// Each channel is a 14-bit two's-complement field. Shifting it into the top of an Int16
        /// and dividing by 4 restores the sign, so 0x3FFF gives -4/4 = -1.
        /// </summary>
        protected static void UnpackDumpQuad4Ch(UInt32 _quad, ref int high, ref int low)
        {
            low = (Int16) ((_quad & 0x3FFF) << 2);
            low = low / 4; // sign extend
            high = (Int16) (((_quad >> 16) & 0x3FFF) << 2);
            high = high / 4; // sign extend
        }

        protected static void UnpackDumpQuad2Ch( UInt32 _quad, ref int high, ref int low)
        {
            // The low channel here is only 12 bits, so it is shifted by 4 and divided by 16; for
            // example, 0xFFF gives -16/16 = -1.
            low = (Int16) ((_quad & 0xFFF) << 4);
            low = low/ 16; // sign extend
            high = (Int16) (((_quad >> 16) & 0x3FFF) << 2);
            high = high / 4; // sign extend						
        }
		
        protected void ExtractChannelFromRecord4Ch( BYRecord _rec )
        {
            // Every record starts on an even quad, so a point never spans two records.
            EvenQuad = true;
            for(UInt32 i = 0; i < _rec.PayLoadFillCount; i ++)
            {
                int q1 = 0, q2 = 0;
                UnpackDumpQuad4Ch( _rec.PayLoad[i], ref q2, ref q1);
                if(EvenQuad)
                {
                    DumpBuffers[0][BufferPointer] = (UInt32) q1;
                    DumpBuffers[1][BufferPointer] = (UInt32) q2;						
                    EvenQuad = false;
                }
                else 
                {
                    DumpBuffers[2][BufferPointer] = (UInt32) q1;
                    DumpBuffers[3][BufferPointer] = (UInt32) q2;
                    EvenQuad = true;
                    BufferPointer ++;
                    // The pointer is checked right after it moves, so a full buffer is
                    // flushed at the exact point it fills and the record continues.
                    if(BufferPointer == m_PointsPerBuffer)	// assume a full buffer of XX kB is buffered
                        Flush();
                }
            }
        }
        protected void ExtractChannelFromRecord2Ch( BYRecord _rec )
        {
            for(UInt32 i = 0; i < _rec.PayLoadFillCount; i ++)
            {
                int q1 = 0, q2 = 0;
                UnpackDumpQuad2Ch( _rec.PayLoad[i], ref q2, ref q1);
                DumpBuffers[0][BufferPointer] = (UInt32) q1;
                DumpBuffers[1][BufferPointer] = (UInt32) q2;
                BufferPointer ++;
                if(BufferPointer == m_PointsPerBuffer)
                    Flush();
            }
        }
    }

    /// <summary>
    /// Here output buffers are in the StreamFormat and already allocated.
    /// A single buffer is allocated, which must be swapped before the 
    /// next round of data processing. 
    /// This version is the most efficient as we are directly reading from 
    /// the ethernet socket to report buffer. 
    /// NRT Processors don't need to drop any data 
    /// SetOutputBuffers() must be called
    /// </summary>
    public class ADCDumpBufferExtractor : DumpRecordsProcessor, IChartBufferExtractor
    {
        public IWordMemRW[] DumpBuffers;
        private OnChartBufferComplete m_BufferSwapper;
        public UInt32 m_PointsPerBuffer;
        private StreamFormatDescriptor m_OutputFormat;

        public OnChartBufferComplete BufferSwapper
        {
            set { m_BufferSwapper = value; }
        }

        public UInt32 PointsPerBuffer
        {
            get { return m_PointsPerBuffer;}
        }
		
        public ADCDumpBufferExtractor():base()
        {
        }
		
        public override StreamFormatDescriptor StreamFormat
        {
            set 
            { 
                base.StreamFormat = value; 
                DumpRecordsV2Extractor extractor = new DumpRecordsV2Extractor( m_BufferSwapper );
                SetProcessor( extractor, m_Id);
                DumpBuffers = new IWordMemRW[m_Channels];
                m_OutputFormat = extractor.OutputFormat;
                // Read back from the registered extractor after SetProcessor, so it reflects that
                // extractor's channel mode.
                m_PointsPerBuffer = ((DumpRecordsV2Extractor)m_RecordProcessors[m_Id]).m_PointsPerBuffer;
            }
        }
        public StreamFormatDescriptor OutputFormat
        { 
            get 
            { return m_OutputFormat;}
        }

        public void SetOutputBuffers(IWordMemRW[] _bufs) 
        { 
            m_RecordProcessors[m_Id].SetOutputBuffers( _bufs );
        }
		
        public void Flush() 
        { 
            m_RecordProcessors[m_Id].Flush();
        }
    }

}
