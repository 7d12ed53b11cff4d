/*
 * Holds the record descriptors of a version 2 stream, keyed by source id, and writes them as a
 * count followed by each short key and that descriptor's own data. Reading reverses this: for each
 * entry it peeks at a type name string, rewinds, builds an empty descriptor of that type and lets
 * it read its own data, then stores it under the key. Clone gives the copy its own table of cloned
 * descriptors.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace melvania.lib.StreamFormats
{
    [Serializable()]
    public class RecordStreamDescriptorV2 : StreamFormatDescriptorBY
    {		
        public Hashtable Records = null;

        public RecordStreamDescriptorV2() : base( StreamType.RecordBasedV2 )
        {
            this.Records = new Hashtable();
        }

        public override object Clone()
        {
            // MemberwiseClone would leave both objects sharing one Hashtable, so the copy gets a
            // new table filled with a clone of each descriptor.
            RecordStreamDescriptorV2 descObj = this.MemberwiseClone() as RecordStreamDescriptorV2;

            descObj.Records = new Hashtable();
            foreach (DictionaryEntry entry in this.Records)
                descObj.Records.Add(entry.Key, ((RecordFormatDescriptor)entry.Value).Clone());
            return descObj;
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(file);
            bw.Write(this.Records.Count);

            foreach (System.Collections.DictionaryEntry de in this.Records)
            {
                // Keys must be boxed shorts; for any other key type, such as a boxed int, this
                // cast throws InvalidCastException.
                bw.Write((short)de.Key);
                RecordFormatDescriptor record = (RecordFormatDescriptor)de.Value;
                record.ToStream(file);
            }
        }

        protected override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);
            System.IO.BinaryReader br = new System.IO.BinaryReader(file);

            int sequenceCount = br.ReadInt32();
            for (int i = 0; i < sequenceCount; i++)
            {
                short pos = br.ReadInt16();
				
                // The type name is read only to choose a class; rewinding to currPos leaves it in
                // place for the record's own FromStream, which starts where its ToStream began
                // writing.
                long currPos = file.Position;
                string descriptorType = br.ReadString();
				
                file.Seek(currPos, System.IO.SeekOrigin.Begin);
                RecordFormatDescriptor record = null;
                switch(descriptorType){
                case "EncoderRecordV2Descriptor" :
                    // The constructor argument is a placeholder; record.FromStream overwrites the
                    // id.
                    record = new EncoderRecordV2Descriptor( 0 );
                    break;
                case "C5RecordV2Descriptor" :
                    record = new C5RecordV2Descriptor( 0 );
                    break;
                case "RecordV2FormatDescriptor" :
                    throw new Exception(String.Format("RecordV2FormatDescriptor is protected"));
                case "DumpRecordDescriptor" :
                    record = new DumpRecordDescriptor( 0 );
                    break;
                case "DumpRecordDescriptorBA83" :
                    record = new DumpRecordDescriptorBA83( 0 );
                    break;
                case "RecordFormatDescriptor" :
                    throw new Exception(String.Format("RecordFormatDescriptor is abstract"));
                case "ConvolutionRecordV2Descriptor" :
                    record = new ConvolutionRecordV2Descriptor( 0 );
                    break;								
                case "CombinedRecordV2Descriptor" :
                    record = new CombinedRecordV2Descriptor( 0 );
                    break;
                default:
                    throw new Exception("FromStream " + descriptorType + " not implemented");
                }

                record.FromStream( file);
                // Hashtable.Add throws when the key is already present, so a duplicate key in the
                // stream stops the read.
                this.Records.Add(pos, record);
			
            }
        }
    }
}
