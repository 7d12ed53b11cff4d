/*
 * Base for configuration objects that save themselves as XML with XmlSerializer to a file name
 * they carry. SPCDataContract adds reflection-based copying and comparison of all properties
 * declared by a given type or interface, used to move values between a config and another object
 * implementing the same interface.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.Serialization;

namespace norlania.lib.system {
    [DataContract]
    public class XmlConfig : IXmlConfig {
        [XmlIgnore]
        private string fileName;

        public XmlConfig(string fn) {
            fileName = fn;
        }

        /// <summary>
        /// The parameterless constructor used during deserialization gets "none.txt" until
        /// SetFileName replaces it.
        /// </summary>
        public XmlConfig() : this("none.txt") { }

        public void SetFileName(string fn) {
            fileName = fn;
        }

        public string GetFileName() {
            return fileName;
        }

        // save this object to file
        public bool Save() {
            try {
                Type t = this.GetType();

                // The serializer is built for the runtime type, so a derived class's public
                // members are written, not only the base ones.
                XmlSerializer xs = new XmlSerializer(t);
                // FileMode.Create overwrites an existing file. Any failure while opening or
                // serializing returns false.
                System.IO.FileStream f = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                xs.Serialize(f, this);

                f.Close();
            }
            catch (Exception /*e*/) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called by XmlConfigLoader right after deserialization; derived classes can override it
        /// to fix up loaded values.
        /// </summary>
        public virtual void OnLoaded()
        {
        }
    }

    // --- general container (datacontract)
    [DataContract]
    public class SPCDataContract : XmlConfig {
        /// <summary>
        /// Copies every property of TI from this object into obj; nothing happens unless this
        /// object itself implements or derives from TI.
        /// </summary>
        public void To<TI>(TI obj) {
            if (!(this is TI))
                return;

            Type tt = typeof(TI);
            PropertyInfo[] curProps = SPCDataContract.GetAllProperties(tt);
            foreach (PropertyInfo curProp in curProps) {
                curProp.SetValue(obj, curProp.GetValue(this, null), null);
            }
        }

        public bool EqualTo<TI>(TI obj) {
            if (!(this is TI))
                return false;

            Type tt = typeof(TI);
            PropertyInfo[] curProps = SPCDataContract.GetAllProperties(tt);
            foreach (PropertyInfo curProp in curProps) {
                var thisval = curProp.GetValue(this, null);
                var objval = curProp.GetValue(obj, null);

                if (thisval == null || objval == null) {
                    // Two nulls count as equal; a single null against a value makes the objects
                    // unequal.
                    if (objval != thisval)
                        return false;

                    continue;
                }

                // Values are compared with their own Equals, so reference-type properties without
                // an override compare by identity.
                if (!thisval.Equals(objval))
                    return false;
            }

            return true;
        }
        public void From<TI>(TI obj) {
            if (!(this is TI))
                return;

            Type tt = typeof(TI);
            PropertyInfo[] curProps = SPCDataContract.GetAllProperties(tt);
            foreach (PropertyInfo curProp in curProps) {
                curProp.SetValue(this, curProp.GetValue(obj, null), null);
            }
        }

        public static T From<TI, T>(TI obj, T o) {
            // Returns o unchanged when it is not a TI; otherwise copies each TI property from obj
            // into o and returns the same object.
            if (!(o is TI))
                return o;

            Type tt = typeof(TI);
            PropertyInfo[] curProps = SPCDataContract.GetAllProperties(tt);
            foreach (PropertyInfo curProp in curProps) {
                curProp.SetValue(o, curProp.GetValue(obj, null), null);
            }

            return o;
        }

        static PropertyInfo[] GetAllProperties(Type t) {
            // For an interface, GetProperties gives only the properties it declares itself, so
            // those of every inherited interface are added too; e.g. IB : IA yields the properties
            // of both.
            if (t.IsInterface) {
                var propertyInfos = new System.Collections.Generic.List<PropertyInfo>(t.GetProperties());

                foreach (var subInterface in t.GetInterfaces()) {
                    propertyInfos.AddRange(subInterface.GetProperties());
                }

                return propertyInfos.ToArray();
            }

            return t.GetProperties();
        }
    }
}
