/*
 * Keeps a hardware parameter as two integers: the value callers set and the value last written to
 * hardware. Setting a value that differs from a known hardware value marks the pair
 * unsynchronized. Sync calls the subclass's _Sync only when out of sync, then copies the set value
 * into the hardware slot. Reset forgets the hardware value, so the next Sync writes again.
 */
using System;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib {

    public abstract class HParameter : IHardwareParameter {

        protected int _SValue;
        protected int _HValue;
        protected bool _HasSValue;
        protected bool _HasHValue;
        protected bool _IsSynchronized;
        protected bool _EmulationMode;

        public string id;

        protected HParameter(string _id) {id = _id;}

        public abstract void _Sync();
        public string Name {get {return id.ToString();}}
        public virtual string FullName {get {return Name;}}

        public virtual int SValue {
            get {
                if(_HasSValue) {return _SValue;}
                throw new Exception("Attempt to retrieve unexistent SValue for"+FullName);
            }
            set {
                _SValue = value;
                // With no hardware value yet the flag is left alone; IsSynchronized still reports
                // false because it also needs _HasHValue.
                if(_HasHValue &&  _HValue != _SValue) {_IsSynchronized = false;}
                _HasSValue = true;
            }
        }
        public bool HasSValue {get {return _HasSValue;}}

        public int HValue {
            get {
                // In emulation mode the field is returned even before any Sync, so it may still be
                // 0.
                if(_HasHValue || EmulationMode) {return _HValue;}
                throw new Exception("Attempt to retrieve unexistent HValue for"+FullName);
            }
        }
        public bool HasHValue {get {return _HasHValue;}}

        public bool IsSynchronized {get {return _HasHValue && _IsSynchronized;}}

        public virtual void Sync() {
            if(!_HasSValue) {throw new Exception("Attempt to synchronize unexistent SValue for"+FullName);}
            if(HWDebugging.Trace.CBUSTrace) {Env.WriteLine(
                "Sync: HParam={0} IsSynchronized={1} _SValue={2} ",Name,IsSynchronized,_SValue);
            }
            if(IsSynchronized) {return;}
            // _Sync runs before the fields change, so if it throws, the parameter stays
            // unsynchronized.
            _Sync();
            _HValue = _SValue;
            _IsSynchronized = true;
            _HasHValue = true;
        }

        public void Reset() {
            _HasHValue = false;
            _IsSynchronized = false;
        }

        //  \ by default, we don't do the trick, but subclasses may want to test/access HValue
        public virtual bool EmulationMode {
            get {return _EmulationMode;}
            set {_EmulationMode = value;}
        }
    }
}
