/*
 * Handler signature taking a sender object and EVProcPreviewEndArgs.
 */
namespace norlania.lib.math.scan
{
	public delegate void EVProcPreviewEnd(object ob, EVProcPreviewEndArgs args);
}
