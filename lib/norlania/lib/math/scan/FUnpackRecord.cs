/*
 * Unpacker signature: record and output pointers plus worker id, returning the point count.
 */
namespace norlania.lib.math.scan {
	public unsafe delegate int FUnpackRecord(int* Rec, int* Buf, int id);
}
