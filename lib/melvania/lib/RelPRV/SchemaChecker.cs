/*
 * Validates XML documents against a schema set built once per instance, either from three schemas
 * read as embedded resources or from one schema location the caller supplies. A file or a string
 * is wrapped in an XmlTextReader and passed to xtrvalidate, which reads the whole document through
 * a validating reader and reports each error to the caller's handler.
 */
namespace melvania.lib.RelPRV
{
    using melvania.lib.Gen;
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;

    public class SchemaChecker
    {
        private System.Xml.Schema.XmlSchemaSet m_xsc;
        private static string[] schemas = new string[] { "prvschema.xsd", "HardwareConfiguration.xsd", "Corrections.xsd" };

        public SchemaChecker()
        {
            this.newsc(null);
        }

        public SchemaChecker(string s)
        {
            this.newsc(s);
        }

        private void newsc(string s)
        {
            this.m_xsc = new System.Xml.Schema.XmlSchemaSet();
            // A null, empty or all-blank argument selects the built-in resource schemas; anything
            // else is loaded as a single schema location.
            if ((s == null) || (s.Trim() == ""))
            {
                foreach (string schemaName in schemas)
                {
                    this.m_xsc.Add(null, new XmlTextReader(GRes.Inst(base.GetType()).ResourceStream(schemaName)));
                }
            }
            else
            {
                this.m_xsc.Add(null, s);
            }
        }

        public void validatefile(string s, ValidationEventHandler vhandler)
        {
            XmlTextReader xtr = new XmlTextReader(new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read));
            xtr.WhitespaceHandling = WhitespaceHandling.Significant;
            this.xtrvalidate(xtr, vhandler);
        }

        public void validatestring(string s, ValidationEventHandler vhandler)
        {
            this.xtrvalidate(new XmlTextReader(new StringReader(s)), vhandler);
        }

        public void xtrvalidate(XmlTextReader xtr, ValidationEventHandler vhandler)
        {
            // Clearing the resolver keeps the reader from fetching external resources that the
            // document refers to.
            xtr.XmlResolver = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add(this.m_xsc);
            settings.ValidationType = ValidationType.Schema;
            // With a handler attached, schema errors go to vhandler instead of being thrown;
            // vhandler must not be null, or this line throws.
            settings.ValidationEventHandler += new ValidationEventHandler(vhandler.Invoke);
            XmlReader reader = XmlReader.Create(xtr, settings);
            // The loop body is empty because reading to the end is what drives validation.
            while (reader.Read())
            {
            }
            reader.Close();
        }
    }
}
