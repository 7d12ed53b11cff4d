/*
 * Stores mesh items by name in a Hashtable. Adding a duplicate key throws, an unknown key returns
 * null, and Names returns a copy of the keys.
 */
using System.Collections;

using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.dx.DxInterfaces;

namespace melvania.rs.DxMesh
{
	public class XMeshData : IMeshData
	{
		private Hashtable mtbl;

		// =========
		// CLASS
		// =========
		public XMeshData()
		{
			mtbl = new Hashtable();
		}

		public void AddMesh(string key, IMeshItem msh)
		{
			mtbl.Add(key, msh);
		}

		public IMeshItem GetMeshItem(string key) 
		{
			return (IMeshItem)mtbl[key];
		}

		public ArrayList Names()
		{
			return new ArrayList(mtbl.Keys);
		}
	}
}
