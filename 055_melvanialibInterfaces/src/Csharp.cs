/*
 * Declares callback types that look up a color or image coordinates for a 3D point and report
 * success through ok or the return value, plus parameterless and string event handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using norlania.lib.math.geom;
using System.Xml.Serialization;


namespace melvania.lib.Interfaces
{
    public delegate Color FGetColor(VD3 pt, out Boolean ok);
    public delegate Color FGetColorUV(VD3 pt, out List<Point4D<Int32>> photoUVInfo, out Boolean ok);
    public delegate Boolean FGetUV(VD3 pt, out Int32 camID, out Int32 imgID, out Int32 u, out Int32 v);
    public delegate void GeneralHandler();
    public delegate void GeneralStringHandler(String _s);
}
