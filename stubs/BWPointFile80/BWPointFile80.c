/*
 * BWPointFile80.c - a small stand-in for BWPointFile80.dll, the native point-file
 * library that cannot be had. It writes and reads a file layout of its own (not the
 * maker's), and exports only the entry points the C# code calls
 * (Brimeto/Native/UnsafeNativeMethods.cs via Brimeto/BWPointFile/BWPointFile.cs).
 *
 * Build:  gcc -shared -fPIC -O2 -o libBWPointFile80.so BWPointFile80.c
 * Mono finds it for DllImport("BWPointFile80.dll") as libBWPointFile80.so beside the exe
 * (or on LD_LIBRARY_PATH).
 *
 * File layout (all little-endian, as written by x86/x64):
 *   header, 32 bytes: char magic[4] = "BWPF"; int32 version = 1; int32 columns (scene width);
 *                     int32 rows (scene height); int32 meters (1/0); int32 byColumn (1/0);
 *                     double rangeMax
 *   points, 26 bytes each: double x, y, z; uint16 intensity. columns*rows of them, column
 *                     after column when byColumn (index col*rows+row), else row after row
 *                     (index row*columns+col). Slots never written stay zero (fillers).
 *
 * Calling convention cdecl; C# bool is a 4-byte BOOL (int); strings are ANSI char*.
 * One file is open at a time, as the API implies. Functions return 1 on success, 0 on failure.
 * The readers (GetNumberColumns, GetNumberRows, IsMeters, GetColumn) serve reading a file back.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define BWP_EXPORT __attribute__((visibility("default")))

/* Mirrors C# struct IntensityPoint (050_norlanialibmath/src/IntensityPoint.cs): sequential,
   default packing: three doubles then a ushort, 32 bytes with padding. */
typedef struct {
    double x;
    double y;
    double z;
    uint16_t intensity;
} IntensityPoint;

#define HEADER_SIZE 32
#define RECORD_SIZE 26

static FILE *g_file;        /* the one open file */
static int g_writable;      /* opened by CreateScene or Open(.., TRUE) */
static int32_t g_columns, g_rows, g_meters, g_bycolumn;
static double g_rangemax;

static void close_file(void)
{
    if (g_file) fclose(g_file);
    g_file = NULL;
    g_writable = 0;
    g_columns = g_rows = g_meters = g_bycolumn = 0;
    g_rangemax = 0.0;
}

static long slot_offset(int col, int row)
{
    long index = g_bycolumn ? (long)col * g_rows + row : (long)row * g_columns + col;
    return HEADER_SIZE + index * RECORD_SIZE;
}

static void pack_point(unsigned char *rec, const IntensityPoint *p)
{
    memcpy(rec, &p->x, 8);
    memcpy(rec + 8, &p->y, 8);
    memcpy(rec + 16, &p->z, 8);
    memcpy(rec + 24, &p->intensity, 2);
}

/* Writes n points that lie in consecutive slots of one line starting at (col,row):
   down a column (stepCol 0) or along a row (stepCol 1). */
static int write_line(int col, int row, int stepCol, int n, const IntensityPoint *pts)
{
    int contiguous = (stepCol == 0) == (g_bycolumn != 0);
    unsigned char rec[RECORD_SIZE];
    int i;
    if (!g_file || !g_writable || !pts) return 0;
    for (i = 0; i < n; i++) {
        if (i == 0 || !contiguous)
            if (fseek(g_file, slot_offset(col + i * stepCol, row + i * (1 - stepCol)), SEEK_SET) != 0)
                return 0;
        pack_point(rec, &pts[i]);
        if (fwrite(rec, RECORD_SIZE, 1, g_file) != 1) return 0;
    }
    return 1;
}

