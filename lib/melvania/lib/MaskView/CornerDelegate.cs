/*
 * Declares corner callback signatures; the clear variant also takes an integer.
 */
namespace melvania.lib.MaskView
{
   public delegate void CornerFoundHandler(MaskView obj, CornerTool fr);
   public delegate void CornerClearHandler(MaskView obj, CornerTool fr, int i);
}
