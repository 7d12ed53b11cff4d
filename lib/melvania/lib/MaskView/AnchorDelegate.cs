/*
 * Declares set and clear callback signatures taking a MaskView and AnchorTool.
 */
namespace melvania.lib.MaskView
{
   public delegate void AnchorSetHandler(MaskView obj, AnchorTool fr);
   public delegate void AnchorClearHandler(MaskView obj, AnchorTool fr);
}
