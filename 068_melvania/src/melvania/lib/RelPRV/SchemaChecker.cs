/*
 * Validates XML files or strings against an XmlSchemaSet built once per instance, either from
 * three schemas read as embedded resources or from one schema location given by the caller.
 * validatefile and validatestring both wrap their input in an XmlTextReader and hand it to
 * xtrvalidate. xtrvalidate reads the whole document through a validating reader and reports
 * problems through the supplied handler.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace melvania.lib.RelPRV
{
    public class SchemaChecker
    {
        XmlSchemaSet m_xsc;
        static string[] schemas = 
        {
            "prvschema.xsd",
            "HardwareConfiguration.xsd",
            "Corrections.xsd"
        };
        public SchemaChecker()
        {
            newsc(null);
        }
        public SchemaChecker(string s)
        {
            newsc(s);
        }
        void newsc(string s)
        {
            m_xsc = new XmlSchemaSet();
            // A null, empty or whitespace-only argument selects the bundled schemas; any other
            // value loads only that one schema.
            if (s == null || s.Trim() == "")
                foreach (string ff in schemas)
                    m_xsc.Add(null, new XmlTextReader(melvania.lib.Gen.GRes.Inst(this.GetType()).ResourceStream(ff)));
            else
                m_xsc.Add(null, s);
        }
        public void validatefile(string s, ValidationEventHandler vhandler)
        {
            XmlTextReader xtr = new XmlTextReader(new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read));
            // Only significant whitespace is passed on to validation.
            xtr.WhitespaceHandling = WhitespaceHandling.Significant;
            xtrvalidate(xtr, vhandler);
        }
        public void validatestring(string s, ValidationEventHandler vhandler)
        {
            xtrvalidate(new XmlTextReader(new StringReader(s)), vhandler);
        }
        public void xtrvalidate(XmlTextReader xtr, ValidationEventHandler vhandler)
        {
            // With a null resolver the reader does not fetch external resources such as DTDs.
            xtr.XmlResolver = null;
            XmlReaderSettings s = new XmlReaderSettings();
            s.Schemas.Add(m_xsc);
            s.ValidationType = ValidationType.Schema;

            s.ValidationEventHandler += new ValidationEventHandler(vhandler);

            // Validation happens while the document is read to its end; nothing is returned, and
            // errors and warnings arrive through vhandler.
            XmlReader xr = XmlReader.Create(xtr, s);

            while (xr.Read()) ;
            xr.Close();
        }
    }
}
