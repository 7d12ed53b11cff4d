/*
 * Declares a reader that delivers data section by section and segment by segment, as int buffers
 * or BTXPoint arrays, optionally with column and row positions. Write-only properties set options,
 * and read-only ones report sizes, steps, counts and a matrix. SectPtr is an assembly-internal
 * record that holds a 64-bit offset and coil counters.
 */
namespace norlania.lib.math.io
{
    public interface IReadBTX
    {
        bool UseSections { set; }
        bool ApplyMatrix { set; }
        bool ApplyUnits { set; }
        int GapWidth { set; }
        int ReadMode { set; }
        bool HaveRGB { get; }
        int NColumns { get; }
        int MaxHSect { get; }
        int NSections { get; }
        int YMin { get; }
        int YMax { get; }
        double DX { get; }
        double DY { get; }
        long NPoints { get; }
        double[,] Matr { get; }
        int Units { get; }
        int NSegments { get; }

        bool StartNewSection( out int startcolumn, out int ystart, out int ncolumns, out int height );
        bool ReadNextSegment( out int[] buffer );
        bool ReadNextSegmentFloat( out BTXPoint[] buffer );
        bool ReadNextSegment( out int[] buffer, out int column, out int ystart, out int length );
        bool ReadNextSegmentFloat( out BTXPoint[] buffer, out int column, out int ystart, out int length );
        bool Seek( int column );
        void Reset();
        void Close();
    }

    struct SectPtr
    {
        internal long Offset;
        internal int StartCoil;
        internal int NCoils;
        internal int LCoil; // Limit
        internal int DCoil; // Displacement row
    }
}
