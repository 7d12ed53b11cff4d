/*
 * Stores mesh items by string key in a Hashtable: AddMesh throws on a duplicate key, and
 * GetMeshItem returns null for a missing one.
 */
using System.Collections;
using melvania.lib.Gen;
using melvania.DxExport;

namespace melvania.rs.DxMesh
{
	public class XMeshData : IMeshData
	{
		Hashtable	mtbl;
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
			return (IMeshItem) mtbl[key];
		}

		public System.Collections.ArrayList	Names()
		{
			return new ArrayList(mtbl.Keys);
		}

	}
}
