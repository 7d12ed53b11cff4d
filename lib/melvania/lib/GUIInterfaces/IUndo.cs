/*
 * Declares an undo and redo store fed with XUndo steps or UBracket markers, plus an accessor for
 * reaching it.
 */
namespace melvania.lib.GUIInterfaces {
	public enum UBracket {
		Start,
		End
	}

	public interface IUndo {
		void addUndo(XUndo u);
		void addUndo(UBracket br);
		void addRedo(XUndo u);
		void addRedo(UBracket br);
		void clearRedo();
		void clearUndo();
		void Init();
		bool HasInfo();
	}

	public interface IGetIUndo {
		IUndo GetIUndo();
	}
}
