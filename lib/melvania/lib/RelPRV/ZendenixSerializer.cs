/*
 * Writes any object as XML to a file, creating or overwriting it, with the corr and hwc namespace
 * prefixes declared. Any failure is rethrown as a plain Exception whose message carries the
 * original message.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
	public class ZendenixSerializer
	{
		public static void Serialize(string fn, object ob)
		{
			try
			{
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				ns.Add("corr", "corr");
				ns.Add("hwc", "hwc");

				XmlSerializer xs = new XmlSerializer(ob.GetType());
				Stream s = File.Open(fn, System.IO.FileMode.Create);

				xs.Serialize(s, ob, ns);

				s.Close();
			}
			catch(Exception exc)
			{
				throw new Exception("ZendenixSerializer: "+exc.Message);
			}
		}
	}
}
