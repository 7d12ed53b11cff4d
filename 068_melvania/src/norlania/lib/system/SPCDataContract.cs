/*
 * Copies and compares property values between objects through reflection, limited to the
 * properties of a chosen type TI. To, From and the static From each copy values in one direction,
 * and EqualTo compares them. Each first checks that the relevant object is a TI; otherwise the
 * copies do nothing and EqualTo returns false. GetAllProperties supplies the property list and
 * widens it for interface types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace norlania.lib.system
{
    [DataContractAttribute]
    public class SPCDataContract : XmlConfig
    {
        public void To<TI>(TI obj)
        {
            if (this is TI)
            {
                Type type = typeof(TI);
                PropertyInfo[] ps = GetAllProperties(type);
                foreach (PropertyInfo p in ps)
                    p.SetValue(obj, p.GetValue(this, null), null);
            }
        }

        public bool EqualTo<TI>(TI obj)
        {
            if (this is TI)
            {
                Type type = typeof(TI);
                PropertyInfo[] ps = GetAllProperties(type);
                foreach (PropertyInfo p in ps)
                {
                    object o1 = p.GetValue(this, null);
                    object o2 = p.GetValue(obj, null);
                    // Two nulls count as equal and a single null as unequal. Otherwise Equals
                    // decides, so reference-type values without an Equals override compare by
                    // identity.
                    if ((null == o1) || (null == o2))
                    {
                      if (o2 == o1) continue;
                      else return false;
                    }
                    if (!o1.Equals(o2))
                      return false;
                }
                // Reached when every property matched, including when TI has no properties at all.
                return true;
            }
            return false;
        }

        // reverse of "To": copies the properties of obj into this object
        public void From<TI>(TI obj)
        {
            if (this is TI)
            {
                Type type = typeof(TI);
                PropertyInfo[] ps = GetAllProperties(type);
                foreach (PropertyInfo p in ps)
                    p.SetValue(this, p.GetValue(obj, null), null);
            }
        }

        // copies the properties of obj into o and returns o
        public static T From<TI, T>(TI obj, T o)
        {
            // The check is made on the target o, not on obj. When o is not a TI, it is returned
            // unchanged.
            if (o is TI)
            {
                Type type = typeof(TI);
                PropertyInfo[] ps = GetAllProperties(type);
                foreach (PropertyInfo p in ps)
                    p.SetValue(o, p.GetValue(obj, null), null);
            }
            return o;
        }

        /// Gets all properties of a type, including those of the interfaces it inherits.
        private static System.Reflection.PropertyInfo[] GetAllProperties(Type t)
        {
            if (!t.IsInterface)
                return t.GetProperties();

            // GetProperties on an interface leaves out properties of the interfaces it extends, so
            // they are appended here.
            var list = new List<System.Reflection.PropertyInfo>(t.GetProperties());

            foreach (var c in t.GetInterfaces())
                list.AddRange(c.GetProperties());

            return list.ToArray();
        }

    }
}
