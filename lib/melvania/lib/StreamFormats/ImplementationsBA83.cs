/*
 * Fixes the dump record layout for the BA83 instrument and wraps it in a stream descriptor that
 * holds that single record under its source id. The stream descriptor adds its own id after the
 * base data on writing and reads it back at that same point.
 */
using System;
using System.IO;

namespace melvania.lib.StreamFormats
{
    [Serializable()]
    public class DumpRecordDescriptorBA83 : DumpRecordDescriptor
    {
        public DumpRecordDescriptorBA83(Int16 _Id):base(_Id)
        {
            m_Channels = 4;	// Number of channels per dump block on this instrument
            m_TimeMarkerFactor = 2;
            m_DeviceType = DeviceType.BA83;
            // 0x4000 quads per buffer; with 4 channels, the extractor in DumpRecordsV2Extractor
            // halves this to 8192 points per channel.
            m_DumpBufferSize = 0x4000;
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream( file );
        }

        public override void FromStream( System.IO.Stream file)
        {
            base.FromStream( file );
        }
    }

    [Serializable()]
    public class DumpStreamDescriptorBA83 : RecordStreamDescriptorV2
    {
        protected Int16 m_id;

        public UInt32 Id
        {
            get { return (UInt32)m_id; }
        }
        public DumpStreamDescriptorBA83(Int16 _id)
        {
            m_id = _id;			
            DumpRecordDescriptorBA83 dumpRecord = new DumpRecordDescriptorBA83(_id);
            // The key is a boxed short, which matches the short cast applied to keys in
            // RecordStreamDescriptorV2.ToStream.
            this.Records.Add(dumpRecord.getSourceID, dumpRecord);
        }
        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);

            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);
            // m_id follows all of the base data, so FromStream must read it only after
            // base.FromStream has run.
            br.Write(m_id);
        }

        protected override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);

            System.IO.BinaryReader br = new System.IO.BinaryReader(file);
            m_id = br.ReadInt16();
        }
    }
}
