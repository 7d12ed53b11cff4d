/*
 * Holds one mesh item's scan data, projection, transform, fixed flag and parameters, and caches
 * color converters by type. Public flags bCtChanged and bRSPChanged mark changes; SetRSPChanged
 * raises the second and SetCTrans clears the first.
 */
using System;
using System.Collections;

using norlania.lib.math.geom;
using melvania.lib.RSParm;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

using melvania.dx.DxInterfaces;
using melvania.DxExport;

namespace melvania.rs.DxMesh
{
	public class MeshItemLS : IMeshItem
	{
		private RSPadM rsp;
		private IProjPoint pproj;
		private bool bfix;
		private Matr ctr;
		private Hashtable ccht;
		private Params prm;

		public bool bCtChanged = false;
		public bool bRSPChanged = false;
		
		// =========
		// CLASS
		// =========
		public MeshItemLS(RSPadM _rsp, IProjPoint _pproj, Matr _ct, bool _fx, Params _prm)
		{
			rsp = _rsp;
			pproj = _pproj;
			bfix = _fx;
			ctr = _ct;
			prm = _prm;
			ccht = new Hashtable();
			bCtChanged = false;
			bRSPChanged = false;
		}

		public  RSPadM GetRSPadM()
		{
			return rsp;
		}
		public  IProjPoint GetPProj()
		{
			return pproj;
		}

		/// <summary>
		/// An unknown type is cached as null and null is returned, so later calls return that
		/// cached entry until AddColorColorConverter replaces it.
		/// </summary>
		public IRPoint2Color ColorConverter(ColorConverterType type)
		{
			if (ccht.Contains(type)) return (IRPoint2Color)ccht[type];
			IRPoint2Color p2c = null;
			ccht.Add(type, p2c);
			return p2c;
		}

		public void AddColorColorConverter(ColorConverterType type, IRPoint2Color val)
		{
			if (ccht.ContainsKey(type)) ccht[type] = val;
			else ccht.Add(type, val);
		}

		public  Matr GetCTrans()
		{
			return ctr;
		}
		public Params GetParams()
		{
			return prm;
		}
		/// <summary>
		/// Replacing the matrix also clears bCtChanged.
		/// </summary>
		public  void SetCTrans(Matr ct)
		{
			bCtChanged = false;
			ctr = ct;
		}

		public  bool IsFixed()
		{
			return bfix;
		}
		public  void SwapFixed() { bfix = !bfix; }

		public void SetRSPChanged() { bRSPChanged = true; }

		/// <summary>
		/// m_mp must be a MeshParamNF or the cast throws InvalidCastException. The build uses the
		/// "ExportMask" bit mask of the item's RSPadM.
		/// </summary>
		public IMeshBuilder CreateMesh(IMeshParam m_mp, melvania.lib.Gen.IProgress ipr)
		{
			RSPadM rsp = GetRSPadM();
			IProjPoint pproj = GetPProj();
			return ((MeshParamNF)m_mp).MMBuild(rsp, pproj, null, rsp.GetBedBitMask("ExportMask"), null);
		}
	}
}
