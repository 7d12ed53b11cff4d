/*
 * Writes any object that XmlSerializer can handle to a file as XML, declaring the corr and hwc
 * namespace prefixes.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace melvania.lib.RelPRV
{
    public class ZendenixSerializer
    {
        /// <summary>
        /// The file is created or truncated. Any failure is rethrown as a plain Exception that
        /// carries only the message, prefixed with the class name.
        /// </summary>
        public static void Serialize(string fn, object ob)
        {
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("corr", "corr");
                ns.Add("hwc", "hwc");

                XmlSerializer ser = new XmlSerializer(ob.GetType());
                Stream sr = File.Open(fn, FileMode.Create);
                ser.Serialize(sr, ob, ns);
                sr.Close();
            }
            catch (Exception e)
            {
                throw new Exception("ZendenixSerializer: " + e.Message);
            }
        }

    }
}
