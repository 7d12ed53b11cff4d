/*
 * Defines the record descriptors of a version 2 record stream and their binary layout.
 * RecordV2FormatDescriptor holds the device type, device version, record type and a source id.
 * Each subclass writes its own fields after the base fields and reads them back in the same order,
 * so ToStream and FromStream must always change together. A subclass constructor builds the id as
 * a node number plus a fixed offset of 64, 128 or 160. The combined and C5 descriptors subtract
 * 0xA0 from the id to get a record type that indexes their lookup tables.
 */
using System;
using System.IO;

namespace melvania.lib.StreamFormats
{
    [Serializable()]
    public class RecordV2FormatDescriptor : RecordFormatDescriptor
    {
        /// <summary>
        /// Defaults to BA83 until FromStream replaces it.
        /// </summary>
        public DeviceType m_DeviceType = DeviceType.BA83;
        public int m_DeviceVersion = 0;	
        /// <summary>
        /// m_RecordType is added here instead of the derived class so that
        /// we can rely on it when the object is serialized - deserialized
        /// the instance of the derived class may not have been instantiated
        /// until after.  
        /// </summary>	
        protected RecordV2Type m_RecordType;
        /// <summary>
        /// Number assigned to the sub-stream within a database. 1, 2, 3, .. etc
        /// </summary>	
        protected short m_Id;		

		
        public DeviceType getDeviceType
        {
            get {return m_DeviceType; }
        }

        public int getDeviceVersion 
        {
            get {return m_DeviceVersion; }
        }

        public RecordV2Type getRecordType
        {
            get {return m_RecordType; }
        }	
        /// <summary>
        /// Number assigned to the sub-stream within a database. 1, 2, 3, .. etc
        /// </summary>
        public short getSourceID 
        {
            get {return m_Id; }
        }

