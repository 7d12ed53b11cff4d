/*
 * Decodes a packed axis-orientation code into an axis index and a sign for each axis, and picks
 * one of three fixed codes from two flags.
 */
using System.Windows;
using System.Windows.Interop;
#region Подключение System

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Interop;
#endregion

namespace melvania.lib.Gen
{
public sealed class ScanOrient
{
public const int YUp = 78;
public const int ZUp_v2 = 66;
public const int ZUp_v1 = 38;

public static void Unpack( int _or, 
                      out int _cx, out int _sx, 
                      out int _cy, out int _sy,
                      out int _cz, out int _sz )
{
// Each axis takes a base-3 index, then one sign bit (0 gives +1, 1 gives -1); e.g. 78 unpacks to
// axes 0, 1, 2, all +1.
_cx = _or % 3;  _or /= 3;
_sx = 1 - ((_or & 1)<<1);  _or >>= 1;

_cy = _or % 3;  _or /= 3;
_sy = 1 - ((_or & 1)<<1);  _or >>= 1;

_cz = _or % 3;  _or /= 3;
_sz = 1 - ((_or & 1)<<1);
}

public static int Get( bool _zup, bool _v2 )
{
if( _zup )
	return _v2 ? ZUp_v2 : ZUp_v1;
return YUp;
}

} // end class ScanOrient 

} // namespace
