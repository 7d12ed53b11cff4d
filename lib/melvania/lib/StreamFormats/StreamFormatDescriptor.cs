using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace melvania.lib.StreamFormats
{
	/**
	 * A Base Class for possible stream formats
	 */

	[Serializable]
	public class StreamFormatDescriptorBY : RawStreamFormatDescriptorV1 // RSFDV1 cannot be initialzied, it has no default c tor
	{

		public StreamFormatDescriptorBY(StreamType _type) : base(_type)
		{	
			// Every descriptor of this kind starts with a frame size of 1024.
			m_FrameSize = 1024; // BY Value
		}

		public override void ToStream(Stream file)
		{
			base.ToStream(file);
		}

		protected override void FromStream(Stream file)
		{
			base.FromStream(file);
		}
	} // End of StreamFormatDescriptorBY //


	/**
	 * These is what is used ater the initial configuration. TestFiles vs E200 simulator
	 */
	[Serializable]
	public class RawStreamDescriptorBY : StreamFormatDescriptorBY
	{
		public enum RawStreamType
		{
			TestSequential = 0,
		}
		public RawStreamType m_RawType;

		public RawStreamDescriptorBY() : base(StreamType.RawV2)
		{}

		#region Stream formatter methods
		public override void ToStream(Stream file)
		{
			base.ToStream(file);

			BinaryWriter bw = new BinaryWriter(file);
			// Written as Int32 and read back as UInt32. Both take 4 bytes, so the stream layout
			// stays the same.
			bw.Write((Int32)m_RawType);
		}

		protected override void FromStream(Stream file)
		{
			base.FromStream(file);
			BinaryReader br = new BinaryReader(file);

			m_RawType = (RawStreamType)br.ReadUInt32();
		}
		#endregion 
	} // end of RawStreamDescriptor

	[Serializable]
	public class SequentialTestStreamDescriptorBY : RawStreamDescriptorBY
	{
		public SequentialTestStreamDescriptorBY()
		{m_RawType = RawStreamType.TestSequential;}

		#region Stream formatter methods
		public override void ToStream(Stream file)
		{
			base.ToStream(file);
		}

		protected override void FromStream(Stream file)
		{
			base.FromStream(file);
		}
		#endregion 
	} // end of SequentialTestStreamDescriptor

	[Serializable]
	public abstract class RecordFormatDescriptor : ICloneable
	{
		public enum RecordFormatVersion
		{
			Version1 = 0,
		};

		protected FormatDescriptorVersions m_Version;
		public FormatDescriptorVersions getVersion {get{return m_Version;}}
		// link back to parent, to verify before processing
		protected StreamType m_ParentStreamType;
		public StreamType getParentStreamType {get {return m_ParentStreamType;}}

		#region constructor
		protected RecordFormatDescriptor(FormatDescriptorVersions _ver, StreamType _str)
		{
			m_Version = _ver;
			m_ParentStreamType = _str;
		}
		#endregion 

		#region ICloneable Members
		public virtual object Clone()
		{
			return (this.MemberwiseClone());
		}
		#endregion

		#region Stream formatter methods
		/// <summary>
		/// Writes the short type name, the parent stream type and the version, in that order.
		/// FromStream reads them in the same order.
		/// </summary>
		public virtual void ToStream(Stream file)
		{
			// we use just the leaf node name as strings could get mangled by the versons
			string RecordType = this.GetType().Name;
			// You can use this to create the correct descriptor, sans the assembly or reflection information
			BinaryWriter bw = new BinaryWriter(file);
			bw.Write(RecordType); // the type of the record
			bw.Write((int)m_ParentStreamType);
			bw.Write((int)m_Version); // version of this said stream
		}
		
		public virtual void FromStream(Stream file)
		{
			BinaryReader br = new BinaryReader(file);
			// The type name is read only to advance the stream; it is not compared with this
			// object's type.
			string RecordType = br.ReadString();
			this.m_ParentStreamType = (StreamType)br.ReadInt32();
			this.m_Version = (FormatDescriptorVersions)br.ReadInt32();
		}
		#endregion 
	} // end of RecordFormatDescriptor


} // end of namespace BY.....