        /// <summary>
        /// Protected, so only subclasses that supply a fixed record type can be built; the base is
        /// given Version1 and RecordBasedV2.
        /// </summary>
        protected RecordV2FormatDescriptor(short _id, RecordV2Type _type) : base(FormatDescriptorVersions.Version1, StreamType.RecordBasedV2)
        {
            m_Id = _id;
            m_RecordType = _type;				
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);        // this writes magic

            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);
            // The enums are written as 32-bit ints and the id as a 16-bit short; FromStream reads
            // these four values back in the same order.
            br.Write((int)m_DeviceType);
            br.Write(m_DeviceVersion);
            br.Write((int)m_RecordType);
            br.Write(m_Id);
        }

        public override void FromStream( System.IO.Stream file)
        {
            base.FromStream( file);

            System.IO.BinaryReader br = new System.IO.BinaryReader(file);
            m_DeviceType = (DeviceType)br.ReadInt32();
            m_DeviceVersion = br.ReadInt32();
            m_RecordType = (RecordV2Type)br.ReadInt32();
            // The stored id replaces the one given to the constructor, so a descriptor built with
            // a placeholder node number takes its real id from the stream.
            m_Id = br.ReadInt16();
        }
    }
	
    [Serializable()]
    public class DumpRecordDescriptor : RecordV2FormatDescriptor
    {
        /// <summary>
        /// Payload quads per time marker step; DumpRecordsV2Processor uses it as the divisor in its
        /// length and time checks.
        /// </summary>
        protected uint m_TimeMarkerFactor;			
        protected int m_Channels;		
        /// <summary>
        /// Number of successive QuadWords per dump buffer
        /// Equivalent to transfer_size/8
        /// </summary>		
        protected int m_DumpBufferSize;

        public UInt32 getTimeMarkerFactor 
        {
            get {return m_TimeMarkerFactor; }
        }
		
        public int getADCChannels
        {
            get {return m_Channels; }
        }
		
        public int getDumpBufferSize 
        {
            get {return m_DumpBufferSize; }
        }
		
        /// <summary>
        /// Leaves the dump fields at zero; subclasses such as the BA83 descriptor fill them in.
        /// </summary>
        public DumpRecordDescriptor(short _Id) : base( _Id, RecordV2Type.Dump )
        {
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);

            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);
            // Written as factor, channels, buffer size, which is the order FromStream reads them.
            br.Write(m_TimeMarkerFactor);
            br.Write(m_Channels);
            br.Write(m_DumpBufferSize);
        }

        public override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);

            System.IO.BinaryReader br = new System.IO.BinaryReader(file);
            m_TimeMarkerFactor = br.ReadUInt32();
            m_Channels = br.ReadInt32();		
            m_DumpBufferSize = br.ReadInt32();
        }
    }

    [Serializable()]
    public class EncoderRecordV2Descriptor : RecordV2FormatDescriptor
    {
        public int m_EncoderNode;
        public uint m_EncoderPulses;

        /// <summary>
        /// The id is the node number plus 64, e.g. node 3 gives id 67; the cast to Int16 applies to
        /// the sum.
        /// </summary>
        public EncoderRecordV2Descriptor(UInt16 _cnv)
            : base( (Int16)(_cnv + 64), RecordV2Type.EncoderData )
        {
                // Only the node is stored here; the pulse count stays zero unless it is set or
                // read from a stream.
                m_EncoderNode = _cnv;
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);

            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);
            br.Write(m_EncoderNode);
            br.Write(m_EncoderPulses);
        }

        public override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);

            System.IO.BinaryReader br = new System.IO.BinaryReader(file);
            m_EncoderNode = br.ReadInt32();
            m_EncoderPulses = br.ReadUInt32();
        }
    }

    [Serializable()]
    public class ConvolutionRecordV2Descriptor : RecordV2FormatDescriptor
    {
        public UInt32 m_WP;
        public UInt32 m_WW;
        protected int m_ADCBoardNumber;
        protected int m_ConvolutionNode;   // Node setting used to configure
        public UInt32 m_ChannelA;
        public UInt32 m_ChannelB;		
	
        /// <summary>
        /// For this descriptor, the marker factor is the m_WW value.
        /// </summary>
        public uint getTimeMarkerFactor 
        {
            get {return m_WW; }
        }
		
        /// <summary>
        /// The id is the node number plus 128, e.g. node 2 gives id 130.
        /// </summary>
        public ConvolutionRecordV2Descriptor(UInt16 _cnv)
            : base( (Int16)(_cnv + 128), RecordV2Type.ConvolutedPhase )
        {
            m_ConvolutionNode = _cnv;
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);

            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);

            // Six fields in this order; FromStream reads them back in the same order.
            br.Write(m_WP);
            br.Write(m_WW);
            br.Write(m_ADCBoardNumber);
            br.Write(m_ConvolutionNode);
            br.Write(m_ChannelA);
            br.Write(m_ChannelB);
        }

        public override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);

            System.IO.BinaryReader br = new System.IO.BinaryReader(file);

            m_WP = br.ReadUInt32();
            m_WW = br.ReadUInt32();
            m_ADCBoardNumber = br.ReadInt32();
            m_ConvolutionNode = br.ReadInt32();
            m_ChannelA = br.ReadUInt32();
            m_ChannelB = br.ReadUInt32();		
        }
    }

    [Serializable()]
    public class CombinedRecordV2Descriptor : RecordV2FormatDescriptor
    {
        public const int EncoderTimeScale = 8; 
        public UInt32 m_WW;
        public UInt32 m_PanEncoderPulses; 
        public UInt32 m_MirrorEncoderPulses; 
        public UInt32 m_FreqMask = 0xFFFFFFFF;
        /// <summary>
        /// Both tables are indexed by RecordType 0 to 4; entry 3 holds a length of 0 and no
        /// frequencies.
        /// </summary>
        private static int[] RLen = {8, 10, 20, 0, 10};
        private static int[] NFr = { 2, 2, 4, 0, 3 };
		
        public uint getTimeMarkerFactor 
        {
            get {return m_WW; }
        }
		
        /// <summary>
        /// The id minus 0xA0 gives back the node number passed to the constructor, e.g. node 2
        /// gives id 162, RecordType 2, RecordLength 20 and MaxNFreq 4; an id outside 160 to 164
        /// indexes past the tables and throws.
        /// </summary>
        public int RecordType 
        {
            get {return m_Id - 0xA0; }
        }
		
        public int RecordLength
        {
            get { return RLen[RecordType]; }
        }

        public int MaxNFreq
        {
            get { return NFr[RecordType]; }
        }
		
        public int NFreq
        {
            get 
            {
                int sum = 0;
                // Counts the set bits of m_FreqMask among its lowest MaxNFreq bits, walking down
                // from the top one: MaxNFreq 4 starts at 8, and mask 0b1010 gives 2; MaxNFreq 0
                // gives 0 without shifting.
                int n = MaxNFreq > 0 ? 1 << (MaxNFreq - 1) : 0;
                while(n != 0){        
                    if((m_FreqMask & n) != 0)sum += 1;
                    n >>= 1;
                }
                return sum;
            }
        }

        public int NEncoder
        {
            get { return 2; }
        }

        public uint NPulses(int n)
        {
            // Any nonzero index selects the pan encoder and 0 selects the mirror encoder, which
            // gives the two encoders that NEncoder reports.
            if (n != 0)
                return m_PanEncoderPulses;
			
            return m_MirrorEncoderPulses;			
        }
		
        public CombinedRecordV2Descriptor(UInt16 _cnv)
            : base( (Int16)(_cnv + 160), RecordV2Type.CombinedRecord )
        {
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);

            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);           
            // Four fields, read back by FromStream in this same order.
            br.Write(m_WW);
            br.Write(m_PanEncoderPulses);
            br.Write(m_MirrorEncoderPulses);
            br.Write(m_FreqMask);
        }
		

        public override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);
            
            System.IO.BinaryReader br = new System.IO.BinaryReader(file);

            m_WW = br.ReadUInt32();
            m_PanEncoderPulses = br.ReadUInt32();
            m_MirrorEncoderPulses = br.ReadUInt32();
            m_FreqMask = br.ReadUInt32();
        }
    }

    [Serializable()]
    public class C5RecordV2Descriptor : RecordV2FormatDescriptor
    {
        /// <summary>
        /// Offset between RecordType and the NCh and NFr tables, so RecordType 5 to 9 maps to index
        /// 0 to 4.
        /// </summary>
        const int ID0 = 5;
        public uint m_WW;
        public uint m_FreqMask = 0xFFFFFFFF;
        public uint getTimeMarkerFactor 
        {
            get { return m_WW; }
        }
		
        /// <summary>
        /// Gives the channel count for the record type, e.g. node 7 gives id 167, RecordType 7,
        /// index 2 and 10 channels, which matches the length of C7ChType.
        /// </summary>
        public int m_NCh 
        {
            get { return NCh[RecordType - ID0]; }
        }
		
        private static int[] NCh = {8, 16, 10, 2, 8};
        private static int[] NFr = { 3,  4,  4, 4, 1 };
		
        //RecordType 0x5 C5 Mirror
        private static int[] C5CprInfo = {152046606, 135266320, 152046606};
        /// <summary>
        /// One entry per channel: C5ChType has 8 entries, as NCh gives for RecordType 5.
        /// </summary>
        private static int[] C5ChType = {0, 2, 2, 1, 0, 2, 2, 1 };

        //RecordType 0x7 C7 Mirror
        private static int[] C7CprInfo = {185601036, 118489104, 152046604};
        private static int[] C7ChType = {0, 2, 2, 2, 1, 0, 2, 2, 2, 1 };

        //RecordType 0x8 C8a
        private static int[] C8aCprInfo = { 0x0A100C0C };
        private static int[] C8aChType = { 0, 0 };

        //RecordType 0x9 C8b
        private static int[] C8bCprInfo = { 118489104, 152046604 };
        private static int[] C8bChType = { 1, 1, 1, 0, 1, 1, 1, 0 };


        public int[] CprInfo
        {
            get
            {
                // Only record types 5, 7, 8 and 9 have tables; type 6 or any other type gets null,
                // as ChType below does too.
                switch (RecordType)
                {
                    case 0x5: return C5CprInfo;
                    case 0x7: return C7CprInfo;
                    case 0x8: return C8aCprInfo;
                    case 0x9: return C8bCprInfo;
                }
                return null;
            }
        }

        public int[] ChType
        {
            get
            {
                switch (RecordType)
                {
                    case 0x5: return C5ChType;
                    case 0x7: return C7ChType;
                    case 0x8: return C8aChType;
                    case 0x9: return C8bChType;
                }
                return null;
            }
        }

        public int RecordType
        {
            get { return m_Id - 0xA0; }
        }
		
        public int MaxNFreq
        {
            get { return NFr[RecordType - ID0]; }
        }
		
        public int NFreq
        {
            get 
            {
                int sum = 0;
                // Same bit count as the combined descriptor but with no zero guard, because NFr
                // holds no zero; e.g. RecordType 5 has MaxNFreq 3, starts at 4, and the default
                // all-ones mask gives 3.
                int n = 1 << (MaxNFreq - 1);
                while(n != 0){        
                    if((m_FreqMask & n) != 0)sum += 1;
                    n >>= 1;
                }
                return sum;
            }
        }

        /// <summary>
        /// Shows the unsigned mask as an int; the casts keep the bits, so an all-ones mask reads as
        /// -1.
        /// </summary>
        public int FreqMask
        {
            set { m_FreqMask = (uint)value; }
            get { return (int)m_FreqMask; }
        }

        /// <summary>
        /// Uses the same +160 offset as the combined descriptor, so RecordType equals the node
        /// number.
        /// </summary>
        public C5RecordV2Descriptor(UInt16 _cnv)
            : base( (Int16)(_cnv + 160), RecordV2Type.C5Record )
        {
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);

            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);
            // Two fields, read back in this order by FromStream.
            br.Write(m_WW);
            br.Write(m_FreqMask);
        }

        public override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);

            System.IO.BinaryReader br = new System.IO.BinaryReader(file);
            m_WW = br.ReadUInt32();
            m_FreqMask = br.ReadUInt32();
        }
    }
}
