using System;
using System.Reflection;
using melvania.lib.GUIInterfaces;
using norlania.lib.math.geom;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// One edit of a mask, kept for undo and redo: the static method of type tp that makes the edit
	/// (called with the mask and then the arguments) and the one that repaints it (called with the
	/// arguments). A Start entry marks an edit that cannot be replayed: the mask as it is after it
	/// becomes the new starting point of the queue.
	/// </summary>
	public class XUndoI : XUndo
	{
		private string my_inv;
		public bool Start;

		public XUndoI(Type tp, string meth, string inv, object[] args) : base(tp, meth, args)
		{
			my_inv = inv;
		}

		public void Do(BitMask msk)
		{
			object[] a = new object[my_args.Length + 1];
			a[0] = msk;
			my_args.CopyTo(a, 1);
			my_tp.GetMethod(my_meth, BindingFlags.Public | BindingFlags.Static).Invoke(null, a);
		}

		public void Inv()
		{
			my_tp.GetMethod(my_inv, BindingFlags.Public | BindingFlags.Static).Invoke(null, my_args);
		}
	}
}
