/*
 * Stores a type, a method name and an argument array as one step for IUndo's addUndo or addRedo.
 * It exposes them read-only.
 */
using System;

namespace melvania.lib.GUIInterfaces {

	public class XUndo {
		protected Type my_tp;
		protected string my_meth;
		protected object[] my_args;

		public object Obj {
			get { return my_tp; }
		}
		public Type ObjType {
			get { return my_tp; }
		}
		public string ObjMeth {
			get { return my_meth; }
		}
		public object[] ObjArgs {
			get { return my_args; }
		}

		public XUndo(Type tp, string meth, object[] args) {
			my_tp = tp;
			my_meth = meth;
			my_args = args;
		}
	}
}
