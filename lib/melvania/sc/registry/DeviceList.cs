using System;
using System.Collections;
using System.IO;

namespace melvania.sc.registry
{
	/// <summary>Stores a device list. 
	/// Registers uses for signing to the events</summary>
	public class DeviceList:IEnumerable
	{
		//Array list of device info 
		protected ArrayList devices;
		/// <summary>
		/// Keyed by guid; RegisterDevice and RemoveAt keep it, name2device and devices in step.
		/// </summary>
		protected Hashtable guid2device;
		protected Hashtable name2device;
		protected ArrayList deviceTypes;

		/// <summary>
		/// Receives the final name, which may differ from the one supplied if it was already taken.
		/// </summary>
		public delegate void NewDeviceRegistered(string newName);

		public event NewDeviceRegistered DeviceRegistered;
		/// <summary>Constructor. Creates an empty list</summary>
		public DeviceList()
		{
			//initialize array list of device information
			devices=new ArrayList();
			//initialize device GUID hash table
			guid2device=new Hashtable();
			//initialize device name hash table
			name2device=new Hashtable();
		}

		/// <summary>Constructor. Creates a list and inits it from a given array
		/// </summary>
		public DeviceList(NamedUniqueEntityType[] devs)
		{
			// A null array is treated as empty; the +3 leaves spare capacity for later additions.
			int n=(devs==null?0:devs.Length);
			//initialize array list of device information
			devices=new ArrayList(n+3);
			//initialize device GUID hash table
			guid2device=new Hashtable(n+3);
			//initialize device name hash table
			name2device=new Hashtable(n+3);
			if(n>0)
			{
				// Uses noerr=false, so a guid clash with a name or type mismatch throws instead of
				// being logged.
				AddDevices(devs, false, TextWriter.Null);
			}
		}

		/// <summary>Adds a device to the registered (RIP/VIP) list
		/// Overrides the device name by New-Type-Nn if there 
		/// is a device with the same name but different GUID 
		/// </summary>
		/// <param name="ne">Device info</param>
		/// <param name="noerr">Generates exception in the case of device info
		/// logical error, if this parameter false</param>
		/// <param name="wr">Writer to output the result of the operation
		/// (additional device,name change, error) or null</param>
		public virtual int Add(NamedUniqueEntityType ne, bool noerr, TextWriter wr)
		{
			// A device without a name is named after its type, so a type clash later yields names
			// like Scanner1, Scanner2.
			if(ne.name==null) ne.name=ne.type;
			// No guid means the entry cannot clash by identity; AddGeneric assigns a fresh one.
			if(ne.guid==null) return AddGeneric(ne,noerr,wr);
			return AddUnique(ne,noerr,wr);
		}

		/// <param name="neg">Device info</param>
		/// <param name="noerr">Generates exception in the case of device info
		/// logical error, if this parameter false</param>
		/// <param name="wr">Writer to output the result of the operation
		/// (additional device,name change, error) or null</param>
		internal int AddGeneric(NamedUniqueEntityType neg, bool noerr, TextWriter wr)
		{
			NamedUniqueEntityType nei=(NamedUniqueEntityType)name2device[neg.name];
			// A taken name is replaced rather than rejected, so generic devices are always
			// registered.
			if(nei!=null) neg.name=NewName(neg.type);
			neg.guid=Guid.NewGuid().ToString();
			//device registration
			return RegisterDevice(neg,wr);
		}

