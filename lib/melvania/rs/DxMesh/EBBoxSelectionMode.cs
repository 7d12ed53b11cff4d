#region Using directives

using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Drawing.Drawing2D;

using norlania.lib.math.geom;
using norlania.lib.math;

using melvania;
using melvania.lib.RSParm;
using melvania.lib.Gen;
using melvania.lib.Winc;
using melvania.lib.Resources;
using melvania.lib.GUIInterfaces;

using melvania.dx;
using melvania.dx.DxControl;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxProvider;
using melvania.lib.Interfaces;

#endregion Using directives

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for EBBoxSelectionMode.
	/// </summary>
	public enum EBBoxSelectionMode { Intersection, Addition, None }
}
