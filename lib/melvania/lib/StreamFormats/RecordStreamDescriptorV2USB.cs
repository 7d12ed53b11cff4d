/*
 * Adds nothing to the version 2 record stream's binary layout: ToStream and FromStream only defer
 * to the base, and Clone repeats the base copy.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace melvania.lib.StreamFormats
{
    // As of 3 Dec there is no appreciable difference in the serialized output between 5215 and USB reads
    [Serializable()]
    public class RecordStreamDescriptorV2USB : RecordStreamDescriptorV2
    {
        public RecordStreamDescriptorV2USB() : base()
        {
            // The base constructor has already created a table; this replaces it with another
            // empty one.
            this.Records = new Hashtable();
        }

        public override object Clone()
        {
            // MemberwiseClone keeps the runtime type, so the copy is still a
            // RecordStreamDescriptorV2USB even though it is held as the base type.
            RecordStreamDescriptorV2 descObj = this.MemberwiseClone() as RecordStreamDescriptorV2;

            descObj.Records = new Hashtable();
            foreach (DictionaryEntry entry in this.Records)
                descObj.Records.Add(entry.Key, ((RecordFormatDescriptor)entry.Value).Clone());
            return descObj;
        }

        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);
        }

        protected override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);
        }
    }
}
