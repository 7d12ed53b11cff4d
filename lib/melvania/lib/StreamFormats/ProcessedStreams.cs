using System;
using System.IO;

namespace melvania.lib.StreamFormats
{
    /// <summary>
    /// Flags that this stream has been processed and is no longer raw
    /// </summary>
    [Serializable()]	
    public class ProcessedStreamFormatDescriptorV1 : StreamFormatDescriptorV1
    {
        public ProcessedStreamFormatDescriptorV1() : base( StreamType.Converted )
        {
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

    /// <summary>
    /// A Chart stream is an Rtrb file that can be displayed directly
    /// The StreamType enumeration must account for any new derived types we created
    /// </summary>
    [Serializable()]	
    public class ChartStreamFormatDescriptorV1 : ProcessedStreamFormatDescriptorV1
    {
        public double m_Min;
        public double m_Max;

        /// <summary>
        /// The extractor passes -8192 and 8192, which covers the signed 14-bit samples it produces.
        /// </summary>
        public ChartStreamFormatDescriptorV1(double _min, double _max)
        {
            m_Min = _min;
            m_Max = _max;
        }

        /// <summary>
        /// The two doubles follow the base header, Min first, and must be read back in that order.
        /// </summary>
        public override void ToStream( System.IO.Stream file)
        {
            base.ToStream(file);
            System.IO.BinaryWriter br = new System.IO.BinaryWriter(file);
            br.Write(m_Min);
            br.Write(m_Max);
        }

        protected override void FromStream( System.IO.Stream file)
        {
            base.FromStream(file);
            System.IO.BinaryReader br = new System.IO.BinaryReader(file);
            m_Min = br.ReadDouble();
            m_Max = br.ReadDouble();
        }
    }
}