		/// <param name="neu">Device info</param>
		/// <param name="noerr">Generates exception in the case of device info
		/// logical error, if this parameter false</param>
		/// <param name="wr">Writer to output the result of the operation
		/// (additional device,name change, error) or null</param>
		internal int AddUnique(NamedUniqueEntityType neu, bool noerr, TextWriter wr)
		{
			NamedUniqueEntityType nei=(NamedUniqueEntityType)name2device[neu.name];
			// Both lookups happen before any change, so a rejected entry leaves all three
			// collections untouched.
			NamedUniqueEntityType guidi=(NamedUniqueEntityType)guid2device[neu.guid];
			// A known guid is never registered again. The result is -1 only when the name lookup
			// and the guid lookup give the same object of the same type; every other case gives
			// -2.
			if(guidi!=null)
			{
				if(nei != null)
				{
					if(nei.type!=neu.type)
					{
						// Throws only when the caller asked for strict checking; otherwise the
						// clash is logged and -2 returned.
						if(!noerr) throw new Exception(MSG_Err);
						wr.WriteLine(MSG_MFail1,neu.type,guidi.name);
						return -2;
					}
					if(nei.Equals(guidi))
					{
						wr.WriteLine(MSG_MUpdate,neu.name);
						//the device description is updated
						return -1;
					}
					if(!noerr) throw new Exception(MSG_Err);
					wr.WriteLine(MSG_MFail1,neu.type,guidi.name);
					return -2;
				}
				wr.WriteLine(MSG_MFail1,neu.type,guidi.name);
				return -2;		//nothing to do
			}
			//generate a new name if the name is already in use
			if(nei != null) neu.name=NewName(neu.type);
			return RegisterDevice(neu,wr);
		}
		/// <summary>
		/// Returns the new list index (0 or more). The event fires before the entry is added to the
		/// list, so a handler sees the maps updated but not Count.
		/// </summary>
		internal int RegisterDevice(NamedUniqueEntityType ne,TextWriter wr)
		{
			guid2device[ne.guid]=ne;
			name2device[ne.name]=ne;
			if(DeviceRegistered!=null) DeviceRegistered(ne.name);
			return devices.Add(ne);
		}

		/// <summary>Removes one device
		/// </summary>
		/// <param name="idx">Device index</param>
		/// <returns>true,if the operation was successful</returns>
		public bool RemoveAt(int idx)
		{
			// Out-of-range indexes are reported as false instead of throwing.
			if(idx<0||idx>=devices.Count) return false;
			NamedUniqueEntityType entry=(NamedUniqueEntityType)devices[idx];
			// Both map entries go too, so the name and guid can be used again.
			guid2device.Remove(entry.guid);
			name2device.Remove(entry.name);
			devices.RemoveAt(idx);
			return true;
		}

		/// <summary>Adds a list of devices</summary>
		/// <param name="dlist">Device info array</param>
		/// <param name="noerr">Generates exception in the case of device info
		/// logical error, if this parameter false</param>
		/// <param name="wr">Writer to output the result of the operation
		/// (additional device,name change, error) or null</param>
		public virtual bool AddDevices(NamedUniqueEntityType[] dlist,bool noerr, TextWriter wr)
		{
			bool ret=true;
			if(dlist!=null)
				foreach(NamedUniqueEntityType d in dlist) ret&=(Add(d,noerr,wr)>=-1);
			return ret;
		}

		/// <summary>Get the new device name by the given prefix</summary>
		/// <param name="defNamePrefix">Prefix (type of device)</param>
		public string NewName(string defNamePrefix)
		{
			int i=1;
			// Takes the first free suffix, not the highest: with Scanner1 and Scanner3 taken,
			// "Scanner" gives Scanner2.
			for(i=1;name2device.ContainsKey(defNamePrefix+i);i++);
			return defNamePrefix+i;
		}

		/// <summary>Is device name already existed?</summary>
		/// <param name="name">Device name</param>
		/// <returns>True, if device with the given name is already in the list</returns>
		public bool NameExists(string name)
		{
			return name2device.ContainsKey(name);
		}
		/// <summary>Is device GUID already existed?</summary>
		/// <param name="_guid">Device Guid</param>
		/// <returns>True, if device with the given guid is already in the list</returns>
		public bool GuidExists(string _guid)
		{
			return guid2device.ContainsKey(_guid);
		}

		/// <summary> Get the device by name</summary>
		public NamedUniqueEntityType DeviceByName(string id)
		{
			return (NamedUniqueEntityType)name2device[id];
		}
        
		/// <summary> Get the device by guid</summary>
		public NamedUniqueEntityType DeviceByGuid(string _guid)
		{
			return (NamedUniqueEntityType)guid2device[_guid];
		}

		public IEnumerator GetEnumerator()
		{
			return devices.GetEnumerator();
		}

		/// <summary>Number of devices </summary>
		public int Count
		{get{return devices.Count;}}

		/// <summary>List of all devices</summary>
		public NamedUniqueEntityType[] Devices
		{
			get
			{
				// A new array each call, so callers may change it without affecting the list; the
				// device objects are shared.
				NamedUniqueEntityType[] ret=new NamedUniqueEntityType[devices.Count];
				devices.CopyTo(ret,0);
				return ret;
			}
		}

