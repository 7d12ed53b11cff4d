/*
 * Empty base class that XmlConfigLoader derives from; it declares no members.
 */
using System.Xml.Serialization;

namespace norlania.lib.system {
    public class BasicConfigLoader {
    }
}