BWP_EXPORT int BWPAPI_CreateScene(const char *pszSceneFile, int32_t nSceneWidth, int32_t nSceneHeight,
                                  double dRangeMax, int byMeter, int bByColumn)
{
    unsigned char hdr[HEADER_SIZE];
    int32_t version = 1;
    close_file();
    if (!pszSceneFile || nSceneWidth <= 0 || nSceneHeight <= 0) return 0;
    g_file = fopen(pszSceneFile, "w+b");
    if (!g_file) return 0;
    g_writable = 1;
    g_columns = nSceneWidth;
    g_rows = nSceneHeight;
    g_meters = byMeter ? 1 : 0;
    g_bycolumn = bByColumn ? 1 : 0;
    g_rangemax = dRangeMax;

    memcpy(hdr, "BWPF", 4);
    memcpy(hdr + 4, &version, 4);
    memcpy(hdr + 8, &g_columns, 4);
    memcpy(hdr + 12, &g_rows, 4);
    memcpy(hdr + 16, &g_meters, 4);
    memcpy(hdr + 20, &g_bycolumn, 4);
    memcpy(hdr + 24, &g_rangemax, 8);
    /* Size the file to the full grid so unwritten slots read back as zero fillers. */
    if (fwrite(hdr, HEADER_SIZE, 1, g_file) != 1
        || fseek(g_file, slot_offset(g_columns - 1, g_rows - 1) + RECORD_SIZE - 1, SEEK_SET) != 0
        || fputc(0, g_file) == EOF) {
        close_file();
        return 0;
    }
    return 1;
}

/* pointBuffer holds one row: g_columns points. */
BWP_EXPORT int BWPAPI_PutRow(int rowIndex, const IntensityPoint *pointBuffer)
{
    if (rowIndex < 0 || rowIndex >= g_rows) return 0;
    return write_line(0, rowIndex, 1, g_columns, pointBuffer);
}

/* pointBuffer holds one column: g_rows points, row 0 first. */
BWP_EXPORT int BWPAPI_PutColumn(int columnIndex, const IntensityPoint *pointBuffer)
{
    if (columnIndex < 0 || columnIndex >= g_columns) return 0;
    return write_line(columnIndex, 0, 0, g_rows, pointBuffer);
}

BWP_EXPORT int BWPAPI_PutPoint(uint16_t *columnIndex, uint16_t *rowIndex, IntensityPoint *returnPointP)
{
    if (!columnIndex || !rowIndex || !returnPointP) return 0;
    if (*columnIndex >= g_columns || *rowIndex >= g_rows) return 0;
    return write_line(*columnIndex, *rowIndex, 0, 1, returnPointP);
}

BWP_EXPORT int BWPAPI_CloseNewScene(void)
{
    int ok = g_file != NULL && fflush(g_file) == 0;
    close_file();
    return ok;
}

/* Opens an existing file written by this library; bWrite allows the Put functions on it. */
BWP_EXPORT int BWPAPI_Open(const char *pszFilename, int bWrite)
{
    unsigned char hdr[HEADER_SIZE];
    int32_t version;
    long size;
    close_file();
    if (!pszFilename) return 0;
    g_file = fopen(pszFilename, bWrite ? "r+b" : "rb");
    if (!g_file) return 0;
    if (fread(hdr, HEADER_SIZE, 1, g_file) != 1 || memcmp(hdr, "BWPF", 4) != 0) {
        close_file();
        return 0;
    }
    memcpy(&version, hdr + 4, 4);
    memcpy(&g_columns, hdr + 8, 4);
    memcpy(&g_rows, hdr + 12, 4);
    memcpy(&g_meters, hdr + 16, 4);
    memcpy(&g_bycolumn, hdr + 20, 4);
    memcpy(&g_rangemax, hdr + 24, 8);
    fseek(g_file, 0, SEEK_END);
    size = ftell(g_file);
    if (version != 1 || g_columns <= 0 || g_rows <= 0
        || size < slot_offset(g_columns - 1, g_rows - 1) + RECORD_SIZE) {
        close_file();
        return 0;
    }
    g_writable = bWrite ? 1 : 0;
    return 1;
}

BWP_EXPORT int BWPAPI_Close(void)
{
    int ok = g_file != NULL;
    close_file();
    return ok;
}

BWP_EXPORT uint16_t BWPAPI_GetNumberColumns(void)
{
    return g_file ? (uint16_t)g_columns : 0;
}

BWP_EXPORT uint16_t BWPAPI_GetNumberRows(void)
{
    return g_file ? (uint16_t)g_rows : 0;
}

BWP_EXPORT int BWPAPI_IsMeters(void)
{
    return g_file != NULL && g_meters;
}

