/*
 * Declares a view refresh request addressed by a path string.
 */
namespace melvania.lib.GUIInterfaces {
    public interface IUpdateView {
        void UpdateView(string nsPath);
    }
}
