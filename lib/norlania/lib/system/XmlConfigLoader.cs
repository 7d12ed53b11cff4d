/*
 * Reads a config of type T from an XML file and, on any failure, either returns default(T) or a
 * new empty T bound to the same file name, depending on createNew.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace norlania.lib.system {
    public class XmlConfigLoader<T> : BasicConfigLoader where T:IXmlConfig, new() {
        public static T Load(String fileName, Boolean createNew) {
            try {
                XmlSerializer dsx = new XmlSerializer(typeof (T));
                T cfg;
                using (FileStream fs = new FileStream(fileName, FileMode.Open)) {
                    cfg = (T) dsx.Deserialize(fs);
                    fs.Close();
                }
                // OnLoaded runs before SetFileName, so during OnLoaded the object still holds
                // whatever name its constructor gave it.
                cfg.OnLoaded();

                cfg.SetFileName(fileName);
                return cfg;
            }
            catch (Exception /*e*/) {
                // Any failure lands here, including a missing file, malformed XML or an exception
                // thrown by OnLoaded. The new T is not saved to disk.
                if (!createNew)
                    return default(T);

                T cfg = new T();
                cfg.SetFileName(fileName);

                return cfg;
            }
        }
    }
}