/* Fills ptr with one column: g_rows points, row 0 first. */
BWP_EXPORT int BWPAPI_GetColumn(int colIndex, IntensityPoint *ptr)
{
    unsigned char rec[RECORD_SIZE];
    int row;
    if (!g_file || !ptr || colIndex < 0 || colIndex >= g_columns) return 0;
    for (row = 0; row < g_rows; row++) {
        if (fseek(g_file, slot_offset(colIndex, row), SEEK_SET) != 0
            || fread(rec, RECORD_SIZE, 1, g_file) != 1) return 0;
        memcpy(&ptr[row].x, rec, 8);
        memcpy(&ptr[row].y, rec + 8, 8);
        memcpy(&ptr[row].z, rec + 16, 8);
        memcpy(&ptr[row].intensity, rec + 24, 2);
    }
    return 1;
}

static void put_le(unsigned char *p, uint32_t v, int n)
{
    int i;
    for (i = 0; i < n; i++) p[i] = (unsigned char)(v >> (8 * i));
}

/* Saves the open file's intensities as an 8-bit grey BMP, one pixel per slot: columns across,
   row 0 at the top, scaled so the largest intensity is 255; fillers (x=y=z=0) are black. */
BWP_EXPORT int BWPAPI_SaveBitmapToFile(const char *imgFile)
{
    uint16_t *grey;
    unsigned char rec[RECORD_SIZE], hdr[54 + 1024], *line;
    long n = (long)g_columns * g_rows, i;
    int stride, row, col, ok = 1;
    uint16_t maxI = 0;
    FILE *out;
    if (!g_file || !imgFile) return 0;
    grey = calloc((size_t)n, sizeof *grey);
    stride = (g_columns + 3) & ~3;
    line = calloc((size_t)stride, 1);
    if (!grey || !line || fseek(g_file, HEADER_SIZE, SEEK_SET) != 0) ok = 0;
    /* Read every slot in file order, keeping intensities in row-major order. */
    for (i = 0; ok && i < n; i++) {
        double x, y, z;
        uint16_t in;
        long r = g_bycolumn ? i % g_rows : i / g_columns;
        long c = g_bycolumn ? i / g_rows : i % g_columns;
        if (fread(rec, RECORD_SIZE, 1, g_file) != 1) { ok = 0; break; }
        memcpy(&x, rec, 8); memcpy(&y, rec + 8, 8); memcpy(&z, rec + 16, 8);
        memcpy(&in, rec + 24, 2);
        if (x == 0.0 && y == 0.0 && z == 0.0) in = 0;
        grey[r * g_columns + c] = in;
        if (in > maxI) maxI = in;
    }
    out = ok ? fopen(imgFile, "wb") : NULL;
    if (!out) ok = 0;
    if (ok) {
        memset(hdr, 0, sizeof hdr);
        hdr[0] = 'B'; hdr[1] = 'M';
        put_le(hdr + 2, 54 + 1024 + (uint32_t)stride * g_rows, 4); /* file size */
        put_le(hdr + 10, 54 + 1024, 4);                            /* pixel data offset */
        put_le(hdr + 14, 40, 4);                                   /* BITMAPINFOHEADER */
        put_le(hdr + 18, (uint32_t)g_columns, 4);
        put_le(hdr + 22, (uint32_t)g_rows, 4);                     /* bottom-up */
        put_le(hdr + 26, 1, 2);
        put_le(hdr + 28, 8, 2);
        put_le(hdr + 34, (uint32_t)stride * g_rows, 4);
        put_le(hdr + 46, 256, 4);
        for (i = 0; i < 256; i++)
            hdr[54 + 4 * i] = hdr[55 + 4 * i] = hdr[56 + 4 * i] = (unsigned char)i;
        ok = fwrite(hdr, sizeof hdr, 1, out) == 1;
        for (row = g_rows - 1; ok && row >= 0; row--) {
            for (col = 0; col < g_columns; col++) {
                uint32_t v = grey[(long)row * g_columns + col];
                line[col] = maxI ? (unsigned char)((v * 255u + maxI / 2) / maxI) : 0;
            }
            ok = fwrite(line, (size_t)stride, 1, out) == 1;
        }
        if (fclose(out) != 0) ok = 0;
    }
    free(grey);
    free(line);
    return ok;
}
