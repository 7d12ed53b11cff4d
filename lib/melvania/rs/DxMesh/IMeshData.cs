/*
 * Declares the contracts for mesh data: IMeshData finds IMeshItem objects by string key and lists
 * the available keys. Each item exposes its parameter structures, projection, color converters and
 * transform matrix, and builds a mesh through CreateMesh. The file also declares an internal set
 * of view options and three delegate types.
 */
#region Using directives

using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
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
using melvania.dx.DxInterfaces;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxProvider;

using melvania.DxExport;
using melvania.lib.Interfaces;

#endregion Using directives

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for IMeshData.
	/// </summary>
	public interface IMeshData
	{
		// search named item
		IMeshItem GetMeshItem(string key);
		// return datakeys
		ArrayList Names();
	}

	public interface IMeshItem
	{

		/// <summary>
		/// Provides access to RSPadM structure
		/// </summary>
		RSPadM GetRSPadM();

		IProjPoint GetPProj();
		IRPoint2Color ColorConverter(ColorConverterType type);

		/// <summary>
		/// Takes the same ColorConverterType key that ColorConverter accepts.
		/// </summary>
		void AddColorColorConverter(ColorConverterType type, IRPoint2Color val);

		Matr GetCTrans();

		Params GetParams();

		void SetCTrans(Matr ct);

		bool IsFixed();

		void SwapFixed();

		void SetRSPChanged();

		/// <summary>
		/// Takes an IProgress so that the caller can follow mesh construction.
		/// </summary>
		IMeshBuilder CreateMesh(IMeshParam m_mp, IProgress ipr);

	}
	internal interface IMeshOptions
	{
		bool Ortho { get; }
		bool Cull { get; }
		/// <summary>
		/// Declared as a float, unlike the two boolean options above it.
		/// </summary>
		float ZFarNear { get; }
	}
	public delegate bool MRCheckFace(int x, int y, int m, int dm);

	public delegate void SetViewHandler(GripType tp);

	public delegate void ToolEnd(Tool3D t);
}
