/*
 * Copies values between two objects by reflection, pairing public properties or public fields that
 * have the same name and exactly the same type. Members with no partner on the other side are
 * skipped. A separate helper writes each public property of an object as a name=value line.
 */
using System;
using System.IO;
using System.Reflection;

namespace norlania.lib.system {
    public class StructTools {
        public static void CopyAllProperties(object src, object dst) {
            PropertyInfo[] srcprops = src.GetType().GetProperties();
            PropertyInfo[] dstprops = dst.GetType().GetProperties();
            foreach (PropertyInfo srcprop in srcprops) {
                string ptname = srcprop.Name;
                Type pttype = srcprop.PropertyType;
                // The type must match exactly, so an int source is not copied into a long or
                // nullable int destination of the same name.
                int i = Array.FindIndex(dstprops, x => x.Name == ptname && x.PropertyType==pttype);
                if (i < 0)
                    continue;
                // The matched destination property must be writable and the source readable;
                // otherwise reflection throws and the remaining properties are not copied.
                dstprops[i].SetValue(dst, srcprop.GetValue(src, null), null);
            }
        }

        public static void CopyAllPropertiesEx(object src, object dst) {
            PropertyInfo[] srcprops = src.GetType().GetProperties();
            PropertyInfo[] dstprops = dst.GetType().GetProperties();
            foreach (PropertyInfo srcprop in srcprops) {
                string ptname = srcprop.Name;
                Type pttype = srcprop.PropertyType;
                int i = Array.FindIndex(dstprops, x => x.Name == ptname && x.PropertyType == pttype);
                // If no exact match exists, a "bUse" prefix is retried without its leading "b",
                // and a "Use" prefix is retried with a "b" added, e.g. bUseCache pairs with
                // UseCache and UseLog pairs with bUseLog.
                if (i < 0 && ptname.StartsWith("bUse")) {
                    string _ptname = ptname.Substring(1);
                    i = Array.FindIndex(dstprops, x => x.Name == _ptname && x.PropertyType == pttype);
                } else if (i < 0 && ptname.StartsWith("Use")) {
                    string _ptname = "b" + ptname;
                    i = Array.FindIndex(dstprops, x => x.Name == _ptname && x.PropertyType == pttype);
                }

                if (i < 0)
                    continue;
                dstprops[i].SetValue(dst, srcprop.GetValue(src, null), null);
            }
        }

        public static void CopyAllFields(object src, object dst) {
            // Only public instance fields are paired here; properties are not touched.
            FieldInfo[] srcfields = src.GetType().GetFields();
            FieldInfo[] dstfields = dst.GetType().GetFields();
            foreach (FieldInfo srcfield in srcfields) {
                string ptname = srcfield.Name;
                Type pttype = srcfield.FieldType;
                int i = Array.FindIndex(dstfields, x => x.Name == ptname && x.FieldType == pttype);
                if (i < 0)
                    continue;
                dstfields[i].SetValue(dst, srcfield.GetValue(src));
            }
        }

        public static void WriteAllProperties(object src, TextWriter tw) {
            // A null source writes nothing to the writer.
            if (src == null)
                return;
            PropertyInfo[] srcprops = src.GetType().GetProperties();
            foreach (PropertyInfo srcprop in srcprops) {
                string name = srcprop.Name;
                object val = srcprop.GetValue(src, null);
                // Each value is formatted through the composite format string, so a null value
                // prints as an empty right-hand side, e.g. "Name=".
                tw.WriteLine("{0}={1}", name, val);
            }
        }
    }
}
