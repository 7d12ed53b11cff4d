/*
 * Declares a single method that turns an object into an XmlElement for the given XmlDocument.
 */
using System.Xml;

namespace melvania.sc.RalvivikBridge
{
    public interface IToXml
    {
        XmlElement ToXML(XmlDocument doc);
    }
}
