/*
 * Reads and writes stream format descriptors and runs processors over buffers of words. A
 * descriptor is stored in one of two ways: by BinaryFormatter, or as an 8-byte magic/version
 * header followed by the class name, the class fields and zero padding to Alignment;
 * FromStreamStatic accepts both. Processors take their framing settings through the StreamFormat
 * setter, which must be called before ProcessBuffer. SequentialAnalyzer checks that data words
 * count upward. AggregateRecordsProcessor uses a RecordV2Extractor to cut header/payload/time-mark
 * records out of each buffer, queues them per source and passes layers of records with matching
 * time marks to a callback.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Collections;

namespace  melvania.lib.StreamFormats
{

	/// <summary>
	/// Holds the stream settings that every processor reads. The StreamFormat setter must run
	/// before ProcessBuffer so that frame size, padding mode and the zero-filler flag come from the
	/// descriptor rather than from the defaults.
	/// </summary>
	public abstract class StreamProcessorBase: IStreamProcessor
	{
		public StreamProcessorBase(   )
		{
			
		}

		public virtual void PrintStatistics ( TextWriter _log)
		{
		}
		public virtual StreamFormatDescriptor StreamFormat 
		{ 
			set
			{
				// Only a Version1_1 RawStreamFormatDescriptorV1 or a subclass of it is accepted.
				// Any other non-null descriptor throws ApplicationException and leaves the
				// previous settings in place.
				if ( value != null 
					&& ( value.getVersion == FormatDescriptorVersions.Version1_1 ) 
					&& ( value is RawStreamFormatDescriptorV1) )
				{
					m_FormatDescriptor =  (RawStreamFormatDescriptorV1 ) value;
					
					//used by all processors
					m_FramePadding= m_FormatDescriptor.getFramePadding;

                    //used by sequntial analyzer
					m_ZeroFillers = m_FormatDescriptor.ZeroFillers;
                    // Replaces the default of 1024 from the field below; EndOfFrameV2 padding
                    // positions are computed modulo this size.
                    m_FrameSize = m_FormatDescriptor.getFrameSize;

                    m_StreamType = m_FormatDescriptor.getStreamType;
				}
				else
					throw new ApplicationException ( string.Format("Incompatible StreamFormatDescription version: {0} type: {1}", value.getVersion, value.GetType() ) );
			}
		}

		/// <summary>
		/// The byte dump copy and updates only a _count amount of words
		/// The als stream processors collect _count word statistics separately for the whole buffer
		/// and incremet the m_Read by bytes written
		/// </summary>
		/// <param name="_buf"></param>
		/// <param name="_count"></param>
		/// <returns></returns>
		public abstract bool ProcessBuffer ( IWordMem _buf, uint _count );

		/// <summary>
		/// Used until StreamFormat is set; padding checks take indices modulo this value, so it
		/// must be nonzero when a padding mode is active.
		/// </summary>
		protected int m_FrameSize = 1024;
		/// <summary>
		/// descriptor of the stream source as it was set 
		/// </summary>
		public RawStreamFormatDescriptorV1 m_FormatDescriptor;

		protected FramePaddingType m_FramePadding;
		protected StreamType m_StreamType;
		protected int PaddingCount;

		/// <summary>
		/// Perform zero checks, otherwise skip the word with zeros
		/// </summary>
		protected bool m_ZeroFillers;

		public virtual void Reset()
		{
		}
	}//StreamProcessorBase


[Serializable]
		public class FormatDescriptorVersion: System.ICloneable
		{
			/// <summary>
			/// Written as the first Int32 of a hand-written descriptor; readers use it to tell that
			/// layout from a BinaryFormatter payload, which does not start with it.
			/// </summary>
			const int MagicNumber = 0x4D564446;

			protected FormatDescriptorVersions m_Version;
			public FormatDescriptorVersions getVersion
		{
			get
			{
				return m_Version;
			}
		}
			public FormatDescriptorVersion ( FormatDescriptorVersions _ver )
			{
				m_Version = _ver;
			}

			public virtual Object Clone()
			{
				return this.MemberwiseClone();
			}

			/// <summary>
			/// Limits what BinaryFormatter may instantiate to types from this assembly by name,
			/// plus Hashtable and ArrayList from elsewhere. Every other type, and any name this
			/// assembly cannot resolve, throws SerializationException.
			/// </summary>
			private sealed class DescriptorBinder : SerializationBinder
			{
				public override Type BindToType(string assemblyName, string typeName)
				{
					Assembly own = typeof(FormatDescriptorVersion).Assembly;
					if (new AssemblyName(assemblyName).Name == own.GetName().Name)
					{
						Type t = own.GetType(typeName);
						if (t != null) return t;
					}
					else if (typeName == typeof(Hashtable).FullName) return typeof(Hashtable);
					else if (typeName == typeof(ArrayList).FullName) return typeof(ArrayList);
					throw new SerializationException("Unexpected type in format descriptor: " + typeName);
				}
			}
			/// <summary>
			/// Reads the BinaryFormatter layout: a FormatDescriptorVersion object followed by the
			/// descriptor object itself. The two versions must agree, and only Version1_1 is
			/// supported. Afterwards the stream is advanced to the next multiple of the
			/// descriptor's Alignment, so the data that follows starts aligned.
			/// </summary>
			public static  StreamFormatDescriptor Deserialize  ( Stream _file)
		{
			IFormatter f = new BinaryFormatter();
			f.Binder = new DescriptorBinder();

			StreamFormatDescriptor  fdata = null;

			FormatDescriptorVersion fdv = (FormatDescriptorVersion) f.Deserialize(_file);


			switch  (  fdv.getVersion)
			{
				case FormatDescriptorVersions.Version1_1:
				{
					fdata = (StreamFormatDescriptor)  f.Deserialize(_file);
					if ( fdata.getVersion == fdv.getVersion)
					{
						long pos = _file.Position;
						// Example: position 10 with Alignment 4 gives d = 2, so 2 bytes are read
						// and discarded, leaving the stream at 12.
						int d = (int) (pos%fdata.Alignment);
						if ( d != 0 )
						{
							byte [] data = new byte [ fdata.Alignment- d ];
							_file.Read(data,0,fdata.Alignment- d );
						}
						return fdata;
					}
					else
						throw new System.ApplicationException (string.Format ("***Format descriptor deserialization failed: Version and Descriptor versions mismatch version {0} {1}", fdv.getVersion, fdata.getVersion ));
                    
				}
				default: 
                    {
                        throw new System.ApplicationException ( string.Format ("***Format descriptor deserialization failed: Unsupported version {0} ", fdv.getVersion )); 
			
                    }
            }
		}//Deserialize


			public static  StreamFormatDescriptor Deserialize  ( byte [] _fd)
		{
			// Wraps the caller's array in a read-only stream and takes the same path as the stream
			// overload.
			System.IO.Stream stream = new MemoryStream(_fd,false);
			return FormatDescriptorVersion.Deserialize(stream);
		}

			/// <summary>
			/// Reads the 8-byte header written by VersionToStream and throws if the first Int32 is
			/// not MagicNumber.
			/// </summary>
			public FormatDescriptorVersion ( Stream _file )
			{
				BinaryReader ofl = new BinaryReader( _file );
				Int32 magic = ofl.ReadInt32();

				if ( magic != MagicNumber )
					throw new System.Exception("invalid MagicNumber");

				FormatDescriptorVersions vers = ( FormatDescriptorVersions) ofl.ReadInt32();
				m_Version = vers;
			}

	
		/// <summary>
		/// Writes the 8-byte header: MagicNumber, then the version, both as little-endian Int32
		/// through BinaryWriter. The writer is not disposed, so the stream stays open for the rest
		/// of the descriptor.
		/// </summary>
		public void VersionToStream(Stream _file)
		{
			BinaryWriter ofl = new BinaryWriter( _file );
			//Puts the MagicNumber
			ofl.Write(MagicNumber);
			//Puts the version info
			ofl.Write((Int32) m_Version);
		}

			/// <summary>
			/// The static constructor
			/// </summary>
			/// <param name="_file"></param>
			/// <returns></returns>
			public static   FormatDescriptorVersion  VersionFromSteam ( Stream _file )
			{
				// Saved so the stream can be rewound when the header is absent.
				long position = _file.Position;
				BinaryReader ofl = new BinaryReader( _file );
				Int32 magic = ofl.ReadInt32();
				
				if ( magic!= MagicNumber )
				{
					// The descriptor was put without the version number
					// position the stream where it started and use a normal deserialization
					_file.Seek(position,SeekOrigin.Begin); 
					// In this case the result is a complete StreamFormatDescriptor, which
					// FromStreamStatic returns as it is.
					return FormatDescriptorVersion.Deserialize(_file);
				}
				
				FormatDescriptorVersions  vers  = (FormatDescriptorVersions ) ofl.ReadInt32();
				// Only the 8 header bytes have been consumed; the caller reads the rest of the
				// descriptor from the current position.
				return new FormatDescriptorVersion (vers);
			}

		}//FormatDescriptorVersion

/// <summary>
/// Base for hand-written descriptors. Serialize runs the subclass ToStream and then pads with zero
/// bytes up to Alignment, which is the layout FromStreamStatic reads back.
/// </summary>
[Serializable]
	public abstract class StreamFormatDescriptor: FormatDescriptorVersion
	{
		public StreamFormatDescriptor( FormatDescriptorVersions _ver ): base ( _ver )
		{
		}
		public byte [] Serialize()
		{
			MemoryStream mem = new MemoryStream() ;
			Serialize( mem);
			// GetBuffer returns the stream's internal array, so its length can exceed the bytes
			// written; the extra bytes are zero.
			byte [] bb = mem.GetBuffer();
			return bb;
		}
		public void Serialize(Stream _file)
		{
			ToStream(_file);
			WriteAlinment(_file);
		}
		/// <summary>
		/// To be overriden by derived classes
		/// </summary>
		/// <param name="file"></param>
		public abstract   void ToStream ( Stream file );


		
		/// <summary>
		/// Pads with zero bytes up to the next multiple of Alignment. Example: position 13 with
		/// Alignment 4 gives d = 1, so 3 zeros are written and the stream ends at 16. Alignment
		/// must be nonzero.
		/// </summary>
		protected void   WriteAlinment ( Stream _file)
		{
			long pos = _file.Position;
			int d = (int) (pos%Alignment);
			if ( d!= 0 )
			{
				byte [] data = new byte [ Alignment - d ];
				_file.Write(data,0,Alignment-  d);
			}

		}
		/// <summary>
		/// Begins every ToStream with the magic/version header, using this descriptor's version.
		/// </summary>
		protected void WriteVersion(Stream _file)
		{
			FormatDescriptorVersion  fv = new FormatDescriptorVersion (getVersion);
			fv.VersionToStream(_file);
		}

		/// <summary>
		/// IO stream alignment
		/// </summary>
		public int Alignment = 4;
	}//StreamFormatDescriptor

[Serializable]
	public class StreamFormatDescriptorV1: StreamFormatDescriptor
	{
		protected StreamType m_StreamType;
		public StreamType getStreamType
		{
			get
			{
				return m_StreamType;
			}
		}

		public  StreamFormatDescriptorV1 ( StreamType _type): base ( FormatDescriptorVersions.Version1_1 )
		{
			m_StreamType = _type;
		}

		/// <summary>
		/// Layout: the header, then the runtime class name as a length-prefixed string, then stream
		/// type and Alignment as Int32. Subclasses append their own fields after calling this, and
		/// FromStreamStatic uses the class name to pick which type to construct.
		/// </summary>
		public override  void ToStream ( Stream file )
		{
			WriteVersion(file);
			string typo = this.GetType().Name;
			BinaryWriter ofl = new BinaryWriter( file);
			ofl.Write(typo);
			ofl.Write((int) m_StreamType );
			ofl.Write((int) Alignment );
		}
		
		/// <summary>
		/// Reads only what follows the class name, because FromStreamStatic has already consumed
		/// the header and the name. Overrides must read in the same order their ToStream wrote.
		/// </summary>
		protected virtual void FromStream ( Stream file )
		{
			BinaryReader fil = new BinaryReader ( file );
			m_StreamType = (StreamType) fil.ReadInt32();
			this.Alignment =  fil.ReadInt32();
		}

		/// <summary>
		/// static constructor
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		static public StreamFormatDescriptor FromStreamStatic ( Stream file)
		{
            
			// Returns a BinaryFormatter-built descriptor directly; if the magic header was found
			// instead, reading continues with the hand-written layout below.
			FormatDescriptorVersion v =  FormatDescriptorVersion.VersionFromSteam(file);


			if ( v is StreamFormatDescriptor)
			{
				return v as StreamFormatDescriptor;
			}
 

			BinaryReader bin = new BinaryReader ( file);
			// Matches the GetType().Name that ToStream wrote; a new descriptor class needs its own
			// case here, or reading it throws.
			string name = bin.ReadString();

			StreamFormatDescriptorV1 d = null;
			switch ( name ) 
			{
				// The constructor arguments are placeholders. For StreamFormatDescriptorV1 and
				// RawStreamFormatDescriptorV1, FromStream then overwrites the stream type and
				// Alignment from the stream.
				case "StreamFormatDescriptorV1":
					d = new StreamFormatDescriptorV1 (StreamType.Converted );
					break;
				case  "RecordStreamDescriptorV2USB":
					d = new RecordStreamDescriptorV2USB ( );
					break;
				case  "ChartStreamFormatDescriptorV1":
					d = new ChartStreamFormatDescriptorV1( 0d, 100d );
					break;
				case "ProcessedStreamFormatDescriptorV1":
					d = new ProcessedStreamFormatDescriptorV1( );
					break;
				case "RecordStreamDescriptorV2":
					d = new RecordStreamDescriptorV2( ); 
					break;
				case "StreamFormatDescriptorBY":
					d = new StreamFormatDescriptorBY ( StreamType.RecordBasedV2 );
					break;
				case  "RawStreamFormatDescriptorV1":
					d = new RawStreamFormatDescriptorV1( StreamType.RecordBasedV2 );
					break;
				case "RawStreamDescriptorBY":
					d = new RawStreamDescriptorBY ( );
					break;

				case "SequentialTestStreamDescriptorBY":
					d = new SequentialTestStreamDescriptorBY ( );
					break;

				case "DumpStreamDescriptorBA83":
					d = new DumpStreamDescriptorBA83 ( 0 );
					break;
				default: throw new System.Exception ( "Unsupported StreamFormatDescriptor: " + name);
			}//switch(name)

			// Virtual call, so a subclass override reads its own fields after the base fields.
			d.FromStream( file );
			// Skips the zero padding that WriteAlinment added, using the same arithmetic.
			long pos = file.Position;
			int rem = (int) ( pos % d.Alignment );
			if ( rem != 0 )
			{
				byte [] data = new byte [ d.Alignment- rem ];
				file.Read(data,0,d.Alignment- rem );
			}
			return d;
		}//FromStreamStatic
	}//StreamFormatDescriptorV1

/// <summary>
/// Adds the framing settings that StreamProcessorBase copies: the zero-filler flag, the padding
/// type and the frame size.
/// </summary>
[Serializable]
	public class RawStreamFormatDescriptorV1: StreamFormatDescriptorV1
	{
		//Padding 
		public const int   FramePaddingCountV2  = 4;
		
		/// <summary>
		/// For sequntial test stream set to false as word can be zero there
		/// </summary>
		protected bool m_ZeroFillers = true;

		public bool ZeroFillers
		{
			get
			{
				return m_ZeroFillers;
			}
			set
			{
				m_ZeroFillers = value;
			}
		}

		//Frame padding params
		protected FramePaddingType m_FramePadding;

		public FramePaddingType getFramePadding
		{
			get
			{
				return m_FramePadding;
			}
		}

		public FramePaddingType FramePadding
		{
			get
			{
				return m_FramePadding;
			}
			set
			{
				m_FramePadding = value;
			}
		}
		/// <summary>
		/// frame size
		/// </summary>
		public int m_FrameSize;

		public int getFrameSize
		{
			get
			{
				return m_FrameSize;
			}
		}

		public RawStreamFormatDescriptorV1( StreamType _type): base ( _type )
		{
		}

		/// <summary>
		/// Appends to the base layout a 1-byte bool, the padding type as Int32 and the frame size
		/// as Int32; FromStream reads them back in the same order.
		/// </summary>
		public override void ToStream ( Stream file )
		{
			base.ToStream ( file );
			BinaryWriter fb = new BinaryWriter(file);
			fb.Write ( m_ZeroFillers);
			fb.Write ( (int) m_FramePadding);
			fb.Write ( m_FrameSize);
		}
	 
		protected override void FromStream ( Stream file )
		{
			base.FromStream ( file );
			BinaryReader fb = new BinaryReader(file);
			m_ZeroFillers = fb.ReadBoolean();
			m_FramePadding = (FramePaddingType) fb.ReadInt32();
			m_FrameSize = fb.ReadInt32();
		}
	}//RawStreamFormatDescriptorV1

	/// <summary>
	/// Checks that the stream's data words form a counter rising by one from word to word across
	/// buffers, skipping frame padding, and records where that counter breaks.
	/// </summary>
	public class SequentialAnalyzer: StreamProcessorBase
	{
		/// <summary>
		/// To count successful frames
		/// </summary>
		public UInt32 frames;


		/// <summary>
		/// Scan interval of homogenous quadlets
		/// </summary>

		private const int _checkSize = 16;
		private int [] _check = new int [ _checkSize ];
		/// <summary>
		/// Only element 1 is used. In FrameStartV1 mode, the second word of each frame must equal
		/// it once its upper 16 bits are forced to ones.
		/// </summary>
		private uint [] _ZentevikPadding = new uint[]{ 0x0c00f001, 0xffff0080 };

		/// <summary>
		/// total number os words accepted
		/// </summary>
		public UInt64 m_read;

		public UInt32 lastSequence;
		public bool sequenceStarted;
		public UInt32 errcounter;
		public UInt32 lost;
		public int maxBreak;
        public UInt64 ZeroQuadCounter;

		//Events
		public event EventHandler BufferProcessed;

		public override StreamFormatDescriptor StreamFormat 
		{ 
			set
			{
				base.StreamFormat = value;
			}
		}



		/// <summary>
		/// Holds one row per logged break, up to 99 rows: the position, the value found, the value
		/// expected and the signed delta.
		/// </summary>
		public long [,]   Breaks = new long[100,4];

		//Notifies subscribers of the new buffer
		protected void OnBufferProcessed ()
		{
			if ( BufferProcessed != null )
				BufferProcessed(this,EventArgs.Empty );
		}


		
		public  SequentialAnalyzer()
		{
		}

		public  override  void Reset()
		{
			base.Reset();
			frames = 0;
			m_read =  0 ;
			lastSequence = 0 ;
			sequenceStarted = false;
			errcounter = 0;
			maxBreak = 0;
			Breaks = new long[100,4];

			ZeroQuadCounter = 0;
		}


		


		 public override bool ProcessBuffer ( IWordMem buf, UInt32 _count )
		{
			// Counts calls, not frames of m_FrameSize words.
			this.frames ++;
			int read = (int)_count;

			// Added before the loop, so the positions stored by LogError are based on a total that
			// already includes this buffer.
			this.m_read += _count;

			//Check the buffer and if it breaks the current cycle print it in the log file
			for ( int q = 0; q < read; q++ )
			{
				// With EndOfFrameV2, the last FramePaddingCountV2 words of each frame are skipped.
				// For frame size 1024 those are indices 1020 to 1023, 2044 to 2047 and so on,
				// counted from the start of this buffer.
				if ( m_FramePadding == FramePaddingType.EndOfFrameV2 && ( q % m_FrameSize >=  m_FrameSize- RawStreamFormatDescriptorV1.FramePaddingCountV2 ) )
				{ } //ignore the padded
                else if ( m_FramePadding == FramePaddingType.FrameStartV1 && ( q % m_FrameSize < 2) )
                {
                    // Word 0 of each frame is ignored; word 1 is checked against the expected
                    // padding pattern.
                    if  ( q % m_FrameSize == 1 )
                        if  ( (buf[q] | 0xffff0000 )  != _ZentevikPadding[1] )
                            LogError ( q, buf) ; 
                }
                else
                {
                    if (buf[q] == 0 )
                    {
                        // With ZeroFillers set, a zero is treated as a filler and skipped.
                        // Otherwise it is logged and then still goes through the sequence checks
                        // below.
                        if ( m_ZeroFillers ) continue;
                        else 
                        { 
                            this.LogError(q,buf);
                            ZeroQuadCounter ++;
                        }
                    }
                    // The first nonzero word seeds the expected sequence.
                    if ( !this.sequenceStarted )
                    {
                        if(  buf[q] != 0  )
                        {
                            this.sequenceStarted = true;
                            this.lastSequence = buf[q];
                        }
                    }
                    else if( lastSequence   == unchecked((uint)-1) )
                    {
                        // After 0xFFFFFFFF the counter must wrap to zero. A zero reaches this
                        // branch only when ZeroFillers is false, since zeros are otherwise skipped
                        // above.
                        if ( buf[q] == 0 )  this.lastSequence = buf[q];
                        else this.LogError( q, buf );
                    }
                    else if(buf[q] == 0 )
                    {
                        // A zero inside a started sequence counts as an error without moving
                        // lastSequence.
                        this.errcounter++;
                    }
                    else if ( this.lastSequence+ 1 != buf[q])
                    {
                        // LogError resynchronises lastSequence to this word, so one jump is
                        // counted once rather than on every word after it.
                        this.LogError( q, buf );
                    }
                    else this.lastSequence++;
                }
			}

			this.OnBufferProcessed();
            // errcounter accumulates over calls, so once any break is seen, every later call
            // returns false.
            return  errcounter == 0;
		}


		/// <summary>
		/// Records a break and resynchronises lastSequence to the word that was found.
		/// </summary>
		protected void LogError( int i , IWordMem buf)
		{
			this.errcounter++;
			uint current = buf[i];

			// Signed gap from the expected value. Example: lastSequence 10 and current 15 give 15
			// - 10 - 1 = 4, so 4 words count as lost; current 5 gives -6, which adds 6.
			int _delta =  (int) current - (int)this.lastSequence - 1  ;
			// Math.Abs throws on Int32.MinValue, so that one value is mapped to Int32.MaxValue.
			int delta = _delta == Int32.MinValue ? Int32.MaxValue : Math.Abs(_delta);

			this.maxBreak = Math.Max( delta,Math.Abs(this.maxBreak));

			this.lost += (uint) delta;

			//check the current defer from the expected
			if ( this.errcounter < 100 )
			{
				// Rows are filled only while errcounter is below 100, so row errcounter-1 always
				// stays within the 100-row array.
				this.Breaks[this.errcounter-1,0] = (long) this.m_read + i;
				this.Breaks[this.errcounter-1,1] = current;
				this.Breaks[this.errcounter-1,2] = this.lastSequence+1;
				this.Breaks[this.errcounter-1,3] = _delta;
			}
			this.lastSequence = current;
		}

		public  override void PrintStatistics ( TextWriter _log)
		{
			_log.WriteLine ( string.Format("\tSequentialAnalyzer: Total data {0} sequence breaks {1} zeroQuads: {2} Max break {3} Lost {4} last {5}",
										this.m_read, this.errcounter,this.ZeroQuadCounter,  this.maxBreak, this.lost, this.lastSequence ));

			if ( this.errcounter != 0)
				for ( int i =0; i < Math.Min ( this.errcounter, 10);i++ )
				{
					// Prints at most the first 10 recorded breaks; Delta/128 is integer division
					// on the stored long.
					_log.WriteLine( "Addr: {0:X} Encountered {1:X} Expected  {2:X} Delta {3} Delta/128 {4}" ,this.Breaks [i,0], this.Breaks [i,1] , this.Breaks [i,2],this.Breaks [i,3],this.Breaks[i,3]/128 );
				}
			_log.Flush();
		}
	}//SequentialAnalyzer

/// BY // BY // BY // BY // BY // BY // BY // BY // BY // BY // BY // BY // BY // BY // BY // BY // BY 

	public class BYRecord
	{
		//The record PayLoad 
		uint [] m_PayLoad;
		/// <summary>
		/// Fixed at 125 words: the largest FullLength the 7-bit field allows is 127, and two of
		/// those words are the header and the time mark, leaving 125 for payload.
		/// </summary>
		public uint [] PayLoad { get { return m_PayLoad;} }

		/// State variables
		public RecordState state;

		/// Line Variables
		public uint Header;
		public uint TimeMark;

		/// <summary>
		/// Number of payload words stored so far; ExtractRecord stops filling at FullLength - 2.
		/// </summary>
		public uint PayLoadFillCount;
		/// <summary>
		/// Header->FullLength takes 7 bits 0x7f
		/// </summary>
		public uint FullLength;
		public uint RecordNumber;
		public uint SourceID;

		public BYRecord( )
		{
			m_PayLoad = new uint [125];
		}
		/// <summary>
		/// Clears the header fields and the state but not the payload array, whose old words are
		/// overwritten as PayLoadFillCount advances.
		/// </summary>
		public void Reset ()
		{
			Header = 0;
			TimeMark = 0;
			PayLoadFillCount = 0;
			FullLength = 0;
			RecordNumber = 0;
			SourceID = 0;
			state= RecordState.Unitialized;
		}
		/// <summary>
		/// Copies from this record into _by, including all 125 payload words regardless of
		/// PayLoadFillCount.
		/// </summary>
		public void Copy ( BYRecord _by )
		{
			_by.Header = Header;
			_by.TimeMark = TimeMark;
			_by.PayLoadFillCount = PayLoadFillCount;
			_by.FullLength = FullLength;
			_by.RecordNumber = RecordNumber;
			_by.SourceID = SourceID;
			_by.state = state;

			for (int i=0;i < 125; i++)
				_by.PayLoad[i] = PayLoad[i];
		}
	}//BYRecord

			
	/// <summary>
	/// Parses records out of a word buffer one at a time through ExtractRecord. A partly read
	/// record is kept in the BYRecord passed in, so parsing can resume in the next buffer, and
	/// format errors are tallied in Counters.
	/// </summary>
	public class RecordV2Extractor : StreamProcessorBase
	{
		/// <summary>
		/// after the 1-st header/timemark firts is found
		/// </summary>
		public bool SequenceStarted;


		/// <summary>
		/// Indexed by RecordV2Counters values; these totals accumulate across calls.
		/// </summary>
		public  long [] Counters = new long [(int) RecordV2Counters.MaxCounters ];

		//Tracking the breaks in sequenc of recorgs
		public bool FirstRecord = true;
		/// <summary>
		/// To track sequencing - used separately for verification
		/// </summary>
		public uint prevRecordNumber;

		public ArrayList m_errors = new ArrayList();
		
		public RecordV2Extractor() : base()
		{
		}

		/// <summary>
		/// Does no work and returns false; records are read with ExtractRecord instead.
		/// </summary>
		public override bool ProcessBuffer ( IWordMem buf, UInt32 _count )
		{
			return false;
		}
		/// <summary>
		/// Advances ind toward _count. A header word has bit 31 set and holds the full length in
		/// bits 24–30, the source in bits 16–23 and the record number in bits 0–15. FullLength - 2
		/// payload words and a time mark follow. Example: 0x85120003 gives length 5, source 0x12
		/// and number 3, so three payload words come before the time mark.
		/// </summary>
		public void ExtractRecord  ( IWordMem buf, ref uint ind, BYRecord rec, uint _count)
		{

			uint ioffset = 0 ;
			uint startind = ind;

			while ( ind < _count )
			{
				//
				// Take care of the Padding if it is here
				if ( m_FramePadding == FramePaddingType.EndOfFrameV2 &&  ( ind % m_FrameSize >= m_FrameSize- RawStreamFormatDescriptorV1.FramePaddingCountV2 ) )
				{
					// Frame padding, positioned relative to the start of buf, is skipped; nonzero
					// padding words are only counted.
					if ( buf[ind] != 0  )  Counters [(int)RecordV2Counters.NonZeroPadding]  = Counters [(int)RecordV2Counters.NonZeroPadding] +1 ;
					ind++;
					continue;
				}
				//
				// Newer data stream contains filler zero quads which are counted
				if ( buf[ind] == 0 )
				{
					// Zero words are only counted here; the zero still flows on below as a filler
					// or as payload.
					Counters [(int)RecordV2Counters.ZeroQuadCounter]  = Counters [(int)RecordV2Counters.ZeroQuadCounter] +1 ;
				}

				ioffset = 0 ;
				uint status = buf[ind];
				//match the record header
				if ( status != 0 )
				{
					// Bit 31 marks a header, so a payload word with bit 31 set is read as a new
					// header.
					ioffset =  status & 0x80000000;
				}
				if ( ioffset != 0 )
				{ 
					if ( rec.state == RecordState.Unitialized )
					{
						SequenceStarted = true;

						rec.state = RecordState.HeaderCandidateFound;

						rec.Header = buf[ind];
						rec.SourceID = (( rec.Header >> 16 ) & 0xFF);
						rec.RecordNumber = rec.Header & 0xFFFF;
						rec.PayLoadFillCount = 0 ;
						rec.FullLength = (( rec.Header >> 24 ) & 0x7F);

						// A length of 2 or less leaves no room for payload plus a time mark, so
						// the header is dropped and scanning continues.
						if ( rec.FullLength <=2 ) 
						{ 
							Counters [(int)RecordV2Counters.ErrorHeaderLength]  = Counters [(int)RecordV2Counters.ErrorHeaderLength] +1 ;
							rec.state = RecordState.Unitialized;
							
							m_errors.Add ( string.Format ( "VerifyRecords: FormatError at {0} ", ind) );
						}
						ind++;

						continue;
					}
					else
					{
						//incomplete, broken record
						rec.state = RecordState.Unitialized;
						// A header arrived before the current record finished. The partial record
						// is dropped, and because ind is not advanced, the same word is parsed
						// again as a fresh header.
						Counters [(int)RecordV2Counters.ErrorPayLoadSign]  = Counters [(int)RecordV2Counters.ErrorPayLoadSign] +1 ;

						//iterate with a new state
						continue;

					}
				}



				if ( rec.state == RecordState.Unitialized )
				{
					
					// Words outside any record are counted as fillers, split by whether a header
					// has been seen yet.
					if ( SequenceStarted ) 
						Counters [(int)RecordV2Counters.InterRecordFillers]  = Counters [(int)RecordV2Counters.InterRecordFillers] +1 ;
					else 
						Counters [(int)RecordV2Counters.PreSequenceFillers]  = Counters [(int)RecordV2Counters.PreSequenceFillers] +1 ;

					ind++; //skip all but headers
				}
				else 
				{
					if ( rec.state == RecordState.HeaderCandidateFound )
					{
						if ( rec.PayLoadFillCount < ( rec.FullLength-2 ) )
						{
							rec.PayLoad [rec.PayLoadFillCount++] = buf[ind];
							ind++;
							continue;
						}
						else
						{
							// The word after the payload is the time mark; a zero value is
							// counted, but the record still completes.
							rec.TimeMark = buf[ind];

							if ( rec.TimeMark == 0) Counters [(int)RecordV2Counters.ErrorZeroTimeMarker]  = Counters [(int)RecordV2Counters.ErrorZeroTimeMarker] +1 ;

							rec.state = RecordState.RecordComplete;
							ind++;

							//Framing Statistics can be done separately from RawRecord extraction
							Counters [(int)RecordV2Counters.TotalRecords]  = Counters [(int)RecordV2Counters.TotalRecords] +1 ;
							Counters [(int)RecordV2Counters.TotalRecordsSize]  = Counters [(int)RecordV2Counters.TotalRecordsSize] +rec.FullLength ;

							/// 4 tracking the sequence of records
							if ( !this.FirstRecord )
								if ( ( this.prevRecordNumber == 0xFFFF && rec.RecordNumber != 0 ) || 
									( this.prevRecordNumber != 0xFFFF && rec.RecordNumber != (this.prevRecordNumber + 1 ) ) )
									Counters [(int)RecordV2Counters.ErrorSequenceBreaks]  = Counters [(int)RecordV2Counters.ErrorSequenceBreaks] +1 ;
							// Record numbers are 16-bit: after 0xFFFF the next must be 0,
							// otherwise it must be previous + 1, or ErrorSequenceBreaks grows. The
							// first record only sets the reference.
							this.prevRecordNumber = rec.RecordNumber;
							FirstRecord = false;
							break;

						}//rest of the line(s)
					}
					else
					{
						//Must not get here !!!-- force an invalid record
						ind++;
						// Reached when rec arrives already complete; words are skipped until a
						// header resets the state through the branch above.
						continue;
					}
				}
			}//ind < _count
			// Counts every word consumed in this call, padding and fillers included.
			Counters [(int)RecordV2Counters.TotalDataProcessed]  = Counters [(int)RecordV2Counters.TotalDataProcessed] + ( ind - startind);
	
		}//ExtractRecords()
		
		/// <summary>
		/// Prints each counter under the RecordV2Counters name of its index.
		/// </summary>
		public  override void PrintStatistics ( TextWriter _log)
		{
			_log.WriteLine("\tRecordsV2Extractor Statistics:");
			for ( int i = 0; i < (int) RecordV2Counters.MaxCounters ; i++ )
			{
				_log.WriteLine("\t\tCounter[{0}] = {1}", ((RecordV2Counters)i).ToString(),
					Counters[i]);
			}
			_log.Flush();
		}
	}//RecordsV2Extractor()

	/// <summary>
	/// Shared setup for processors fed by RecordStreamDescriptorV2 streams: it builds a private
	/// RecordV2Extractor and a map from 8-bit source ID to a dense queue index.
	/// </summary>
	public abstract class AggregateProcessor: StreamProcessorBase
	{
		public const short  m_BaseConvID = 0x80;
		public const short  m_BaseEncID = 0x40;
		public RecordStreamDescriptorV2 m_Descriptor;
		public int  NumberOfSources { get { return  NConv + NEnc ; } }
		public int NConv ;
		public int NEnc ;
		public int [] DeviceIDMap;

		protected RecordV2Extractor m_Extractor;

		protected uint ind;
		protected  BYRecord m_Record;

		public AggregateProcessor()
		{
		}


		public override StreamFormatDescriptor StreamFormat 
		{ 
			set
			{
				// Order matters. The base setter checks the version and copies the framing
				// settings, then every record descriptor is checked, and only then does the
				// extractor receive the same descriptor.
				base.StreamFormat = value;
				VerifyRecordDescriptors ( value );
				this.m_Descriptor = ( RecordStreamDescriptorV2 ) value;
				this.m_Extractor = new RecordV2Extractor();
				m_Extractor.StreamFormat = value;

				NConv = NEnc = 0;
				this.DeviceIDMap = new int [256];
				int i;
				// -1 marks IDs that have no descriptor; records from those sources are rejected
				// later.
				for (i=0;i<256;i++) this.DeviceIDMap[i] = -1; //mark disabled sources
                
				foreach ( DictionaryEntry r in ( ( RecordStreamDescriptorV2)value ).Records)
				{
					if ( r.Value is ConvolutionRecordV2Descriptor) 
					{
						ConvolutionRecordV2Descriptor cc = r.Value as ConvolutionRecordV2Descriptor;
						//mark the enabled sources
						this.DeviceIDMap[cc.getSourceID] = 0;
						NConv ++;
					}
					else if ( r.Value is EncoderRecordV2Descriptor)
					{
						EncoderRecordV2Descriptor cc = r.Value as EncoderRecordV2Descriptor;
						//mark the enabled sources
						this.DeviceIDMap[cc.getSourceID] = 0;
						NEnc++;
					}
				}
				// Dense indices are assigned by scanning 0x80–0xBF and then 0x40–0x7F. When
				// convolution IDs lie in the first range they take indices 0 to NConv-1, which
				// AggregateRecordsProcessor uses to tell them from encoders. Example: convolution
				// 0x81 and 0x83 with encoder 0x40 map to 0, 1 and 2.
				int pos = 0; //dense sources first - by design
				for (i=m_BaseConvID;i<m_BaseConvID+64;i++) if ( this.DeviceIDMap[i] >= 0) this.DeviceIDMap[i] = pos++;
				for (i=m_BaseEncID;i<m_BaseEncID+64;i++) if ( this.DeviceIDMap[i] >= 0) this.DeviceIDMap[i] = pos++;
			}
		}


		/// <summary>
		/// Throws unless the descriptor is a RecordStreamDescriptorV2 whose record entries are all
		/// convolution or encoder descriptors.
		/// </summary>
		protected void VerifyRecordDescriptors( StreamFormatDescriptor _d ) 
		{

			if ( ! (_d is RecordStreamDescriptorV2)) 
			{ 
				throw new System.ApplicationException ( string.Format("Incompatible StreamFormat Descriptor  {0}", _d.GetType())  );

			}
			//pull out about which limits are there
			RecordStreamDescriptorV2 desc = ( _d  as RecordStreamDescriptorV2 );
			foreach(DictionaryEntry de in desc.Records )
			{
				RecordFormatDescriptor v = de.Value as RecordFormatDescriptor ;
				if ( !  ( v is ConvolutionRecordV2Descriptor)  && 
					!( v is EncoderRecordV2Descriptor ) ) 
				{ 
					throw new System.ApplicationException ( 
						string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", v.getVersion, v.GetType())  );
				}
			}
		}//VerifyDescriptors()
	}//AggregateProcessor
        	
	/// <summary>
	/// One output layer: a slot per source in dense-index order, null where that source had no
	/// record for the layer.
	/// </summary>
	public class AggregateRecord
	{
		public BYRecord [] Records;
		public uint TimeMark;
		public int NConv;
		public int NEnc;
		/// <summary>
		/// True when all RB devices convergend on the same TimeMark
		/// </summary>
		public bool IsComplete;

		public AggregateRecord(int nconv, int nenc)
		{
			NConv = nconv;
			NEnc = nenc;
			Records = new BYRecord[NConv+NEnc];
		}

		/// <summary>
		/// Deep-copies into _ar, reusing its BYRecord objects where they exist; _ar needs at least
		/// NConv + NEnc slots.
		/// </summary>
		public void Copy(AggregateRecord _ar)
		{
			_ar.TimeMark = TimeMark;
			_ar.IsComplete = IsComplete;

			for (int i=0;i<NConv+NEnc;i++)
				if ( Records[i] == null )
					_ar.Records[i] = null;
				else
				{
					if ( _ar.Records[i] == null)
						_ar.Records[i] = new BYRecord();

					Records[i].Copy(_ar.Records[i]);
				}
			
		}
		/// <summary>
		/// Drops references only; the records themselves are not returned to any pool.
		/// </summary>
		public void Reset()
		{
			for (int i=0;i<NConv+NEnc;i++)
				Records[i] = null; 
			this.IsComplete = false;

		}
	}//AggregateBYRecord

	/// <summary>
	/// Collects completed records into one fixed-size queue per source. Once a convolution queue
	/// holds cAlignmentDepth records, it emits a layer grouping the records that share the earliest
	/// convolution time mark. Records come from a preallocated pool and go back to it after the
	/// callback runs.
	/// </summary>
	public class AggregateRecordsProcessor: AggregateProcessor
	{

		private const int cAlignmentDepth = 7;
		private int m_CountLimit ;
		RecordQueue [] Sources;

		/// <summary>
		/// The time tag of the Front ( Old ) aggregate record 
		/// </summary>
		uint TimeFirst;
		int MaxCount;

		//The aggregated output - convert to Full Detector
		AggregateRecord outbuf;

		protected ProcessAggregateRecord m_ProcessRec;
		public ProcessAggregateRecord ProcessRec
		{
			set
			{
				m_ProcessRec = value;
			}
		}
		public ArrayList m_errors = new ArrayList();

		//Pool of records
		System.Collections.Stack m_RecordPool = null;

		public int ErrNonIDRecords;
		public int ErrSkippedEncoders;
		public int ErrIncompleteRecords;
		public int ErrForgottenRecords;
		public UInt64 m_Read;
		public int LogCount;

		public AggregateRecordsProcessor()
		{
		}

		public override StreamFormatDescriptor StreamFormat 
		{ 
			set
			{
				base.StreamFormat = value;

				// 14 records per queue, twice the depth that triggers a layer.
				m_CountLimit = cAlignmentDepth * 2;
				// Enough pool records to fill every queue; Stack.Pop throws
				// InvalidOperationException if the pool runs dry.
				m_RecordPool = new System.Collections.Stack( m_CountLimit * this.NumberOfSources );
				for ( int p = 0; p < m_CountLimit * this.NumberOfSources; p++ )
				{
					this.m_RecordPool.Push( new BYRecord() ) ;
				}

				this.Sources = new RecordQueue [NConv+NEnc];
				//preallocate the list of aggregated sources
				for (int i=0;i<NConv+NEnc;i++)
					this.Sources[i] = new RecordQueue (m_CountLimit);

				this.MaxCount = 0;
				this.TimeFirst = 0;
				//allocate the outbuffer
				this.outbuf = new AggregateRecord(NConv,NEnc);
			}
		}
		/// <summary>
		/// Wraparound comparison decided by bit 30 of a - b. Example: TimeLess(5, 10) gives
		/// 0xFFFFFFFB &lt;&lt; 1 = 0xFFFFFFF6, which is true; TimeLess(10, 5) gives 10, false;
		/// equal values give 0, false.
		/// </summary>
		private static bool TimeLess ( uint a, uint b )
		{
			return ( ( a-b)<<1) >= 0x80000000;
		}

		/// <summary>
		/// Holds a partly extracted record between calls, so a record split across buffers
		/// continues in the next one.
		/// </summary>
		BYRecord m_TempRecord = null;

		public override bool ProcessBuffer( IWordMem _buf, uint _count )
		{
			if ( this.m_FormatDescriptor == null )
				throw new ApplicationException("StructuredStreamProcessor: no StreamFormat" );
			
			/// <summary>
			/// Since there is no state between ProcessBuffer calls - 
			/// all zeros, empty or padding words before and after the records 
			/// are out of this count
			/// </summary>
			uint frame_index = 0;

			this.m_Read += _count;
			
			while ( frame_index != _count ) 
			{
				// A new pooled record is taken and reset only when the previous one was completed.
				if (m_TempRecord == null)
				{
					m_TempRecord = m_RecordPool.Pop() as BYRecord;
					m_TempRecord.Reset();
				}
				BYRecord m_Record = m_TempRecord ;

				this.m_Extractor.ExtractRecord ( _buf, ref frame_index, m_Record,_count ) ;
								
				// ExtractRecord stopped at the end of the buffer; the partial record stays in
				// m_TempRecord.
				if ( m_Record.state != RecordState.RecordComplete )
					// cannot extract the full record continue in the new buffer 
					return true;

				//record is full extracted
				m_TempRecord = null;

				uint id = m_Record.SourceID;
				int devind = -1;
				if ( id < 0x100 ) 
					devind = this.DeviceIDMap[id]; //array member should exist anyway

				/// Keep only Interested Sources
				if ( devind < 0) /* Source not found/descr not in file  */
				{
					// Records from sources with no descriptor go straight back to the pool.
					m_RecordPool.Push(m_Record);
						
					this.ErrNonIDRecords++;
				}
				else
				{
					//add the incoming record to a source queue
					bool isconv = devind < NConv;
					RecordQueue q = this.Sources[devind];
					//collect in the queue enough records to keep all units aligned
					while ( q.Count > 0 && TimeLess(m_Record.TimeMark,q.StartTime))
					{
						// An incoming time mark earlier than the queue head means time went back
						// for this source; queued records are discarded until the head is no later
						// than the new one.
						this.m_RecordPool.Push ( q.Get() ); //TimeMark 
						this.ErrForgottenRecords++;
					}

					q.Put(m_Record);
			
					if ( isconv )
					{
						// While MaxCount is 0, each convolution record overwrites TimeFirst; after
						// a layer, only an earlier time mark lowers it.
						if ( this.MaxCount== 0 || TimeLess ( m_Record.TimeMark , this.TimeFirst ) )
							this.TimeFirst = m_Record.TimeMark;

						//Call aggregation and processing - and cleanup
						if( q.Count >= cAlignmentDepth)  this.ProcessLayer();
					}
					else
					{
						// Encoder queues never trigger a layer. Once one holds m_CountLimit
						// records, its oldest is dropped, keeping Put below capacity.
						if ( q.Count >= this.m_CountLimit)
						{ 
							this.m_RecordPool.Push(q.Get());
							this.ErrSkippedEncoders++;
						}
					}
				}//success
			}
			/// all records pooled ...-> 
			return true;
		}

		/// <summary>
		/// From each convolution queue, takes the head whose time equals TimeFirst; a missing one
		/// makes the layer incomplete. It then finds the earliest remaining head for the next
		/// TimeFirst. For each encoder, it keeps the latest record no later than TimeFirst.
		/// </summary>
		void ProcessLayer()
		{
			//iterate all units collecting the earliest record back edge in time is
			//A discontinuity event which is ignored here
			uint TimeMark = 0;
			int maxcount =0;
			bool isComplete = true;

			for ( int i=0;i<NConv;i++)
			{ 
				RecordQueue q = Sources[i];
				if ( q.Count > 0 && q.StartTime == TimeFirst )                                                                   
					this.outbuf.Records[i] = q.Get();
				else 
				{
					this.outbuf.Records[i] = null;
					isComplete = false;
				}

				if ( q.Count > 0 )
				{
					if (maxcount ==0 || TimeLess(q.StartTime,TimeMark) ) 
						TimeMark = q.StartTime;
						
					maxcount = Math.Max(maxcount,q.Count);
				}
			}
			//Take encoder records only after TimeFirst has expired in the convolution unit queues
			for ( int i=NConv;i<NumberOfSources;i++)
			{ 
				BYRecord rec = null;
				RecordQueue q = Sources[i];
				// Pops every encoder record at or before TimeFirst and keeps only the last one
				// popped; later records wait for a later layer.
				while( q.Count > 0 && ! TimeLess(this.TimeFirst, q.StartTime) )
				{
					if ( rec != null ) 
					{
						m_RecordPool.Push(rec);
						this.ErrSkippedEncoders++;
					}
					rec = q.Get();
				}
				this.outbuf.Records[i] = rec;
			}
			this.outbuf.IsComplete = isComplete;
			this.outbuf.TimeMark = this.TimeFirst;
			
			if ( this.m_ProcessRec != null )
			{ 
				// The callback sees records that return to the pool right after it, so it must
				// copy anything it keeps, for instance with AggregateRecord.Copy. IsComplete and
				// TimeMark are restored afterwards in case the callback changed them.
				this.m_ProcessRec( this.outbuf );
				this.outbuf.IsComplete = isComplete ;
				this.outbuf.TimeMark = this.TimeFirst;
			}

			for ( int i=0;i<NumberOfSources;i++)
				if ( this.outbuf.Records[i] != null  )
					this.m_RecordPool.Push( this.outbuf.Records[i] );

			// If every convolution queue is now empty, both become 0, and the next convolution
			// record sets TimeFirst afresh.
			this.MaxCount = maxcount;
			this.TimeFirst = TimeMark;
		}//ProcessLayer()

		/// <summary>
		/// Fixed-capacity circular queue of records; StartTime caches the head's time mark and is
		/// meaningful only while Count is above 0.
		/// </summary>
		class RecordQueue
		{
			public int MaxNRecords;
			public int Count;
			int m_Start;
			BYRecord [] m_Array;
			public uint StartTime;


			public RecordQueue(int c)
			{
				MaxNRecords = c;
				Count = 0;
				m_Start  = 0;
				m_Array = new BYRecord[c];
				StartTime = 0;
			}

			// Throws when queue is empty
			public BYRecord First
			{
				get
				{
					if ( Count == 0 ) throw new Exception("Empty RecordQueue") ;
					return m_Array[m_Start];
				}
			}
			// Throws when queue is empty
			public BYRecord Get()
			{
				if ( Count == 0 ) 
					throw new Exception("Empty RecordQueue") ;

				// Example with capacity 14: m_Start 13 returns slot 13 and wraps m_Start to 0.
				BYRecord d = m_Array[m_Start++];
				if ( m_Start == MaxNRecords )
					m_Start = 0;

				Count --;
				if ( Count > 0 )
					StartTime = m_Array[m_Start].TimeMark;
				return d;
			}
			public void Put(BYRecord rec)
			{
				if ( Count == MaxNRecords) 
					throw new Exception("Empty RecordQueue") ;

				// The tail slot follows the head: m_Start 12 with Count 3 and capacity 14 writes
				// to slot 1.
				int i = ( m_Start+Count)%MaxNRecords;

				m_Array[i] = rec;

				if ( Count == 0 )
					StartTime = rec.TimeMark; 
				Count++;

			}
		}//RecordQueue
	}//AggregateBYRecordsProcessor
}
