/*
 * Declares grips callback signatures; the clear variant also takes an integer.
 */
namespace melvania.lib.MaskView
{
   public delegate void GripsFoundHandler(MaskView obj, GripsTool fr);
   public delegate void  GripsClearHandler(MaskView obj, GripsTool fr, int i);
}
