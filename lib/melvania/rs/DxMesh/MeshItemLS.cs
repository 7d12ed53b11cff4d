/*
 * Holds one mesh item's RSPadM source, projection, transform matrix, parameters and a fixed flag,
 * and builds its mesh when asked. Color converters are cached per converter type in a Hashtable.
 * Asking for a type that has no converter stores a null entry, which a later
 * AddColorColorConverter call overwrites. CreateMesh takes the source's "ExportMask" bed bit mask
 * and passes it, with the source and projection, to the mesh parameters' MMBuild.
 */
using System;
using System.Collections;
using norlania.lib.math.geom;

using melvania.lib.Gen;
using melvania.dx.DxInterfaces;
using melvania.DxExport;

namespace melvania.rs.DxMesh
{
	public class MeshItemLS : IMeshItem
	{
		private norlania.lib.math.geom.RSPadM	rsp = null;
		private melvania.lib.Interfaces.IProjPoint	pproj = null;
		private bool	bfix = false;
		private norlania.lib.math.geom.Matr ctr = null;
		private Hashtable	ccht = null;
		private melvania.lib.RSParm.Params prm = null;
		public bool bCtChanged = false;
		public bool bRSPChanged = false;

		public MeshItemLS(norlania.lib.math.geom.RSPadM _rsp, melvania.lib.Interfaces.IProjPoint _pproj, norlania.lib.math.geom.Matr _ct, bool _fx,
			melvania.lib.RSParm.Params _prm)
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

		public norlania.lib.math.geom.RSPadM GetRSPadM()
		{
			return rsp;
		}

		public melvania.lib.Interfaces.IProjPoint GetPProj()
		{
			return pproj;
		}

		public IRPoint2Color ColorConverter(melvania.dx.DxInterfaces.ColorConverterType type)
		{
			// A type that was looked up once before without a converter has a null entry, so this
			// also returns null for it.
			if (ccht.Contains(type)){
				return (IRPoint2Color)ccht[type];
			}
			IRPoint2Color val = null;
			// Records the miss as a null entry, so AddColorColorConverter later takes its replace
			// branch instead of a duplicate Add that would throw.
			ccht.Add(type, val);
			return val;
		}

		public void AddColorColorConverter(melvania.dx.DxInterfaces.ColorConverterType type, IRPoint2Color val)
		{
			if (ccht.ContainsKey(type)){
				ccht[type] = val;
				return;
			}
			ccht.Add(type, val);
		}



		public norlania.lib.math.geom.Matr GetCTrans()
		{
			return ctr;
		}

		public melvania.lib.RSParm.Params GetParams()
		{
			return prm;
		}
		public void SetCTrans(norlania.lib.math.geom.Matr ct)
		{
			// Setting a transform clears bCtChanged.
			bCtChanged = false;
			ctr = ct;
		}

		public bool IsFixed()
		{
			return bfix;
		}

		public void SwapFixed()
		{
			bfix = !bfix;
		}

		public void SetRSPChanged()
		{
			bRSPChanged = true;
		}

		public IMeshBuilder CreateMesh(IMeshParam m_mp, IProgress ipr)
		{
			norlania.lib.math.geom.RSPadM rsp = GetRSPadM();
			melvania.lib.Interfaces.IProjPoint pproj = GetPProj();
			BitMask bedMask = rsp.GetBedBitMask("ExportMask");

			// m_mp must be a MeshParamNF, or the cast throws InvalidCastException.
			return ((MeshParamNF)m_mp).MMBuild(rsp, pproj, null, bedMask, null);
		}
	}
}
