/*
 * gdi32.c - a plain stand-in for the GDI calls of gdi32.dll that the 2D views make through
 * melvania.lib.Winc.NativeMethods to draw their XOR rubber bands (box, lasso, grip cross,
 * BmpView's drag rectangle) straight onto the window: CreatePen, SelectObject, SetROP2,
 * MoveToEx, LineTo, DeleteObject. It draws nothing: the views repaint themselves through
 * System.Drawing, and the tools' results do not depend on these calls.
 *
 * Build:  gcc -shared -fPIC -O2 -o libgdi32.so gdi32.c
 * Mono finds it for DllImport("gdi32.dll") as libgdi32.so beside the exe (or on LD_LIBRARY_PATH).
 */
#define R2_COPYPEN 13

int CreatePen(int style, int width, unsigned color) { (void)style; (void)width; (void)color; return 1; }
int SelectObject(int hdc, int obj) { (void)hdc; (void)obj; return 0; }
int SetROP2(int hdc, int mode) { (void)hdc; (void)mode; return R2_COPYPEN; }
int MoveToEx(int hdc, int x, int y, int pt) { (void)hdc; (void)x; (void)y; (void)pt; return 1; }
int LineTo(int hdc, int x, int y) { (void)hdc; (void)x; (void)y; return 1; }
int DeleteObject(int obj) { (void)obj; return 1; }
