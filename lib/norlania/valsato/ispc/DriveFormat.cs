/*
 * Filesystem types a drive can report, with UNKNOWN as the zero default.
 */
namespace norlania.valsato.ispc
{
    public enum DriveFormat
    {
        UNKNOWN = 0,
        FAT16 = 1,
        FAT32 = 2,
        NTFS = 3,
        EXT4 = 4,
        MSDOS = 5,
        FUSE = 6,
    }
}
