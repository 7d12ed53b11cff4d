/*
 * Converts a point cloud, read from a PTB file of 12-byte records or from a vertex enumerator,
 * into PLD output in two passes over the points. The first pass finds the bounding box and counts
 * points in an octree (PointCount), which then groups cells into numbered areas, and areas are
 * gathered into size-bounded fragments. The second pass writes each point with its area into a
 * temporary SubFile per fragment. Each fragment is then read back into an OctSeq, sorted and saved
 * area by area. AmpPicture averages amplitudes on an angular grid and writes a greyscale JPEG.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;

using melvania.lib;
using melvania.lib.Gen;
using norlania.lib.math;

namespace pts2pld
{
  public class PointsFrag
  {
    /// <summary>
    /// Points read per block; RWBuf holds this many 12-byte records.
    /// </summary>
    protected const int LBuf = 1000000;
    protected const int LPoint = 12;

    protected const int MaxCoord = 8388607;
    /// <summary>
    /// Byte offset of the first point record, just after the seven 4-byte header integers.
    /// </summary>
    protected const int PTBStart = 28;

    protected string fname;
    private PDBFile br;
    /// <summary>
    /// Top byte of the first header word; it selects how PointFromBuf converts amplitudes.
    /// </summary>
    private int ptbformat = 0;

    protected int OutUnit;
    protected int AmpBit;
    protected int PrioBit;

    protected int NAreas;
    protected PointCount PC;
    protected AmpPicture AP;

    public int NPoints;
    /// <summary>
    /// Min X, max X, min Y, max Y, min Z, max Z; ConvertAndSave seeds them with MaxValue and
    /// MinValue.
    /// </summary>
    protected int[] BBox;

    protected byte[] RWBuf;
    
    /// <summary>
    /// For subclasses that supply points without a PTB file; br stays null.
    /// </summary>
    protected PointsFrag()
    {
    }

    public PointsFrag( string fn, int ampBit, int prioBit)
    {
      fname = fn;
      AmpBit = ampBit;
      PrioBit = prioBit;
      br = new PDBFile( fn );
      if( !br.Open() )
        throw new Exception("ptb file not found");
      ReadHeader();
    }

    /// <summary>
    /// The low 24 bits of the first word must hold the three-character PTB tag and words 1, 2 and 5
    /// fixed values; word 3 is the point count and word 4 the output unit. An empty file is
    /// rejected.
    /// </summary>
    protected virtual void ReadHeader()
    {
      int[] header = new int[1+6];
      br.ReadBuf( 0, header, 1+6 );
      ptbformat = header[0] >> 24;
      header[0] &= 0xffffff;
      if( header[0] != 'P' + 'T'*256 + 'B'*256*256 ||
          header[1] != 0 || header[2] != 8 || header[5] != 1 )
        throw new Exception("ptb header corrupted");
      OutUnit = header[4];
      NPoints = header[3];
      if( NPoints == 0 )
        throw new Exception( string.Format( "Empty PTB file {0}", fname ) );
    }

    /// <summary>
    /// Reads points in blocks of LBuf, widens BBox and counts each point in PC's octree; one dot is
    /// printed per block.
    /// </summary>
    protected virtual void FillPC()
    {
      int j = 0;
      while( j < NPoints )
      {
        int cnt = Math.Min( NPoints - j, LBuf );
        br.ReadBuf( PTBStart + j * LPoint, RWBuf, cnt * LPoint );
        Console.Write(".");
        for( int i = 0; i < cnt; i++ )
        {
          IntPt P = PointFromBuf(i);

          BBox[0] = Math.Min( BBox[0], P.X );
          BBox[1] = Math.Max( BBox[1], P.X );
          BBox[2] = Math.Min( BBox[2], P.Y );
          BBox[3] = Math.Max( BBox[3], P.Y );
          BBox[4] = Math.Min( BBox[4], P.Z );
          BBox[5] = Math.Max( BBox[5], P.Z );
          
          PC.AddPoint( P.X, P.Y, P.Z );
        }
        j += cnt;
      }
      Console.WriteLine("");
    }

    /// <summary>
    /// Each point goes to the first fragment whose exclusive area bound in aref exceeds its area,
    /// e.g. with aref {3, 7} area 5 goes to fragment 1. The nine coordinate bytes are copied as
    /// read, while the amplitude stored is the converted P.A.
    /// </summary>
    protected virtual void FillFrag( SubFile[] flies, int[] aref )
    {
      int j = 0;
      while( j < NPoints )
      {
        int cnt = Math.Min( NPoints - j, LBuf );
        br.ReadBuf( PTBStart + j * LPoint, RWBuf, cnt * LPoint );
        Console.Write(".");
        for( int i = 0; i < cnt; i++ )
        {
          IntPt P = PointFromBuf(i);

          int area = PC.GetArea( P.X, P.Y, P.Z );
          int fragno = 0;
          while( area >= aref[ fragno ] )
            fragno++;
          flies[ fragno ].AddPoint( RWBuf, i * LPoint, P.A, area );
        }
        j += cnt;
      }
      Console.WriteLine("");
    }

    /// <summary>
    /// Decodes record p as four little-endian 24-bit signed fields; casting the top byte to sbyte
    /// sign-extends it, so bytes FF FF FF give -1 and 00 00 80 give -8388608.
    /// </summary>
    protected virtual IntPt PointFromBuf( int p )
    {
      p *= LPoint;

      int x = ( RWBuf[ p ] | ( RWBuf[ p + 1 ] << 8 ) | ( (sbyte) RWBuf[ p + 2 ] << 16 ) ); 
      int y = ( RWBuf[ p + 3 ] | ( RWBuf[ p + 4 ] << 8 ) | ( (sbyte) RWBuf[ p + 5 ] << 16 ) ); 
      int z = ( RWBuf[ p + 6 ] | ( RWBuf[ p + 7 ] << 8 ) | ( (sbyte) RWBuf[ p + 8 ] << 16 ) ); 
      int a = ( RWBuf[ p + 9 ] | ( RWBuf[ p + 10 ] << 8 ) | ( (sbyte) RWBuf[ p + 11 ] << 16 ) ); 
      // Format 0 rescales and then falls into the logarithmic branch, format 2 keeps the value,
      // format 4 adds 0x400 to non-zero values, and other formats take (log2 a + 0x11) * 0x400, so
      // a = 4 gives 19 * 1024 = 19456.
      if( ptbformat == 0 )
        a = ( a + 2048 ) * 5;
      if( ptbformat != 2 )
      {
        if( ptbformat == 4 )
          a = a == 0 ? 0 : a + 0x400; 
        else
          a = a == 0 ? 0 : (int) ( ( Math.Log( (double) a, 2 ) + 0x11 ) * 0x400 );
      }
      return new IntPt( x, y, z, a );
    }

    /// <summary>
    /// Lowers each minimum to a value with more trailing zero bits while max - min still fits in 1
    /// &lt;&lt; scale.
    /// </summary>
    protected void ImproveBBox( int scale )
    {
      int len = (1<<scale);
      BBox[0] = PowDiv( BBox[1] - len, BBox[0] );
      BBox[2] = PowDiv( BBox[3] - len, BBox[2] );
      BBox[4] = PowDiv( BBox[5] - len, BBox[4] );
    }

    /// <summary>
    /// Clears bits of b from the lowest up, keeping each result still at least a, and returns the
    /// last one; 0 when a..b spans zero. For a = 5, b = 13: 13 gives 12, then 8, and clearing bit 3
    /// would give 0 &lt; 5, so 8 is returned.
    /// </summary>
    protected int PowDiv( int a, int b )
    {
      if( a <= 0 && b >= 0 )
        return 0;
      if( a == b )
        return a;
      int j = 1;
      for(;;)
      {
        int bb = b & ~j;
        if( bb < a )
          return b;
        b = bb;
        j <<= 1;
      }
    }

    public virtual void ConvertAndSave( string s, double cf, double maxdist )
    {
      // A base of 1 or less cannot serve for the logarithm in maxlevel, so 2 is used.
      if( cf <= 1.0 )
        cf = 2.0;
      // Only the PTB path reads through RWBuf; without a file br is null and no buffer is
      // allocated.
      if( br != null )
        RWBuf = new byte[ LBuf * LPoint ];

      BBox = new int[ 6 ];
      BBox[ 0 ] = BBox[ 2 ] = BBox[ 4 ] = int.MaxValue;
      BBox[ 1 ] = BBox[ 3 ] = BBox[ 5 ] = int.MinValue;
      
      PC = new PointCount( 10, 23 );
      Console.WriteLine("Collect points. NP={0}", NPoints);
      FillPC();
      AP = null;
      
      // A node is collapsed into one cell when none of its slots holds more than vol points; vol
      // is 1% of the points capped at 100000, e.g. 5000000 points give 50000.
      PC.Close( Math.Min( NPoints/100, 100000 ) );
      Console.WriteLine("PointCount: {0} items filled", PC.NItems );
      
      // Cells too small to be areas of their own belong to area 0, which stands even when no
      // cell is large enough.
      NAreas = Math.Max( PC.NAreas, 1 );
      int[] Asize = PC.ASize;
      int LFrag = 6000000;
      int NFrag = (int) ( NPoints * ( 3L ) / LFrag  + 1 );
      int[] frag = new int[ NFrag ];
      int i = 0, fragno = 0;
      // An area larger than LFrag gets a fragment of its own; otherwise areas are added until the
      // next would push the sum past LFrag, and frag stores each fragment's exclusive end area.
      // Sizes 4M, 3M, 7M, 1M give ends 1, 2, 3, 4, since 4M+3M and 3M+7M each exceed 6M.
      while( i < NAreas )
        if( Asize[ i ] > LFrag )
          frag[ fragno++ ] = ++i;
        else
        {
          int sum = 0, j;
          for( j = i; j < NAreas; j++ )
          {
            sum += Asize[ j ];
            if( sum > LFrag )
              break;
          }
          frag[ fragno++ ] = j;
          
          i = j;
        }
      SubFile[] files = new SubFile[ fragno ];
      for( int j = 0; j < fragno; j++ )
        files[ j ] = new SubFile( fname + "!" + j + ".tmp" );
      FillFrag( files, frag );
      
      // The OR of the three extents is at least each extent, so the smallest power of two not
      // below it covers all three: extents 5, 3 and 8 OR to 15, giving scale 4 and a 16-unit cube.
      int dxyz = ( BBox[ 1 ] - BBox[ 0 ] ) | ( BBox[ 3 ] - BBox[ 2 ] ) | ( BBox[ 5 ] - BBox[ 4 ] );
      int scale = 0;
      while( ( 1 << scale ) < dxyz )
        scale++;
      ImproveBBox( scale );
      Console.WriteLine("Scale={0}",scale);
      
      OctSeq op = new OctSeq( LFrag + LBuf, scale, AmpBit + PrioBit );
      
      // Whole cf steps from OutUnit up to maxdist: maxdist 10000, OutUnit 100, cf 2 give log2(100)
      // ≈ 6.6, truncated to 6.
      int maxlevel = (int) Math.Log( maxdist / OutUnit, cf );
      PLDFileSave pl = new PLDFileSave( 
        s, scale, NAreas, BBox, OutUnit, AmpBit, PrioBit,
        cf, maxlevel );

      Stopwatch Sww = new Stopwatch();
      i = 0;
      int m;
      
      // i and m bound the areas of the current fragment; the one OctSeq is reinitialised for each
      // fragment.
      for( fragno = 0; fragno < files.Length; fragno++ )
      {
        m = frag[ fragno ];
        Console.WriteLine("K={0}, M={1}", i, m);
        op.Init();
        files[ fragno ].Rewind();

        IntPt P=new IntPt();
        for(;;)
        {
          int na = files[ fragno ].NextPoint( ref P );
          if( na< 0 )
            break;
          // Points were routed to fragments by area, so any area outside [i, m) is reported and
          // skipped.
          if( na < i || na >= m )
          {
            Console.WriteLine("na={0},ii={1}",na,fragno);
            continue;
          }
          int x = P.X;
          int y = P.Y;
          int z = P.Z;
          int a = P.A;
          
          try
          {
          // Shifting by the box minimum makes coordinates non-negative; an Add that throws drops
          // only that point.
          op.Add( x - BBox[ 0 ], y - BBox[ 2 ], z - BBox[ 4 ], (short) a, (short) na );
          }
          catch( Exception ex )
          {
            Console.WriteLine("{0}", ex.Message);
          }
        }
        // Close also deletes the temporary file, so each fragment is read only once.
        files[ fragno ].Close();
        Sww.Restart();
        op.Sort();
        Sww.Stop();
        Console.WriteLine("Sort:{0:0.000}sec",Sww.ElapsedMilliseconds*1e-3);
        for( int j = i; j < m; j++ )
          pl.SaveOS( j, op );
        i = m;
      }
      pl.Close();
      
      if( br != null )
        br.Close();
    }
  }
  
  /// <summary>
  /// Keeps its own byte position in m_offset, so a read at the current position needs no seek and
  /// any other read seeks relative to it.
  /// </summary>
  class PDBFile
  {
    string m_fn;
    FileStream m_fs;

    int m_offset;

    public PDBFile( string fn )
    {
      m_fn = fn;
    }
    
    public bool qExists()
    {
      return File.Exists( m_fn );
    }

    public void Close()
    {
      m_fs.Close();
    }

    public bool Open()
    {
      if( !qExists() )
        return false;
      m_fs = new FileStream( m_fn, FileMode.Open );
      m_offset = 0;
      return true;
    }

    /// <summary>
    /// Reads len little-endian ints from a byte offset. The reader is not disposed, since disposing
    /// it would also close m_fs. On a read error m_offset keeps the bytes counted so far and false
    /// is returned.
    /// </summary>
    public bool ReadBuf( int offset, int[] buf, int len )
    {
      if( offset != m_offset )
      {
        m_fs.Seek( offset - m_offset, SeekOrigin.Current );
        m_offset = offset;
      }
      BinaryReader br = new BinaryReader( m_fs );
      try
      {
      for( int i = 0; i < len; i++ )
      {
        // little-endian assumed here
        buf[ i ] = br.ReadInt32();
        m_offset += 4;
      }
      }
      catch( Exception e )
      {
        LogWin.TraceError( e );
        return false;
      }
      return true;
    }

    /// <summary>
    /// One Read may return fewer bytes than asked; the result is true only when all len arrived,
    /// and m_offset advances by the bytes actually read.
    /// </summary>
    public bool ReadBuf( int offset, byte[] buf, int len )
    {
      if( offset != m_offset )
      {
        m_fs.Seek( offset - m_offset, SeekOrigin.Current );
        m_offset = offset;
      }
      int flen = m_fs.Read( buf, 0, len );
      m_offset += flen;
      return flen == len;
    }
  }
  
  /// <summary>
  /// Records are written through a block buffer while their areas go to an AreaMap in the same
  /// order, so NextPoint can pair each record with its area. All AddPoint calls must precede
  /// Rewind; Close deletes the file.
  /// </summary>
  public class SubFile
  {
    private const int LBuf = 100000;
    private const int LPoint = 12;
    
    private string name;

    private int NPoints;
    /// <summary>
    /// While writing, the first point not yet flushed; while reading, the first point of the loaded
    /// block.
    /// </summary>
    private int SPoint;
    private int ptr;

    AreaMap map;

    FileStream fs;
    private byte[] rwBuf;

    public SubFile( string _name )
    {
      name = _name;
      fs = new FileStream( name, FileMode.Create, FileAccess.ReadWrite );
      NPoints = 0;
      map = new AreaMap( 10000 );
      rwBuf = new byte[LBuf*LPoint];
    }

    /// <summary>
    /// Copies the nine coordinate bytes and stores amp little-endian in the last three, dropping
    /// bits above 24.
    /// </summary>
    public void AddPoint( byte[] RWBuf, int ind, int amp, int area )
    {
      if( NPoints == SPoint + LBuf )
        SaveBuf();
      int nn = (NPoints - SPoint) * LPoint;
      for( int i = 0; i < 9; i++ )
        rwBuf[ nn + i ] = RWBuf[ ind + i ];
      rwBuf[ nn + LPoint-3 ] = (byte) amp;
      rwBuf[ nn + LPoint-2 ] = (byte) ( amp >> 8 );
      rwBuf[ nn + LPoint-1 ] = (byte) ( amp >> 16 );
      map.AddPoint( area );
      NPoints++;
    }

    public void AddPoint( IntPt P, int area )
    {
      if( NPoints == SPoint + LBuf )
        SaveBuf();
      int cnt = (NPoints - SPoint) * LPoint;
      int i = 0;
      rwBuf[ cnt + i++ ] = (byte) P.X;
      rwBuf[ cnt + i++ ] = (byte) ( P.X >> 8 );
      rwBuf[ cnt + i++ ] = (byte) ( P.X >> 16 );
      rwBuf[ cnt + i++ ] = (byte) P.Y;
      rwBuf[ cnt + i++ ] = (byte) ( P.Y >> 8 );
      rwBuf[ cnt + i++ ] = (byte) ( P.Y >> 16 );
      rwBuf[ cnt + i++ ] = (byte) P.Z;
      rwBuf[ cnt + i++ ] = (byte) ( P.Z >> 8 );
      rwBuf[ cnt + i++ ] = (byte) ( P.Z >> 16 );
      rwBuf[ cnt + i++ ] = (byte) P.A;
      rwBuf[ cnt + i++ ] = (byte) ( P.A >> 8 );
      rwBuf[ cnt + i++ ] = (byte) ( P.A >> 16 );
      
      map.AddPoint( area );
      NPoints++;
    }

    private void SaveBuf()
    {
      fs.Write( rwBuf, 0, (NPoints - SPoint)*LPoint );
      SPoint = NPoints;
    }

    /// <summary>
    /// Flushes pending records and loads the first block; from here SPoint and ptr track reading.
    /// </summary>
    public void Rewind()
    {
      SaveBuf();
      fs.Seek( 0, SeekOrigin.Begin );
      SPoint = ptr = 0;
      map.Rewind();
      fs.Read( rwBuf, 0, Math.Min( LBuf, NPoints ) * LPoint );
    }

    /// <summary>
    /// Returns -1 once every written point has been read; otherwise decodes the next record into
    /// res and returns its area, loading the next block when ptr reaches LBuf.
    /// </summary>
    public int NextPoint( ref IntPt res )
    {
      if( SPoint + ptr == NPoints )
        return -1;
      if( ptr == LBuf )
      {
        SPoint += ptr;
        fs.Read( rwBuf, 0, Math.Min( LBuf, NPoints - SPoint ) * LPoint );
        ptr = 0;
      }
      int p = ptr * LPoint;
      ptr++;
      int x = ( rwBuf[ p ] | ( rwBuf[ p + 1 ] << 8 ) | ( (sbyte) rwBuf[ p + 2 ] << 16 ) ); 
      int y = ( rwBuf[ p + 3 ] | ( rwBuf[ p + 4 ] << 8 ) | ( (sbyte) rwBuf[ p + 5 ] << 16 ) ); 
      int z = ( rwBuf[ p + 6 ] | ( rwBuf[ p + 7 ] << 8 ) | ( (sbyte) rwBuf[ p + 8 ] << 16 ) ); 
      int a = ( rwBuf[ p + 9 ] | ( rwBuf[ p + 10 ] << 8 ) | ( (sbyte) rwBuf[ p + 11 ] << 16 ) ); 
      res = new IntPt( x, y, z, a );
      return map.NextArea(); 
    }

    public void Close()
    {
      fs.Close();
      File.Delete( name );
    }
  }

  /// <summary>
  /// Octree of point counts: each row of Pts is a node whose eight slots are picked by one bit of
  /// x, y and z (x + 2y + 4z). Inner slots hold a child row, 0 meaning empty since row 0 is the
  /// root; slots at the Sc0 level hold counts. Close and SetAreas recode slots: below MAX_LP a
  /// child, from MAX_LP an area, from CLOSED_LP a closed count. Call AddPoint for all points, then
  /// Close, then GetArea.
  /// </summary>
  public class PointCount
  {
    private const int MAX_LP = 0x20000000;
    private const int CLOSED_LP = 0x40000000;

    private int LP;
    private int[,] Pts;

    int Sc0;
    int Sc1;
    public int NItems;

    public int NAreas;
    public int[] ASize;

    private int vol;
    private int MinArea;

    public PointCount( int sc0, int sc1 )
    {
      // With (10, 23) bits 22 down to 10 are tested, 13 levels; higher bits are not examined.
      Sc0 = 1 << sc0;
      Sc1 = 1 << (sc1 - 1);
      
      LP = 50000;
      Pts = new int[ LP, 8 ];
      NItems = 1; // zero is empty item
    }

    public void AddPoint( int x, int y, int z )
    {
      int p = 0;
      int sc = Sc1;
      for(;;)
      {
        int j = 0;
        if( ( x & sc ) != 0 )
          j = 1;
        if( ( y & sc ) != 0 )
          j += 2;
        if( ( z & sc ) != 0 )
          j += 4;
        if( sc == Sc0 )
        {
          Pts[ p, j ]++;
          return;
        }
        if( Pts[ p, j ] == 0 )
        {
          if( NItems == LP )
          {
            // Rows keep their positions when copied, so stored child indices stay valid.
            int nnp = LP * 2;
            int[,] pp = new int[ nnp, 8 ];
            for( int i = 0; i < LP; i++ )
              for( int j1 = 0; j1 < 8; j1++ )
                pp[ i, j1 ] = Pts[ i, j1 ];
            Pts = pp;
            LP = nnp;
          }
          Pts[ p, j ] = NItems++;
        }
        
        p = Pts[ p, j ];
        sc >>= 1;
      }
    }

    public void Close( int _vol )
    {
      vol = _vol;
      MinArea = 1000;
      bool closeme;
      Close( 0, Sc1, out closeme );
      NAreas = 0;
      ASize = new int[65536];
      SetAreas( 0 );
    }

    /// <summary>
    /// Returns the points below row pt. Count slots at the finest level are always marked closed; a
    /// child node is replaced by its closed total when none of its slots exceeds vol. With vol
    /// 50000, children of 30000 and 40000 become one closed cell of 70000.
    /// </summary>
    private int Close( int pt, int Size, out bool CloseMe )
    {
      int sum = 0;
      CloseMe = true;
      if( Size == Sc0 )
      {
        for( int i = 0 ; i < 8; i++ )
          if( Pts[ pt, i ] != 0 )
          {
            int cnt = Pts[ pt, i ];
            sum += cnt;
            Pts[ pt, i ] = cnt + CLOSED_LP;
            if( cnt > vol )
              CloseMe = false;
          }
      }
      else
      {
        for( int i = 0 ; i < 8; i++ )
          if( Pts[ pt, i ] != 0 )
          {
            bool closeme;
            int cnt = Close( Pts[ pt, i ], Size >> 1, out closeme );
            if( closeme )
              Pts[ pt, i ] = cnt + CLOSED_LP;
            sum += cnt;
            if( cnt > vol )
              CloseMe = false;
          }
      }
      return sum;
    }

    /// <summary>
    /// Numbers closed cells depth first: a cell under MinArea points gets area 0, a larger one the
    /// current NAreas before it is incremented, so the first large cell also gets 0.
    /// </summary>
    private void SetAreas( int pt )
    {
      for( int i = 0 ; i < 8; i++ )
        if( Pts[ pt, i ] >= CLOSED_LP )
        {
          int sum = Pts[ pt, i ] - CLOSED_LP;
          ASize[ NAreas ] = sum;
          int aa = sum < MinArea ? 0 : NAreas++;
          Pts[ pt, i ] = aa + MAX_LP;
        }
        else if( Pts[ pt, i ] != 0 && Pts[ pt, i ] < CLOSED_LP )
          SetAreas( Pts[ pt, i ] );
    }

    /// <summary>
    /// A slot not reached in the first pass gives area 0; an area tag ends the walk.
    /// </summary>
    public int GetArea( int X, int Y, int Z )
    {
      int p = 0;
      int sc = Sc1;
      for(;;)
      {
        int j = 0;
        if( ( X & sc ) != 0 )
          j = 1;
        if( ( Y & sc ) != 0 )
          j += 2;
        if( ( Z & sc ) != 0 )
          j += 4;
        if( Pts[ p, j ] == 0 )
          return 0;
        if( Pts[ p, j ] >= MAX_LP )
          return Pts[ p, j ] - MAX_LP;
        p = Pts[ p, j ];
        sc >>= 1;
      }
    }
  }
  
  /// <summary>
  /// Arr holds (area, count) pairs in point order, a run splitting at 65535. The read cursor is
  /// pptr (pair), pcnt (points used from that run) and pind (points used overall), reset by Rewind.
  /// </summary>
  class AreaMap
  {
    private ushort[] Arr;
    private int lastArea;
    private int ptr;

    private int pptr;
    private int pcnt;
    private int pind;

    public int NSegments()
    {
      return ptr/2;
    }

    public AreaMap( int inisize )
    {
      Arr = new ushort[inisize];
      lastArea = -1;
      ptr = 0;
    }

    public void AddPoint( int area )
    {
      if( area == lastArea && Arr[ ptr - 1 ] != 65535 )
        Arr[ ptr - 1 ]++;
      else
      {
        // ptr is even and the length stays even when doubled from an even size, so both slots of a
        // new pair fit.
        if( ptr == Arr.Length )
        {
          int lnew = 2 * ptr;
          ushort[] nArr = new ushort[lnew];
          for( int i = 0; i < ptr; i++ )
            nArr[ i ] = Arr[ i ];
          Arr = nArr;
        }
        Arr[ ptr ] = (ushort) area;
        Arr[ ptr + 1 ] = 1;
        lastArea = area;
        ptr += 2;
      }
    }

    public void Rewind()
    {
      pptr = 0;
      pcnt = 0;
      pind = 0;
    }

    /// <summary>
    /// Moves the cursor to the first run, the current one included, whose area lies in [a, b) and
    /// returns the point index there, or -1 after passing all runs.
    /// </summary>
    public int FindArea( int a, int b )
    {
      int save = pind;

      while( pptr < ptr )
      {
        int area = Arr[ pptr ];
        if( area >= a && area < b )
        {
          Console.WriteLine("FindArea for pind={0}, a={1},b={2} => {3}", save, a, b, pind );
          return pind;
        }
        pind += Arr[ pptr + 1 ] - pcnt;
        pcnt = 0;
        pptr += 2;
      }
      return -1;
    }

    /// <summary>
    /// Counts points ahead without moving the cursor; k1 ends at the last matching run. Scanning
    /// stops at lMax points or a non-matching stretch over lhMax: runs (5,10),(9,4) with a=5, b=6,
    /// lhMax 2 return 10.
    /// </summary>
    public int FindLength( int a, int b, int lMax, int lhMax )
    {
      int k = 0;
      int k1 = 0;

      int pptr_b = pptr;
      int pcnt_b = pcnt;
      
      while( pptr_b < ptr )
      {
        int area = Arr[ pptr_b ];
        k += Arr[ pptr_b + 1 ] - pcnt_b;
        pcnt_b = 0;
        pptr_b += 2;
        if( area >= a && area < b )
          k1 = k;
        if( k >= lMax || k - k1 > lhMax )
        {
          Console.WriteLine("FindArea for pind={0}, a={1},b={2} => k={3},klast={4}",
            pind, a, b, k, k1 );
          return Math.Min( k1, lMax );
        }
      }
      return k1;
    }

    public int NextArea()
    {
      if( pptr == ptr )
        return -1;
      int area = Arr[ pptr ];
      pcnt++;
      pind++;
      if( pcnt == Arr[ pptr + 1 ] )
      {
        pptr += 2;
        pcnt = 0;
      }
      return area;
    }

    public void CountPoints( int[] res )
    {
      for( int i = 0; i < ptr; i += 2 )
        res[ Arr[ i ] ] += Arr[ i + 1 ];
    }
  }

  public class AmpPicture
  {
    private int NX;
    private int NY;
    double dx;
    private double x0;
    private double y0;
    private ushort[,] m_Amp;
    private ushort[,] m_Cnt;

    public AmpPicture( double _dx )
    {
      // NX is rounded down to a multiple of 4 and dx recomputed so the columns span exactly 2π:
      // _dx 0.01 gives NX 628, NY 314, dx = π/314.
      NX = ( (int) ( 2 * Math.PI / _dx ) ) & ~0x3;
      NY = NX / 2;
      dx = Math.PI / NY;
      x0 = -Math.PI;
      y0 = x0 / 2;

      m_Amp = new ushort[ NX, NY ];
      m_Cnt = new ushort[ NX, NY ];
    }

    public void AddPoint( double x, double y, double z, int am )
    {
      double u, v, w;

      MyMath.ToSphere( x, y, z, out u, out v, out w );

      int iu = MyMath.Round( ( v - x0 ) / dx );
      if( iu == NX )
        iu = 0;
      int iv = MyMath.Round( ( w - y0 ) / dx );
      if( iv == NY )
        iv--;

      if( iu < 0 || iv < 0 || iu >= NX || iv >= NY )
        Console.WriteLine("x={0},y={1},z={2},u={3},v={4},dx={5},NX={6},iu={7},iv={8}",
          x, y, z, v, w, dx,NX,iu,iv);

      // Running mean with integer division: mean 100 over 3 points plus 200 gives 100 + 100/4 =
      // 125. A full count of 65535 ignores further points.
      int scnt = m_Cnt[ iu, iv ];
      if( scnt == 65535 )
        return;
      if( scnt != 0 )
      {
        int sam = m_Amp[ iu, iv ];
        am = sam + ( am - sam ) / ( scnt + 1 );
      }
      m_Cnt[ iu, iv ] = (ushort) ( scnt + 1 );
      m_Amp[ iu, iv ] = (ushort) am;
    }

    public void Close( double maxgap, string fn )
    {
      double ig = maxgap / dx;
      int maxv = -1;
      for( int j = 0; j < NY; j++ )
      {
        double cy = Math.Max( 0.0001, Math.Cos( y0 + j * dx ) );
        // Gaps up to mg columns are filled linearly; dividing by the cosine widens the limit away
        // from the middle row, and the 0.0001 floor bounds it.
        int mg = MyMath.Round( ig / cy ) + 1;
        int pp = -1;
        int lp = -1;
        for( int i = 0; i < NX; i++ )
          if( m_Cnt[ i, j ] != 0 )
          {
            if( lp < 0 )
              lp = i;
            if( pp >= 0 && pp != i - 1 )
              if( i - pp <= mg )
              {
                double cAmp = m_Amp[ pp, j ];
                double cAmpD = (double) ( m_Amp[ i, j ] - cAmp ) / ( i - pp );
                while( ++pp < i )
                {
                  cAmp += cAmpD;
                  m_Amp[ pp, j ] = (ushort) cAmp;
                }
              }
            pp = i;
          }
        // maxv becomes the first row that has any data.
        if( pp >= 0 && maxv < 0 )
          maxv = j;
        // The gap runs from the last filled column across the wrap edge to the first one.
        if( ( pp >= 0 ) && ( lp > 0 ) && ( lp + NX - pp <= mg ) )
        {
          double cAmp = m_Amp[pp,j];
          double cAmpD = (double) ( m_Amp[ lp, j ] - cAmp ) / ( lp + NX - pp );
          for(;;)
          {
            if( ++pp == NX )
              pp = 0;
            if( pp == lp )
              break;
            cAmp += cAmpD;
            m_Amp[ pp, j ] = (ushort) cAmp;
          }
        }
      }

      m_Cnt = null;
      // Rows before the first one with data are left out; with no data all rows are written.
      // Image rows run down from NY - 1.
      int MY = NY - Math.Max( maxv, 0 );
      using( Bitmap bb = new Bitmap( (int) NX, MY, System.Drawing.Imaging.PixelFormat.Format24bppRgb ) )
      {
        for( int j = 0; j < MY; j++ )
        {
          int jj = NY - 1 - j;
          for( int i = 0; i < NX; i++ )
          {
            // Amplitude 20000 or more maps to white; 10000 gives grey 127.
            int nb = ( m_Amp[ i, jj ] * 255 ) / 20000;
            nb = Math.Min( nb, 255 );
            bb.SetPixel( i, j, Color.FromArgb( nb, nb, nb ) );
          }
        }
        bb.Save( fn, System.Drawing.Imaging.ImageFormat.Jpeg );
        m_Amp = null;
      }
    }
  }

  public partial class PointsFragI : PointsFrag
  {
    melvania.DxExport.IVertexEnumerator m_ve;
    bool m_rgb;

    /// <summary>
    /// Points come from the enumerator, so br stays null; fname only prefixes the temporary
    /// fragment files, which therefore sit beside that folder, not inside it.
    /// </summary>
    public PointsFragI( melvania.DxExport.IVertexEnumerator ve, int ampBit, int prioBit )
    {
      fname = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
      m_ve = ve;
      AmpBit = ampBit;
      PrioBit = prioBit;
      ReadHeader();
    }

    protected override void ReadHeader()
    {
      OutUnit = 100;
      NPoints = m_ve.Count;
      // Colour packing is used only for 15 amplitude bits and an enumerator that has RGB.
      m_rgb = AmpBit == 15 && m_ve.HasRGB;
      if( NPoints == 0 )
        throw new Exception( "Empty iterator" );
    }

    protected override void FillPC()
    {
      int j = 0;
      // Each pass resets the enumerator, so FillPC and FillFrag see the same points.
      m_ve.Reset();
      while( m_ve.MoveNext() )
      {
        if( ( ++j ) % LBuf == 0 )
          Console.Write(".");

        IntPt P = PointFromBuf();
        BBox[0] = Math.Min( BBox[0], P.X );
        BBox[1] = Math.Max( BBox[1], P.X );
        BBox[2] = Math.Min( BBox[2], P.Y );
        BBox[3] = Math.Max( BBox[3], P.Y );
        BBox[4] = Math.Min( BBox[4], P.Z );
        BBox[5] = Math.Max( BBox[5], P.Z );
        
        PC.AddPoint( P.X, P.Y, P.Z );
      }
      Console.WriteLine("");
    }

    protected override void FillFrag( SubFile[] flies, int[] aref )
    {
      m_ve.Reset();

      int count = 0;
      while( m_ve.MoveNext() )
      {
        if( ( ++count ) % LBuf == 0 )
          Console.Write(".");

        IntPt P = PointFromBuf();

        int area = PC.GetArea( P.X, P.Y, P.Z );
        int fragno = 0;
        while( area >= aref[ fragno ] )
          fragno++;

        flies[ fragno ].AddPoint( P, area );
      }
      Console.WriteLine("");
    }

    private IntPt PointFromBuf()
    {
      if( m_rgb )
      {
        melvania.DxExport.FPointA p1 = (melvania.DxExport.FPointA) m_ve.Current;
        // The cast applies before the division, so X = 12345.6 gives 12345 / 100 = 123.
        int x = (int) p1.X / 100; 
        int y = (int) p1.Y / 100; 
        int z = (int) p1.Z / 100; 
        // Packs 5 bits per channel as R, G, B: R 255, G 128, B 0 give 31 << 10 plus 16 << 5 =
        // 32256.
        int a = p1.R/8;
        a <<= 5;
        a += p1.G/8;
        a <<= 5;
        a += p1.B/8;
        return new IntPt( x, y, z, a );
      }
      if( m_ve.HasA )
      {
        melvania.DxExport.FPointA p1 = (melvania.DxExport.FPointA) m_ve.Current;
        int x = (int) p1.X / 100; 
        int y = (int) p1.Y / 100; 
        int z = (int) p1.Z / 100; 
        int a = MyMath.FPack15bit( p1.A ) + 0x400;
        return new IntPt( x, y, z, a );
      }

      melvania.DxExport.FPoint p0 = (melvania.DxExport.FPoint) m_ve.Current;

      int x0 = (int) p0.X / 100;
      int y0 = (int) p0.Y / 100;
      int z0 = (int) p0.Z / 100;
      // Points without amplitude all get the packed amplitude of 10000.
      int a0 = MyMath.FPack15bit( 10000.0 ) + 0x400;

      return new IntPt( x0, y0, z0, a0 );
    }
  }
}
