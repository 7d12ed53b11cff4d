/*
 * Hashtable of hardware parameters keyed by name, with typed get, set and sync helpers.
 * PrepareForScan syncs every parameter and returns TimeStamp.Zero; ResetAll resets each one.
 */
using System.Collections;

namespace melvania.sc.ScanLib
{
	using melvania.lib.HWEnv;

	public  class HParameterSet : Hashtable, IHParameterSet
	{
		
		public HParameterSet()
		{
		}
		
		public void AddHParameter( IHardwareParameter cp)
		{
			// Hashtable.Add throws ArgumentException when a parameter with the same name is
			// already present.
			Add( cp.Name, cp);
		}

		public bool SetHParameter( string _id, int _val)
		{
			((IHardwareParameter)this[_id]).SValue = _val;
			return true;
		}

		public void SyncHParameter( string _id)
		{
			HParameterItem( _id).Sync();
		} 

		public int GetHParameter( string _id)
		{
			return ((IHardwareParameter)this[_id]).SValue;
		}

		public IHardwareParameter HParameterItem( string name)
		{
			return (IHardwareParameter)this[name];
		}

		public void ListHParameters()
		{
			IDictionaryEnumerator ide =  GetEnumerator();
			while( ide.MoveNext())
			{
				HWEnv.WriteLine( ide.Key.ToString());

			}
		}


		public TimeStamp PrepareForScan()
		{
			foreach( DictionaryEntry de in this)
			{
				((IHardwareParameter)de.Value).Sync();
			}

			return TimeStamp.Zero;
		}

		public void ResetAll()
		{
			foreach( DictionaryEntry de in this)
			{
				((IHardwareParameter)de.Value).Reset();
			}
		}
	}
}