		/// <summary>List of all devices, Sorted on names</summary>
		public string[] DeviceNames
		{
			get
			{
				// The names are sorted in a copy, so the order of devices and indexes stays as
				// registered.
				ArrayList x=new ArrayList(Count);
				foreach(NamedUniqueEntityType ne in devices) x.Add(ne.name);
				x.Sort();
				string[] ret=new string[Count];
				x.CopyTo(ret,0);
				return ret;
			}
		}
		public NamedUniqueEntityType this[int i]
		{get{return (NamedUniqueEntityType)devices[i];}}

		public void AddDeviceTypes(string[] names)
		{
			if(deviceTypes==null) deviceTypes=new ArrayList();
			deviceTypes.AddRange(names);
		}
		public string[] DeviceTypes
		{
			get
			{
				// Null, not an empty array, until AddDeviceTypes has been called.
				if(deviceTypes==null)return null;
				string[] ret=new string[deviceTypes.Count];
				// Sorts the stored list in place, so later reads return the same order.
				deviceTypes.Sort();
				deviceTypes.CopyTo(ret,0);
				return ret;
			}
		}
		private const string MSG_MFail1
			="Adding {0}'s guid is already used for {1}";
		private const string MSG_MFail2
			="Adding {0} matched by guid is not matched by name";
		private const string MSG_MUpdate
			="Device {0} description is updated";
		private const string MSG_Err
			="HW Config file is corrupted";
	}

	public class ScannerRegEntry
	{
		internal ScannerType m_stScannerType;
		public ScannerRegEntry(ScannerType st)
		{
			m_stScannerType=st;
		}
	
		public string ScannerBaseConfigFile
		{
			get{return m_stScannerType.ScannerBaseConfig.file;}
		}
	}

	public abstract class NamedDeviceList:DeviceList
	{
		protected const string cstrIncorrectRemoved="Previously registered device type: {2} id: {0}, name : {1}, is removed";

		protected abstract bool PrevExists(NamedUniqueEntityType ne,TextWriter wr);

		protected int GetIndexById(string strId)
		{
			for(int k=0;k<Count;k++)
			{
				if(this[k].id==strId) return k;
			}
			return -1;
		}

		protected int GetIndexByGUID(string strGUID)
		{
			for(int k=0;k<Count;k++)
			{
				if(this[k].guid==strGUID) return k;
			}
			return -1;
		}

		/// <summary>Removes incorrect previously registered entry
		/// </summary>
		/// <param name="ne">device</param>
		/// <param name="noerr">add on error</param>
		/// <param name="wr">TextWriter</param>
		/// <returns>-1 if the operation was successful</returns>
		public override int Add(NamedUniqueEntityType ne,bool noerr, TextWriter wr)
		{
			// PrevExists may remove a stale entry with the same guid before the base Add runs.
			bool bPrevExists=PrevExists(ne,wr);
			if(!bPrevExists) return base.Add(ne,noerr,wr);
			for(int k=0;k<Count;k++)
			{
				if(String.Equals(this[k].id,ne.id)) RemoveAt(k);
			}
			wr.WriteLine(cstrIncorrectRemoved,
				ne.id,ne.name,ne.type);
			// The entry is re-added after the old one with the same id is removed; -1 is returned
			// whatever the base Add gives.
			base.Add(ne,noerr,wr);
			return -1;
		}

	}

  /// <summary>
  /// Scanner registration class derived from DeviceList
  /// </summary>
	public class ScannerList:NamedDeviceList
	{
		public ScannerList(ScannerType[] arrScanners)
		{
			AddDevices(arrScanners,false,TextWriter.Null);
		}

    /// <summary>
    /// ScannerList indexer by scanner id (not guid, may exist)
    /// </summary>
		public ScannerRegEntry this[string strId]
		{
			get
			{
				int k=GetIndexById(strId);
				// Looks up by id, not guid; a new wrapper is created on each call.
				if(k < 0) return null;
				else return new ScannerRegEntry((ScannerType)this[k]);
			}
		}

		protected override bool PrevExists(NamedUniqueEntityType ne,TextWriter wr)
		{
			bool bPrevExists = false;
			ScannerRegEntry sre=this[ne.id];
			if(sre==null)
			{
				// No entry has this id, but one may still hold its guid; it is removed so the base
				// Add does not reject the new entry as a guid clash.
				int k=GetIndexByGUID(ne.guid);
				if(k>=0)
				{
					RemoveAt(k);
					wr.WriteLine(cstrIncorrectRemoved,
						ne.id,ne.name,ne.type);
				}
			}
			if(sre!=null) bPrevExists=true;
			return bPrevExists;
		}
  }
}
