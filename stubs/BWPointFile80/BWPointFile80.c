/*
 * BWPointFile80.c - a small stand-in for BWPointFile80.dll, the native point-file
 * library that cannot be had. It writes and reads a file layout of its own (not the
 * maker's). Of the entry points Brimeto/Native/UnsafeNativeMethods.cs declares, it exports the
 * writer that BTX2TZS uses through Brimeto/BWPointFile/BWPointFile.cs (CreateScene, PutColumn,
 * CloseNewScene) and the readers that read such a file back (Open, GetNumberColumns,
 * GetNumberRows, IsMeters, GetColumn, Close).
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
 */
#include <stdio.h>
#include <string.h>
#include <stdint.h>

#define BWP_EXPORT __attribute__((visibility("default")))

/* Mirrors C# struct IntensityPoint (lib/IntensityPoint.cs): sequential,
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

/* Writes one column: g_rows points, row 0 first. */
static int write_column(int col, const IntensityPoint *pts)
{
    unsigned char rec[RECORD_SIZE];
    int row;
    if (!g_file || !g_writable || !pts) return 0;
    for (row = 0; row < g_rows; row++) {
        if ((row == 0 || !g_bycolumn) && fseek(g_file, slot_offset(col, row), SEEK_SET) != 0)
            return 0;
        pack_point(rec, &pts[row]);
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

/* pointBuffer holds one column: g_rows points, row 0 first. */
BWP_EXPORT int BWPAPI_PutColumn(int columnIndex, const IntensityPoint *pointBuffer)
{
    if (columnIndex < 0 || columnIndex >= g_columns) return 0;
    return write_column(columnIndex, pointBuffer);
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
