/*
 * Loads a parameter file as XML, optionally unpacking it and validating it against a schema, and
 * deserializes it into a PARAMETERS object held in m_content. All queries and push methods then
 * read that one object. Lookups return configurations, hardware module descriptions, divider
 * values and per-mode device parameters. The Push methods copy matching correction and deflection
 * data into caller-supplied setter objects, and most of them finish by calling Close on the
 * setter. A construction call must come before any query, and SavePRV or Content2XML write
 * m_content back out, including changes made through SetZPZ. The checksum methods re-read XML text
 * and compare a computed sum with the stored CheckSum value.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.scan;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
    /// <summary>
    /// At construction m_content is never null, because both constructors end by reading
    /// DefaultConfigName, which dereferences it. Most members rely on that and read m_content
    /// sections without their own checks.
    /// </summary>
    public class RelPrvContent : IPrvContentS, IPrvContent
    {
        /// <summary>
        /// Backing field for m_content; derived classes replace the content only through the
        /// protected property.
        /// </summary>
        private PARAMETERS mm_content;
        /// <summary>
        /// Set by LoadPRV and by the ZENDENIXFileName setter, and stays null for instances built
        /// from a PARAMETERS object. CheckControlSum() returns false while it is null.
        /// </summary>
        protected string m_sfile_name;
        /// <summary>
        /// Running count of schema problems, reset by ReadValidate and incremented by vhandler for
        /// each reported event.
        /// </summary>
        int m_errcnt;
        /// <summary>
        /// Starts as the file's default configuration key; callers change it through Config, and no
        /// lookup in this class reads it.
        /// </summary>
        protected string m_ConfigurationName;
        /// <summary>
        /// Cache filled by ScannerIdentification() once a correct identification has been built.
        /// </summary>
        ScannerIdentification m_ScannerIdentification;

        protected PARAMETERS m_content
        {
            get { return mm_content; }
            set { mm_content = value; }
        }
        /// <summary>
        /// Wraps content that has already been deserialized, so there is no file name and
        /// CheckControlSum() cannot succeed for this instance.
        /// </summary>
        public RelPrvContent(PARAMETERS content)
        {
            m_content = content;
            // Reading DefaultConfigName dereferences m_content, so passing null content throws
            // here.
            m_ConfigurationName = DefaultConfigName;
        }
        /// <summary>
        /// With bChk true the file must pass schema validation first, or the constructor throws
        /// before any content is loaded. With bChk false the XML is only deserialized.
        /// </summary>
        public RelPrvContent(string fname, bool bChk = true)
        {
            if (bChk)
                ReadValidate(fname);
            else
                LoadPRV(fname);

            // Assigned after loading because DefaultConfigName needs m_content to be present.
            m_ConfigurationName = DefaultConfigName;
        }
        /// <summary>
        /// Every file read in this class goes through here: LoadPRV, ReadValidate and
        /// CheckControlSum(). The "&lt;?xml" argument is the same prefix GetPrvConfig tests for.
        /// </summary>
        public static string File2XmlString(string fname)
        {
            string pp = Crunch.Load(fname, "<?xml");
            return pp;
        }

        /// <summary>
        /// Returns the requested configuration or, when it is absent, the file's default
        /// configuration; null only if neither exists.
        /// </summary>
        public static IPrvConfiguration GetPrvConfig(Byte[] cont, string confName)
        {

            // определить, упакованный файл или нет
            int l = cont.Length;
            // Each byte is widened to a char so the "<?xml" prefix can be tested without choosing
            // an encoding; anything else is taken to be packed and is unpacked.
            char[] cc = new char[l];
            for (int i = 0; i < l; i++)
                cc[i] = (char)cont[i];
            string ss = new String(cc);
            // Example: bytes beginning with the five characters "<?xml" are used as text directly,
            // while any other first bytes are sent to Crunch.UnPack.
            if (!ss.StartsWith("<?xml"))
                ss = Crunch.UnPack(cont);

            // FromString returns null on a deserialization error, so the next line then throws on
            // prv.
            RelPrvContent prv = FromString(ss);
            IPrvConfiguration conf = prv.GetConfiguration(confName);
            if (conf == null)
                conf = prv.GetConfiguration(prv.DefaultConfigName);
            return conf;
        }
        /// <summary>
        /// Schema errors are counted by vhandler; any error at all, whatever its severity, rejects
        /// the file before it is loaded.
        /// </summary>
        private void ReadValidate(string fname)
        {

            // Reset so that counts from an earlier validation on this instance do not reject the
            // current file.
            m_errcnt = 0;
            SchemaChecker sc = new SchemaChecker();
            // The text validated here is read again by LoadPRV, so the file is read twice when
            // validation is on.
            string pp = File2XmlString(fname);
            sc.validatestring(pp, 
                new System.Xml.Schema.ValidationEventHandler(vhandler));
            // Warnings count as well as errors, because vhandler increments for every event
            // whatever its severity.
            if (m_errcnt > 0)
                throw new Exception("Bad zendenix file: " + fname);
            LoadPRV(fname);
        }

        /// <summary>
        /// Each event is written as a numbered line; the {0,4} format right-aligns the count in
        /// four characters, so the third error prints as "   3. Error:  " followed by the message.
        /// </summary>
        void vhandler(object sender, ValidationEventArgs args)
        {
            m_errcnt++;
            LogWin.Default.LogEx.WriteLine(
                    string.Format("{0,4}. {1}:  {2}",
                    m_errcnt, args.Severity, args.Message));
             
        }

        /// <summary>
        /// Unknown elements and attributes do not fail deserialization; they are only logged by the
        /// two handlers, so extra or misspelled items are silently dropped from the result.
        /// </summary>
        public static PARAMETERS ContentFromString(string xml)
        {
            // A new serializer is built on every call, and the static handlers are attached to
            // that instance only.
            XmlSerializer serializer =
                new XmlSerializer(typeof(PARAMETERS));
            serializer.UnknownNode +=
                new XmlNodeEventHandler(serializer_UnknownNode);
            serializer.UnknownAttribute += 
                new XmlAttributeEventHandler(serializer_UnknownAttribute);

            // The StringReader is closed on both the success and the failure path; the
            // XmlTextReader wraps it and is not closed separately.
            TextReader rdr = new StringReader(xml);
            XmlTextReader xrdr = new XmlTextReader(rdr);
            // A null resolver keeps the parser from fetching external DTDs or entities named in
            // the file.
            xrdr.XmlResolver = null;
            PARAMETERS result = null;
            try
            {
                // On failure the error is logged and null is returned; callers must check for
                // null.
                result = (PARAMETERS)serializer.Deserialize(xrdr);
            }
            catch (Exception ex)
            {
                // XmlSerializer wraps parse errors in an InvalidOperationException, so the inner
                // exception usually carries the message with the actual cause.
                if (ex.InnerException != null)
                    LogWin.Default.LogEx.WriteLine(ex.InnerException.Message);
                LogWin.TraceError(ex);

                rdr.Close();
                return null;
            }
            rdr.Close();
            return result;
        }

        /// <summary>
        /// A null result from ContentFromString is passed straight through, so callers must check
        /// before use.
        /// </summary>
        public static RelPrvContent FromString(string xml)
        {
            PARAMETERS cont = ContentFromString(xml);
            if (cont != null)
                return new RelPrvContent(cont);
            return null;
        }

        /// <summary>
        /// Read-only view of the same object the class works on; changes made through it show up in
        /// every later query and in SavePRV.
        /// </summary>
        public PARAMETERS Content
        {
            get { return m_content; }
        }

        /// <summary>
        /// Serializes m_content to a string and returns null if serialization fails. A failed
        /// read-back also leaves the result null, because the empty catch keeps xml unset.
        /// </summary>
        public string Content2XML()
        {
            XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            // The prefixes bind the hwc and corr namespaces at the root so elements are not each
            // given their own xmlns declaration.
            ns.Add("hwc", "hwc"); // это надо, чтобы отсоединить namespaces от элементов со справочными признаками
            ns.Add("corr", "corr"); // это надо, чтобы отсоединить namespaces от элементов со справочными признаками
            XmlSerializer serializer =
                new XmlSerializer(typeof(PARAMETERS));
            // The XML is first written to memory so that a serialization failure leaves nothing
            // half-written outside this method.
            System.IO.Stream st = new System.IO.MemoryStream();
            try
            {
                serializer.Serialize(st, m_content, ns);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
                st.Close();
                return null;
            }
            string xml = null;
            try
            {
                // Serialize leaves the stream position at the end; without the rewind ReadToEnd
                // would return an empty string.
                st.Seek(0, SeekOrigin.Begin);
                StreamReader sr = new StreamReader(st);
                xml = sr.ReadToEnd();
            }
            catch (Exception)
            {
            }
            finally
            {
                st.Close();
            }

            return xml;
        }
        /// <summary>
        /// Writes m_content to filename using the same namespace prefixes as Content2XML. It
        /// returns false after logging if serialization throws; exceptions from opening the file
        /// are not caught.
        /// </summary>
        public bool SavePRV(string filename)
        {
            XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            ns.Add("hwc", "hwc"); // это надо, чтобы отсоединить namespaces от элементов со справочными признаками
            ns.Add("corr", "corr"); // это надо, чтобы отсоединить namespaces от элементов со справочными признаками
            XmlSerializer serializer =
                new XmlSerializer(typeof(PARAMETERS));
            // FileMode.Create truncates an existing file before serialization, so a failed
            // Serialize leaves a partial or empty file.
            System.IO.Stream st = new FileStream(filename, FileMode.Create);
            try
            {
                serializer.Serialize(st, m_content, ns);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
                st.Close();
                return false;
            }
            // Closing the FileStream flushes the buffered XML to disk; true is returned only after
            // that.
            st.Close();
            return true;
        }
        /// <summary>
        /// Throws a NullReferenceException if the XML cannot be deserialized, since FromString then
        /// returns null.
        /// </summary>
        private bool LoadPRV(string fname)
        {
            // Recorded first; ScanParametersFile, ZENDENIXFileName and CheckControlSum() all read
            // this field later.
            m_sfile_name = fname;
            string xml = File2XmlString(fname);
            // A temporary RelPrvContent is built only to reuse FromString; its content object is
            // taken over, and the temporary wrapper is discarded.
            RelPrvContent content = FromString(xml);

            m_content = content.Content;
            return true;
        }

        /// <summary>
        /// Schema-location attributes are expected in these files and are not reported as unknown.
        /// </summary>
        static bool notsupportedattr(string s)
        {
            // Both handlers use this filter, since these two names can reach either event.
            return (s == "xsi:noNamespaceSchemaLocation" || s == "xsi:schemaLocation");
        }
        /// <summary>
        /// XmlSerializer raises UnknownNode for unknown attributes as well as unknown elements, so
        /// an unrecognized attribute can be logged by both handlers.
        /// </summary>
        protected static void serializer_UnknownNode
        (object sender, XmlNodeEventArgs e)
        {
            if (!notsupportedattr(e.Name))
            {
                LogWin.Default.Log.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
                LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
            }
        }
        protected static void serializer_UnknownAttribute
        (object sender, XmlAttributeEventArgs e)
        {
            XmlAttribute attr = e.Attr;
            // Example: an attribute named xsi:schemaLocation passes silently, while one named
            // Foo="1" logs "Unknown attribute Foo='1'" and its position.
            if (!notsupportedattr(attr.Name))
            {
                LogWin.Default.Log.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
                LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
            }
        }

        /// <summary>
        /// Returns false and leaves _date at the default DateTime when there is no content or no
        /// ExpirationDate element. An out-of-range year, month or day makes the DateTime
        /// constructor throw.
        /// </summary>
        public bool ExpirationDate(out DateTime _date)
        {
            _date = new DateTime();
            if (m_content == null) return false;
            // ParameterFileIdentification is dereferenced without a check, so content lacking it
            // throws here.
            ExpirationDateType dt = m_content.ParameterFileIdentification.ExpirationDate;
            if (dt == null)
                return false;
            else
                _date = new DateTime(dt.Year, dt.Month, dt.Day);
            return true;
        }
        /// <summary>
        /// The result is cached after the first successful build; an incorrect identification is
        /// not cached and is rebuilt on every call.
        /// </summary>
        public ScannerIdentification ScannerIdentification()
        {
            if (m_content == null) return null;
            if (m_ScannerIdentification != null)
                return m_ScannerIdentification;
            melvania.lib.RelPRVClasses.ScannerIdentification s = m_content.ScannerIdentification;
            // pid is read before s is checked, but it is dereferenced only after the null check on
            // s.
            ParameterFileIdentificationType pid = m_content.ParameterFileIdentification;
            if (s == null) return null;

            ScannerIdentification res = new ScannerIdentification();

            // convert deflection system
            DEFLECTIONSYSTEM defl = DEFLECTIONSYSTEM.UNDEF;
            // Any deflection system other than these two cases leaves defl as UNDEF, which is
            // passed on to SetValue unchanged.
            switch (s.DeflectionSystem)
            {
                case DeflectionSystemIdentificationType.Spherical:
                    defl = DEFLECTIONSYSTEM.SPHERICAL;
                    break;
                case DeflectionSystemIdentificationType.OEMDeflectionA:
                    defl = DEFLECTIONSYSTEM.OEMDeflectionA;
                    break;
            }

            // The processing class is turned into a relative processing-file path by CvtProcClass,
            // or null for unmapped values. Maintenance mode and the file's version come from the
            // identification section, not the scanner section.
            res.SetValue(s.ScannerId, s.ScannerLabel, 
                CvtProcClass(s.ProcessingClass),
                defl, pid.MaintMode, s.ScannerRepairSeq,
                pid.ZENDENIXVersion
            );

            if (!res.IsCorrect())
                return null;
            m_ScannerIdentification = res;
            return res;
        }
        /// <summary>
        /// Returns -1 when there is no content, no scanner section, or an id that does not parse as
        /// an integer. For example, "42" gives 42 and "A12" gives -1.
        /// </summary>
        public int ScannerID()
        {
            if (m_content == null) return -1;
            melvania.lib.RelPRVClasses.ScannerIdentification s = m_content.ScannerIdentification;
            if (s == null) return -1;
            int id;
            bool ok = Int32.TryParse(s.ScannerId, out id);

            if (!ok)
                return -1;
            return id;
        }
        /// <summary>
        /// Only the two listed processing classes map to a path; every other value yields null.
        /// </summary>
        private string CvtProcClass(ProcessingClassType val)
        {
            switch (val)
            {
                case ProcessingClassType.ProcessingViLongprp:
                    return "../Processing/ViLong.prp";
                case ProcessingClassType.ProcessingViShortprp:
                    return "../Processing/ViShort.prp";
                default:
                    return null;
            }
        }
        /// <summary>
        /// Uses the serializer's Specified flag, so the flag must be present and true. A missing
        /// element gives false rather than the bool's default.
        /// </summary>
        public bool LaserSafety
        {
            get {
                // HardwareSettings and Usage are dereferenced without checks.
                return m_content.HardwareSettings.Usage.CBUS_LaserSafetySpecified
                    &&
                    m_content.HardwareSettings.Usage.CBUS_LaserSafety;
            }
        }
        /// <summary>
        /// When Max_Crosstalk is absent, 200 dB is reported.
        /// </summary>
        public double MaxCrosstalk
        {
            get
            {
                return m_content.HardwareSettings.Usage.Max_CrosstalkSpecified ? 
                    m_content.HardwareSettings.Usage.Max_Crosstalk
                    : 200; // dB
            }
        }
        /// <summary>
        /// Lists every configuration key group by group in file order. Keys repeated across groups
        /// appear more than once, and an empty group adds nothing.
        /// </summary>
        public string[] Configs
        {
            get
            {
                if (m_content == null
                    || m_content.Configurations == null
                    || m_content.Configurations.ConfigurationGroup == null)
                    return null;
                ArrayList al = new ArrayList();
                foreach (ConfigurationGroupType g in m_content.Configurations.ConfigurationGroup)
                {
                    foreach (ConfigurationType c in g.Configuration)
                    {
                        al.Add(c.ConfKey);
                    }
                }
                // An empty configuration section gives an empty array, not null; null is returned
                // only when the sections themselves are missing.
                return (String[])al.ToArray(typeof(string));
            }
        }
        /// <summary>
        /// Maps each configuration key to its display name across all groups.
        /// </summary>
        public Hashtable ConfigsEx
        {
            get
            {
                if (m_content == null
                    || m_content.Configurations == null
                    || m_content.Configurations.ConfigurationGroup == null)
                    return null;

                Hashtable ht = new Hashtable();
                foreach (ConfigurationGroupType g in m_content.Configurations.ConfigurationGroup)
                {
                    foreach (ConfigurationType c in g.Configuration)
                    {
                        // Hashtable.Add throws on a ConfKey repeated across groups; Configs above
                        // lists duplicates without complaint.
                        ht.Add(c.ConfKey, c.Name);
                    }
                }
                return ht;
            }
        }
        /// <summary>
        /// Maps each group name to a string array of its configuration keys in file order.
        /// </summary>
        public Hashtable Groups
        {
            get
            {
                if (m_content == null
                    || m_content.Configurations == null
                    || m_content.Configurations.ConfigurationGroup == null)
                    return null;

                Hashtable ht = new Hashtable();
                foreach (ConfigurationGroupType g in m_content.Configurations.ConfigurationGroup)
                {
                    ArrayList al = new ArrayList();
                    foreach (ConfigurationType c in g.Configuration)
                    {
                        al.Add(c.ConfKey);
                    }
                    // A group name repeated in the file throws here.
                    ht.Add(g.Name, al.ToArray(typeof(string)));
                }
                return ht;
            }
        }

        /// <summary>
        /// A new HVData wrapper is built on every read, and FunctionalConfiguration is dereferenced
        /// without a check.
        /// </summary>
        public IHVData HVCorrection
        {
            get { return new HVData(m_content.FunctionalConfiguration.HVCorrectionPC); }
        }

        /// <summary>
        /// The table is keyed by each description's Name. If the BY and BA8X descriptions report
        /// the same name, the second Add throws.
        /// </summary>
        public Hashtable ModuleDescriptions()
        {
            Hashtable ht = new Hashtable();
            // Only the first matching BY type is described; at most one BY module and one BA8X
            // module are returned.
            object check = m_content.HardwareConfiguration.Item as BY73Type;
            if (check != null)
            {
                BYModuleDescription bym1 = new BYModuleDescription(
                    m_content.HardwareConfiguration.Item as BY73Type);
                ht.Add(bym1.Name, bym1);
            }
            else if ((check = m_content.HardwareConfiguration.Item as BY73BType) != null)
            {
                BYModuleDescription bym1 = new BYModuleDescription(
                    check as BY73BType);
                ht.Add(bym1.Name, bym1);
            }
            else if ((check = m_content.HardwareConfiguration.Item as BY73CType) != null)
            {
                BYModuleDescription bym1 = new BYModuleDescription(
                    check as BY73CType);
                ht.Add(bym1.Name, bym1);
            }
            else if ((check = m_content.HardwareConfiguration.Item as BY73HType) != null)
            {
                BYModuleDescription bym1 = new BYModuleDescription(
                    check as BY73HType);
                ht.Add(bym1.Name, bym1);
            }
            else if ((check = m_content.HardwareConfiguration.Item as BY74AType) != null)
            {
                BYModuleDescription bym1 = new BYModuleDescription(
                    check as BY74AType);
                ht.Add(bym1.Name, bym1);
            }
            else if ((check = m_content.HardwareConfiguration.Item as BY76Type) != null)
            {
                BYModuleDescription bym1 = new BYModuleDescription(
                    check as BY76Type);
                ht.Add(bym1.Name, bym1);
            }
            // Item1 is separate from Item, so a BA8X description is added whether or not a BY
            // module was found.
            BA8XType ba8x = m_content.HardwareConfiguration.Item1;
            if (ba8x != null)
            {
                BA8XModuleDescription ba8xm = new BA8XModuleDescription(ba8x);
                ht.Add(ba8xm.Name, ba8xm);
            }
            return ht;
        }
        /// <summary>
        /// Every description receives the same shared CBUS_Settings block, together with its own
        /// module entry. The table is empty when no CBUS configuration exists.
        /// </summary>
        public Hashtable CBUSModuleDescriptions()
        {
            Hashtable ht = new Hashtable();
            CBUSModuleType[] ms = m_content.HardwareConfiguration.CBUS_Configuration;
            if (ms != null)
                foreach (CBUSModuleType t in ms)
                {
                    CBUSModuleDescription md = new CBUSModuleDescription(t,
                                                        m_content.HardwareSettings.CBUS_Settings);
                    // Module names must be unique or Add throws.
                    ht.Add(t.NAME.ToString(), md);
                }
            return ht;
        }
        /// <summary>
        /// Builds the table from the whole content object in one static call.
        /// </summary>
        public Hashtable DeflectionModuleDescriptions()
        {
            return DeflectionModuleDescription.CreateAll(m_content);
        }
        /// <summary>
        /// Built by the same call as DeflectionModuleDescriptions, so both methods return equal
        /// tables for the same content.
        /// </summary>
        public Hashtable MotorsDescriptions()
        {
            return DeflectionModuleDescription.CreateAll(m_content);
        }
        /// <summary>
        /// Adds an entry only for each functional section that is present, so a file with none of
        /// them yields an empty table, never null.
        /// </summary>
        public Hashtable FunctionalConfigurations()
        {
            Hashtable ht = new Hashtable();
            if (m_content != null && m_content.FunctionalConfiguration != null)
            {
                if (m_content.FunctionalConfiguration.HVCorrectionPC != null)
                {
                    // Goes through the HVCorrection property, so the value is a new HVData wrapper
                    // around the same section.
                    ht.Add("HVCorrectionPC", HVCorrection);
                }
                if (m_content.FunctionalConfiguration.FBFreq != null)
                {
                    ht.Add("FBFreq", new FBlock(m_content.FunctionalConfiguration.FBFreq));
                }
                if (m_content.FunctionalConfiguration.FBTmlActivator != null)
                {
                    ht.Add("FBTmlActivator",
                        new FBlock(m_content.FunctionalConfiguration.FBTmlActivator));
                }
                object item = null;
                if (m_content.FunctionalConfiguration.Camera != null)
                {
                    item = m_content.FunctionalConfiguration.Camera.Item;
                    if (item != null)
                    {
                        // Only one camera item is held; its type picks the key and wrapper.
                        if (item is FBOlympusCameraType)
                            ht.Add("FbOlympusHwSwitch", new FBCameraData(item));
                        else if (item is FBBlueFox3CameraSetType)
                            ht.Add("FBBlueFox3Set", new FBBlueFox3CameraSetData(item));
						else if (item is FBDMMCameraSetType)
							ht.Add("FBDMMCameraSet", new FBDMMCameraSetData(item));
                    }
                }
            }
            return ht;
        }
        /// <summary>
        /// Throws if m_content is null, and returns null when the file has no configuration
        /// section.
        /// </summary>
        public string DefaultConfigName
        {
            get
            {
                if (m_content.Configurations != null)
                    return m_content.Configurations.Default;
                return null;
            }
        }

        /// <summary>
        /// Shares its field with ZENDENIXFileName, so setting that property changes this value too.
        /// </summary>
        public string ScanParametersFile
        {
            get { return m_sfile_name; }
        }

        #region IPrvContent Members

        public string ZENDENIXFileName
        {
            get
            {
                return m_sfile_name;
            }
            set
            {
                m_sfile_name = value;
            }
        }

        /// <summary>
        /// Only stores the name; it changes nothing about which configuration other methods return.
        /// </summary>
        public string Config
        {
            get
            {
                return m_ConfigurationName;
            }
            set
            {
                m_ConfigurationName = value;
            }
        }

        /// <summary>
        /// Always true for this content type, whatever the file holds.
        /// </summary>
        public bool HasConfiguration
        {
            get { return true;}
        }

        /// <summary>
        /// Each MFConfig keeps a reference back to this instance, so configurations read the live
        /// m_content. A key repeated in the file makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, IPrvConfiguration> ListConfigurations()
        {
            if (m_content == null
                || m_content.Configurations == null
                || m_content.Configurations.ConfigurationGroup == null)
                return null;
            // Without OperationModes no configuration can be built, so null is returned even if
            // configurations exist.
            if (Content.OperationModes == null)
                return null;

            var dict = new Dictionary<string, IPrvConfiguration>();
            foreach (ConfigurationGroupType g in m_content.Configurations.ConfigurationGroup)
            {
                foreach (ConfigurationType c in g.Configuration)
                {
                    dict.Add(c.ConfKey, new MFConfig(c.ConfKey, this));
                }
            }
            return dict;
        }
        /// <summary>
        /// Берет конфигурацию по полному имени.
        /// null возвращает в случае, если конфигурация не найдена.
        /// </summary>
        public IPrvConfiguration GetConfiguration(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return null;
            // Content and m_content refer to the same object, so this check is the same one
            // ListConfigurations makes.
            if (Content.OperationModes == null)
                return null;
            ConfigurationType cfg = GetConfigType(fullName);
            if (cfg == null)
                return null;
            return new MFConfig(cfg.ConfKey, this);
        }

        public IDeflectionInfo GetDeflectionInfo(string fullName)
        {
            IPrvConfiguration conf = GetConfiguration(fullName);
            if (conf == null) return null;
            // Returns null when the key is unknown, empty or lacks operation modes, since
            // GetConfiguration then returns null.
            return conf.GetDeflectionInfo();
        }
        public int NFreq(string fullName)
        {
            IPrvConfiguration conf = GetConfiguration(fullName);
            if (conf == null) return 0;
            // An unknown configuration reports zero frequencies rather than throwing.
            return conf.NFreq();
        }
        #endregion
        /// <summary>
        /// The conversion mode comes from a BA8X description built on each call;
        /// HardwareConfiguration itself is dereferenced without a check.
        /// </summary>
        public CONVMODE GetConvMode()
        {
            BA8XType type = m_content.HardwareConfiguration.Item1;
            if (type != null)
            {
                BA8XModuleDescription ba8xm = new BA8XModuleDescription(type);
                return ba8xm.ConvMode;
            }
            // Defaults used when no BA8X module is configured.
            return CONVMODE.A0;
        }
        /// <summary>
        /// Returns the BA8X crystal value, or the fixed fallback below when that module is absent.
        /// </summary>
        public double GetFCrystal()
        {
            BA8XType type = m_content.HardwareConfiguration.Item1;
            if (type != null)
            {
                return type.Fcrystal;
            }
            return 77.76;
        }
        /// <summary>
        /// Scans groups and their configurations in file order with an exact, case-sensitive string
        /// comparison; null is returned when nothing matches.
        /// </summary>
        private ConfigurationType GetConfigType(string Key)
        {
            if (m_content.Configurations == null)
                return null;
            // Throws if Configurations exists but has no ConfigurationGroup.
            foreach (ConfigurationGroupType t in m_content.Configurations.ConfigurationGroup)
            {
                foreach (ConfigurationType tt in t.Configuration)
                {
                    if (tt.ConfKey == Key)
                        return tt;
                }
            }
            return null;
        }
        /// <summary>
        /// Convert string to array of ints.
        /// </summary>
        /// <param name="dt">Separated with space or comma.</param>
        public static Int32[] ToIntList(string dt)
        {
            // A null string gives an empty array; empty tokens from repeated separators are
            // skipped, but any other non-number makes Parse throw.
            if (dt == null) return new Int32[0];
            // Example: "1, 2,,3" splits into "1", "", "2", "", "3", and the empty parts are
            // dropped to give [1, 2, 3].
            return ToIntList(dt.Split(new char[] { ' ', ',' }));
        }
        public static Int32[] ToIntList(string[] dat)
        {
            if (dat == null) return new Int32[0];
            List<Int32> l = new List<int>(dat.Length);
            foreach (string t in dat)
            {
                // Only empty and null tokens are skipped; a tab or other whitespace stays in the
                // token and is passed on to Parse.
                if (t != "" && t != null)
                    l.Add(Int32.Parse(t));
            }
            return l.ToArray();
        }
        /// <summary>
        /// Convert string to array of doubles.
        /// </summary>
        /// <param name="dt">Separated with space or comma.</param>
        public static Double[] ToDoubleList(string dt)
        {
            if (dt == null) return new Double[0];
            // Because the comma is a separator, a decimal comma cannot be used inside a value:
            // "1,5" becomes the two values 1 and 5.
            return ToDoubleList(dt.Split(new char[] { ' ', ',' }));
        }
        public static Double[] ToDoubleList(string[] dat)
        {
            if (dat == null) return new Double[0];
            List<Double> l = new List<double>(dat.Length);
            foreach (string t in dat)
            {
                // Values are parsed with InvDouble.Parse rather than double.Parse, unlike the
                // integer list.
                if (t != "" && t != null)
                    l.Add(InvDouble.Parse(t));
            }
            return l.ToArray();
        }

        /// <summary>
        /// Returns the description built from the first spherical group that has a CMirror section.
        /// It returns null when there are no corrections, no group has a mirror, or the system is
        /// neither supported kind.
        /// </summary>
        public IDeflectionInfo GetDeflInfo()
        {
            if (m_content.Corrections == null)
                return null;
            ScannerIdentification ident = this.ScannerIdentification();
            // GetDeflInfo always reports SPHERICAL, also for OEMDeflectionA scanners; it throws if
            // the identification cannot be built.
            if (ident.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL
                || ident.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA)
            {
                // Groups without a CMirror are passed over, and the loop moves on to the next
                // group.
                foreach (SphericalDeflectionSystemType d
                    in m_content.Corrections.SphericalDeflectionSystemGroup)
                {
                    if (d.CMirror != null)
                    {
                        CMirrorType s = d.CMirror;
                        // Encoder support limits come from the hardware section, not from the
                        // correction group.
                        DeflectionSystemType def = m_content.HardwareConfiguration.DeflectionSystem;
                        SupportType sup = null;
                        if (def != null)
                            sup = def.Support;

                        // SAX is stored in arc seconds and converted to the 32768-unit scale: SAX
                        // 648000 (half a turn) gives 648000*32768/1296000 = 16384.
                        double AX = s.SAXSpecified ? s.SAX * 32768 / (1296 * 1000)
                            : s.AXR;
                        // Arc-second markers take precedence; the raw MarkerAngles are used as
                        // they are only when SMarkerAngles gives no values.
                        Int32[] markers = ToIntList(s.SMarkerAngles);
                        if (markers != null && markers.Length > 0)
                        {
                            for (int i = 0; i < markers.Length; i++)
                            {
                                // Arc-second markers go to a 2^32-per-turn angle, then are shifted
                                // right by 17 to the 32768-per-turn scale, e.g. 648000 gives 2^31,
                                // which wraps negative in the Int32 cast before the shift; the
                                // first loop leaves them signed.
                                markers[i] = (((int)(Int64)(markers[i] * Math.Pow(2.0, 32) /
                                            (1296 * 1000))) >> 17);
                            }
                        }
                        else
                        {
                            markers = ToIntList(s.MarkerAngles);
                        }

                        // The support start and end are passed only when the hardware reports
                        // encoder support; otherwise the shorter constructor is used.
                        if (sup != null && sup.EncHaveSupport)
                        {
                            return new DeflectionInfo(DEFLECTIONSYSTEM.SPHERICAL,
                                d.PanInverted,
                                AX,
                                0,
                                sup.SupportStart,
                                sup.SupportEnd,
                                markers);
                        }
                        else
                        {
                            return new DeflectionInfo(DEFLECTIONSYSTEM.SPHERICAL,
                                d.PanInverted,
                                AX,
                                0,
                                markers);
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the value of the first gain entry whose frequency type and operation mode both
        /// match the keys.
        /// </summary>
        public double ReadGainValue(ProcessKeys keys)
        {
            if (m_content.Corrections != null)
                foreach (CGainType cgt in m_content.Corrections.CGainGroup)
                {
                    if (keys.CheckFreqTypeKey(cgt.FreqTypeKey) 
                        && keys.CheckOpModeKey(cgt.OpModeKey))
                    {
                        double val = cgt.Value;
                        return val;
                    }
                }
            // With no matching gain entry the gain is neutral.
            return 1;
        }
        /// <summary>
        /// Copies each camera entry's id, parameters and position in file order. It returns null,
        /// not an empty list, when there are none.
        /// </summary>
        public List<CameraData> ReadCameraData()
        {
            // Corrections is dereferenced without a check.
            CameraParamsType[] cp = m_content.Corrections.CameraSet;
            if (cp == null || cp.Length == 0) return null;
	        List<CameraData> res = new List<CameraData>();
	        foreach (CameraParamsType c in cp)
	        {
		        res.Add(new CameraData() {
			        Id = c.Id,
                    Parameters = c.Parameters,
                    Position = c.Position
		        });
	        }
            return res;
        }
        /// <summary>
        /// Fills the ray info with either one spherical deflector or a fixed deflector. Each setter
        /// obtained here is closed before the method returns.
        /// </summary>
        public void PushDeflectionData(IRayInfoExSetter ri)
        {
            ScannerIdentification ident = this.ScannerIdentification();
            if (ident != null && (ident.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL
                || ident.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA))
            {
                // Only the first deflection-system group is used; the method returns at the end of
                // its first pass.
                foreach (SphericalDeflectionSystemType d
                    in m_content.Corrections.SphericalDeflectionSystemGroup)
                {
                    // The spherical setter is created only once a group is present, and encoder
                    // coefficient and inversion flags are set even without mirror corrections.
                    ISphericalRayDeflectorSetter srds = ri.MakeSphericalDeflectorSetter();
                    srds.SetEncoderCoeff(d.PanEncoderCoeff);
                    srds.SetPanInverted(d.PanInverted, d.MirrorInverted);
                    // corr
                    if (d.CMirror != null)
                    {
                        CMirrorType s = d.CMirror;
                        // The reverse of GetDeflInfo: here everything goes to arc seconds, so AXR
                        // 16384 gives 648000.
                        double AX = s.SAXSpecified ? s.SAX : s.AXR / 32768.0 * 1296000;
                        // Mirror angles come either in arc seconds or in degrees times 3600; for
                        // example, 1.5 degrees gives 5400.
                        double axa = s.SMirrorAxisAngleSpecified ? s.SMirrorAxisAngle
                            : s.MirrorAxisAngle * 3600;
                        double ma = s.SMirrorAngleSpecified ? s.SMirrorAngle : s.MirrorAngle * 3600;
                        // Radians to arc seconds: 648000/pi per radian, so pi/2 gives 324000.
                        double mdy = s.SRayDirXSpecified ? s.SRayDirX : s.RayDirX / Math.PI * 648000;
                        double mdz = s.SRayDirYSpecified ? s.SRayDirY : s.RayDirY / Math.PI * 648000;
                        // Precession has no unprefixed form, so it defaults to 0 when the
                        // arc-second value is absent.
                        double prec = s.SMirrorPrecSpecified ? s.SMirrorPrec : 0;

                        srds.SetAX(AX);
                        // The shifts and mirror position are passed through unconverted; only the
                        // angles are normalized to arc seconds.
                        srds.SetMirror(axa, s.MirrorAxisShift,
                                   ma, s.MirrorPos,
                                   mdy, mdz, s.RayShiftX, s.RayShiftY, prec);
                        // Thermal angle correction is optional and is pushed only when its section
                        // exists.
                        AngleThermoCorrType at = d.AngleThermoCorr;
                        if (at != null)
                        {
                            srds.SetAngleThermoCorr(at.Alpha,
                                at.Beta0, at.Beta1, at.Beta2, at.Beta3,
                                at.T0, at.Enabled, at.Fourier,
                                at.GammaX, at.GammaY);
                        }
                        // Unlike GetDeflInfo, arc-second markers are passed on unchanged here;
                        // only raw markers are converted.
                        Int32[] markers = ToIntList(s.SMarkerAngles);
                        if (markers == null || markers.Length == 0)
                        {
                            markers = ToIntList(s.MarkerAngles);
                            if (markers != null && markers.Length > 0)
                            {
                                for (int i = 0; i < markers.Length; i++)
                                {
                                    // Raw markers are in 32768-per-turn units; 8192 (a quarter
                                    // turn) gives 324000 arc seconds.
                                    markers[i] = (int)(markers[i] * 1296000.0 / 32768);
                                }
                            }
                        }
                        // markers is never null here because ToIntList always returns an array, so
                        // an empty list is still passed on.
                        if (markers != null)
                            srds.SetMarkerAngles(markers);

                    }
                    if (d.Fourier != null)
                    {
                        double[] fr = ToDoubleList(d.Fourier);
                        srds.SetFourier(fr);
                    }
                    if (d.FourierPan != null)
                    {
                        double[] fr1 = ToDoubleList(d.FourierPan);
                        srds.SetFourierPan(fr1);
                    }

                    // Only the first text block of the table is read, and NPoints must equal the
                    // number of parsed values.
                    EncoderCorrTableType em = d.MirrorEncoderCorrTable;
                    if (em != null && em.Text.Length > 0)
                    {
                        int n = em.NPoints;
                        Int32[] vals = ToIntList(em.Text[0]);
                        // A table whose value count differs from NPoints aborts the whole push
                        // with an exception.
                        if (vals.Length != n)
                            throw new Exception("Wrong length of mirror encoder correction table");
                        srds.SetMirrCorrTable(n, vals);
                    }
                    EncoderCorrTableType ep = d.PanEncoderCorrTable;
                    if (ep != null && ep.Text.Length > 0)
                    {
                        int n = ep.NPoints;
                        Int32[] vals = ToIntList(ep.Text[0]);
                        if (vals.Length != n)
                            throw new Exception("Wrong length of pan encoder correction table");
                        srds.SetPanCorrTable(n, vals);
                    }
                    // Encoder pulse counts are read from the hardware item that matches the
                    // identified system. A hardware item of the other type leaves the counts
                    // unset.
                    if (ident.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL)
                    {
                        TmlMotorsType mot = null;
                        if (m_content.HardwareConfiguration.DeflectionSystem != null)
                            mot = m_content.HardwareConfiguration.DeflectionSystem.Item 
                                as TmlMotorsType;
                        if (mot != null)
                        {

                            // A count of 1 stays in place for any axis whose parameter block is
                            // missing.
                            int encPulsesPan = 1;
                            int encPulsesMirr = 1;
                            if (mot.TmlMotor_0 != null
                                && mot.TmlMotor_0.TmlMotor_0_Parameters != null)
                                encPulsesPan = mot.TmlMotor_0.TmlMotor_0_Parameters.EncoderCount;
                            if (mot.TmlMotor_1 != null
                                && mot.TmlMotor_1.TmlMotor_1_Parameters != null)
                                encPulsesMirr = mot.TmlMotor_1.TmlMotor_1_Parameters.EncoderCount;
                            // Mirror count comes first, pan second; motor 0 is the pan axis and
                            // motor 1 or passive axis 1 the mirror. A missing parameter block
                            // leaves a count of 1.
                            srds.SetNPulses(encPulsesMirr, encPulsesPan);
                        }
                    }
                    else if (ident.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA)
                    {
                        OEMDeflectionTypeA oem = null;
                        if (m_content.HardwareConfiguration.DeflectionSystem != null)
                            oem = m_content.HardwareConfiguration.DeflectionSystem.Item
                                as OEMDeflectionTypeA;
                        if (oem != null)
                        {

                            int encPulsesPan = 1;
                            int encPulsesMirr = 1;
                            if (oem.TmlMotor_0 != null
                                && oem.TmlMotor_0.TmlMotor_0_Parameters != null)
                                encPulsesPan = oem.TmlMotor_0.TmlMotor_0_Parameters.EncoderCount;
                            if (oem.PassiveAxis_1 != null
                                && oem.PassiveAxis_1.PassiveAxis_1_Parameters != null)
                                encPulsesMirr = oem.PassiveAxis_1.PassiveAxis_1_Parameters.EncoderCount;
                            srds.SetNPulses(encPulsesMirr, encPulsesPan);
                        }

                    }
                    // Close is called before returning, so the fixed-deflector fallback below is
                    // skipped once a spherical group has been handled.
                    srds.Close();
                    return;
                }
            }
            // default - if error or not using
            IFixedRayDeflectorSetter fds = ri.MakeFixedDeflectorSetter();
            fds.Close();
        }

        /// <summary>
        /// Pushes ambiguity-resolution settings for one configuration key. Nothing is pushed when
        /// no entry matches or the group is absent; OperationModes itself is dereferenced without a
        /// check.
        /// </summary>
        public void PushAmpResolveConf(string confKey, IRayInfoExSetter irc)
        {
            ResolveAmbiguityGroupType rg = m_content.OperationModes.ResolveAmbiguityGroup;
            if (rg == null || rg.ResolveAmbiguityConf == null)
                return;
            foreach (ResolveAmbiguityConfType c in rg.ResolveAmbiguityConf)
            {
                if (c.ConfKey == confKey)
                {
                    if (c.MinFreqSpecified)
                        irc.SetAmbResolveMinFreq(c.MinFreq);
                    // Weights are taken only when present; MaxDistance is always set for the
                    // matching entry, and only the first match is used.
                    string w = c.Weight;
                    if (w != null)
                    {
                        Int32[] weights = ToIntList(w);
                        irc.SetAmbResolveWeight(weights);
                    }
                    irc.SetMaxDistance(c.MaxDistance);
                    if (c.NoiseCorrection != null)
                    {
                        // Noise correction values are parsed as a space- or comma-separated list
                        // of doubles.
                        irc.SetNoiseCorrection(ToDoubleList(c.NoiseCorrection));
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Pushes tilt coefficients, angles and delay, with vx null when no TCorr list is present.
        /// Corrections is dereferenced without a check.
        /// </summary>
        public void PushTiltSensorData(IRayInfoExSetter irc)
        {
            TiltSensorType tst = m_content.Corrections.TiltSensor;
            if (tst == null) return;
            string tcorr = tst.TCorr;
            double[] vx = null;
            if (tcorr != null)
            {
                string[] mmm = tcorr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                vx = new double[mmm.Length];
                for (int i = 0; i < vx.Length; i++)
                    vx[i] = InvDouble.Parse(mmm[i]);
            }
            irc.SetTiltData(tst.CoeffX, tst.CoeffY,
                tst.AngleX, tst.AngleY, tst.Delay, vx);

        }
        /// <summary>
        /// Delay data is optional; when it is absent nothing is pushed and the setter is not
        /// touched.
        /// </summary>
        public void PushDelayData(IRayInfoExSetter irc)
        {
            DelayInfoType d = m_content.Corrections.DelayInfo;
            if (d == null) return;
            irc.SetDelays(d.AbsDelay, d.CoeffDelay);
        }
        /// <summary>
        /// Adds every camera in file order; unlike PushCameraProcessingData's siblings, no Close is
        /// called here.
        /// </summary>
        public void PushCameraProcessingData(IRayInfoExSetter irc)
        {
            CameraParamsType[] cp = m_content.Corrections.CameraSet;
            if (cp == null)
                return;
            foreach (CameraParamsType c in cp)
            {
                irc.AddCamera(c.Id, c.Position, c.Parameters);
            }
        }

        /// <summary>
        /// Pushes the frequency index and value, then one matching entry per correction kind, and
        /// always ends with Close. Example: OpModeKey "M1" and FreqTypeKey "F2" give the index
        /// "M1#F2".
        /// </summary>
        public void PushSinglePassRayCorr(ProcessKeys keys, IRayCorrSetter irc)
        {
            // The frequency index is formed as "opmode#freqtype".
            irc.SetFreqIdx(keys.OpModeKey + "#" + keys.FreqTypeKey);
            // freq
            foreach (FrequencyType freq in m_content.OperationModes.FrequencyGroup.Frequency)
            {
                if (keys.CheckOpModeKey(freq.OpModeKey)
                    &&
                    keys.CheckFreqTypeKey(freq.FreqTypeKey)
                    )
                 irc.SetFreq(freq.Value);
            }
            // Frequencies are pushed even without corrections; Close must still be called.
            if (m_content.Corrections == null)
            {
                irc.Close();
                return;
            }
            // Acorr
            if (m_content.Corrections.CDistAmplGroup != null)
            {
                if (m_content.Corrections.CDistAmplGroup.CDistAmpl != null)
                    foreach (CDistAmplType cda in m_content.Corrections.CDistAmplGroup.CDistAmpl)
                    {
                        if (keys.CheckOpModeKey(cda.OpModeKey)
                            && keys.CheckFreqTypeKey(cda.FreqTypeKey))
                        {
                            // The amplitude table starts at an implicit origin with ACorrStep
                            // spacing between values.
                            int step = cda.ACorrStep;
                            // Only the first text block of the entry is used; a missing one gives
                            // an empty list.
                            Int32[] ampls = ToIntList(cda.Text != null ? cda.Text[0] : null);
                            irc.SetACorr(step, ampls);
                            break;
                        }
                    }
                // The variable amplitude table is searched separately, so a file may supply either
                // one or both amplitude tables.
                if (m_content.Corrections.CDistAmplGroup.CDistAmplVar != null)
                    foreach (CDistAmplVarType cda in m_content.Corrections.CDistAmplGroup.CDistAmplVar)
                    {
                        if (keys.CheckOpModeKey(cda.OpModeKey)
                            && keys.CheckFreqTypeKey(cda.FreqTypeKey))
                        {
                            int[] ampls = ToIntList(cda.Text != null ? cda.Text[0] : null);
                            irc.SetACorrVar(ampls);
                            break;
                        }
                    }
            }
            // Dcorr
            if (m_content.Corrections.CDistDistGroup != null)
            {
                // Distance corrections carry both a start and a step, and only the first matching
                // entry's first text block is used.
                foreach (CDistDistType cdd in m_content.Corrections.CDistDistGroup.CDistDist)
                {
                    if (keys.CheckOpModeKey(cdd.OpModeKey)
                        && keys.CheckFreqTypeKey(cdd.FreqTypeKey))
                    {
                        int start = cdd.DCorrStart;
                        int step = cdd.DCorrStep;
                        Int32[] dists = ToIntList(cdd.Text != null ? cdd.Text[0] : null);
                        irc.SetDCorr(start, step, dists);
                        break;
                    }
                }
            }
            // LTemp
            if (m_content.Corrections.CLTempBoardGroup != null)
            {
                // Board, laser and receiver temperature coefficients are each taken from the first
                // entry matching both keys, and a missing group is skipped.
                foreach (CLTempBoardType cl in m_content.Corrections.CLTempBoardGroup)
                {
                    if (keys.CheckOpModeKey(cl.OpModeKey)
                        && keys.CheckFreqTypeKey(cl.FreqTypeKey))
                    {
                        irc.SetLTempBoard(cl.LTempBoard);
                        break;
                    }
                }
            }
            // LTemp
            if (m_content.Corrections.CLTempLaserGroup != null)
            {
                foreach (CLTempLaserType cl in m_content.Corrections.CLTempLaserGroup)
                {
                    if (keys.CheckOpModeKey(cl.OpModeKey)
                        && keys.CheckFreqTypeKey(cl.FreqTypeKey))
                    {
                        irc.SetLTempLaser(cl.LTempLaser);
                        break;
                    }
                }
            }
            // LTemp
            if (m_content.Corrections.CLTempReceiverGroup != null)
            {
                foreach (CLTempReceiverType cl in m_content.Corrections.CLTempReceiverGroup)
                {
                    if (keys.CheckOpModeKey(cl.OpModeKey)
                        && keys.CheckFreqTypeKey(cl.FreqTypeKey))
                    {
                        irc.SetLTempReceiver(cl.LTempReceiver);
                        break;
                    }
                }
            }
            if (m_content.Corrections.CPhaseInfoGroup != null)
            {
                // The zero phase pushed here is the value SetZPZ can change in memory.
                foreach (CPhaseInfoType cpi in m_content.Corrections.CPhaseInfoGroup)
                {
                    if (keys.CheckOpModeKey(cpi.OpModeKey)
                        && keys.CheckFreqTypeKey(cpi.FreqTypeKey))
                    {
                        irc.SetZPhase(cpi.PhZ);
                        break;
                    }
                }
            }
            // amp corr
            if (m_content.Corrections.AmpCorrectionGroup != null)
            {
                // Only the first amplitude correction string is used, whatever the keys.
                foreach (string ss in m_content.Corrections.AmpCorrectionGroup )
                {
                    irc.SetDACorr(ToDoubleList(ss));
                    break;
                }
            }
            if (m_content.Corrections.CMarkerDataGroup != null)
            {
                foreach (CMarkerDataType cm in m_content.Corrections.CMarkerDataGroup)
                {
                    if (keys.CheckOpModeKey(cm.OpModeKey)
                        && keys.CheckFreqTypeKey(cm.FreqTypeKey))
                    {
                        // The marker data and the three RM corrections come from the same matching
                        // entry and are pushed together.
                        irc.SetMarkerData(cm.MarkerData);
                        irc.SetRMCorrA(cm.RMCorrA);
                        irc.SetRMCorrTRC(cm.RMCorrTRC);
                        irc.SetRMCorrTL(cm.RMCorrTL);
                        break;
                    }
                }
            }
            if (m_content.Corrections.COptXTalkGroup != null)
            {
                foreach (COptXTalkType cox in m_content.Corrections.COptXTalkGroup)
                {
                    if (keys.CheckOpModeKey(cox.OpModeKey)
                        && keys.CheckFreqTypeKey(cox.FreqTypeKey))
                    {
                        // Unset optical crosstalk values count as zero.
                        double optx = cox.OptXTXSpecified ? cox.OptXTX : 0;
                        double opty = cox.OptXTYSpecified ? cox.OptXTY : 0;
                        // The backward crosstalk values have no Specified flag and are passed as
                        // stored.
                        irc.SetOptXT(optx, opty, cox.BackXTX, cox.BackXTY);
                        break;
                    }
                }
            }
            if (m_content.Corrections.CExtraFreqInfoGroup != null)
            {
                foreach (CExtraFreqInfoType cef in m_content.Corrections.CExtraFreqInfoGroup)
                {
                    if (keys.CheckOpModeKey(cef.OpModeKey)
                        && keys.CheckFreqTypeKey(cef.FreqTypeKey))
                    {
                        // The per-frequency maximum crosstalk is separate from the MaxCrosstalk
                        // property, which reads the hardware usage section.
                        irc.SetMaxXTalk(cef.MaxXTalk);
                        break;
                    }
                }
            }

            // Close comes last, after every correction kind has been offered to the setter.
            irc.Close();
        }

        /// <summary>
        /// The first common-parameter entry matching the operation mode wins; -1 means none
        /// matched.
        /// </summary>
        public int FSyntDivider(ProcessKeys keys)
        {
            // Entries are checked in file order, and CommonParameters is iterated without a null
            // check.
            foreach (CommonParametersType param in m_content.HardwareSettings.CommonParameters)
            {
                if (keys.CheckOpModeKey(param.OpModeKey))
                {
                    return param.FSyntDivider;
                }
            }
            return -1;
        }
        /// <summary>
        /// On no match _ww2 stays 0 and -1 is returned; on a match both lengths come from the same
        /// entry.
        /// </summary>
        public int WindowLength(ProcessKeys keys, out int _ww2)
        {
            _ww2 = 0;
            foreach (CommonParametersType param in m_content.HardwareSettings.CommonParameters)
            {
                if (keys.CheckOpModeKey(param.OpModeKey))
                {
                    _ww2 = param.WindowLength2;
                    return param.WindowLength;
                }
            }
            return -1;
        }
        /// <summary>
        /// Same first-match rule as FSyntDivider, returning -1 when no common-parameter entry
        /// matches the mode.
        /// </summary>
        public int RefDividerA(ProcessKeys keys)
        {
            foreach (CommonParametersType param in m_content.HardwareSettings.CommonParameters)
            {
                if (keys.CheckOpModeKey(param.OpModeKey))
                {
                    return param.RefDividerA;
                }
            }
            return -1;
        }

        private IConvParams GetSingleConvParams(melvania.lib.RelPRVClasses.ConvDevice_ParametersType pars,
            int id)
        {
            ConvParams cp = new ConvParams();
			// The ADC values are always zero here.
			int p0=0, p1=0;
			cp.Active = pars.Active; cp.ADC0 = p0;cp.ADC1 = p1;cp.NPeriods=pars.NPeriods;
			// The device ID is copied so callers can tell apart entries from different devices.
			cp.ID = id;
			return cp;
        }
        /// <summary>
        /// Collects one entry for every matching parameter block on every device, so one device can
        /// contribute several. The result is an empty array when none match.
        /// </summary>
        public IConvParams[] ReadMultiConvParams(ProcessKeys keys)
        {
            ArrayList res = new ArrayList();
		    if (m_content.HardwareSettings.ConvDevice != null)
                foreach (ConvDeviceType cdT in m_content.HardwareSettings.ConvDevice)
                {
                    foreach (melvania.lib.RelPRVClasses.ConvDevice_ParametersType p in cdT.ConvDevice_Parameters)
                    {
                        if (keys.CheckOpModeKey(p.OpModeKey))
                        {
                            res.Add(GetSingleConvParams(p, cdT.ID));
                        }
                    }
                }
            return (IConvParams[])res.ToArray(typeof(IConvParams));
        }
        private IHFreqParams GetSingleFreqHParams(melvania.lib.RelPRVClasses.HFDevice_ParametersType pars,
            Int32 syntdiv, string roleS)
        {
            // Osc falls back by role: absent Osc gives "Osc1" for role "Signal1" and "Osc0" for
            // any other role. DivK is 0 when unspecified.
            return new HFreqParams()
            {
                FSyntDivider = syntdiv,
                Active = pars.Active,
                MultiplierH = pars.MultiplierH,
                MultiplierS = pars.MultiplierS,
                Osc = pars.Osc != null ? pars.Osc : (roleS == "Signal1" ? "Osc1" : "Osc0")
            ,
                DivK = pars.DivKSpecified ? pars.DivK : 0
            };
        }
        /// <summary>
        /// Each matching block is combined with the divider from FSyntDivider, which is -1 when no
        /// common-parameter entry matches the mode.
        /// </summary>
        public IHFreqParams[] ReadMultiFreqHParams(ProcessKeys keys)
        {
            ArrayList res = new ArrayList();
            if (m_content.HardwareSettings.HFDevice != null)
                foreach (HFDeviceType hfT in m_content.HardwareSettings.HFDevice)
                {
                    foreach (melvania.lib.RelPRVClasses.HFDevice_ParametersType p in hfT.HFDevice_Parameters)
                    {
                        if (keys.CheckOpModeKey(p.OpModeKey))
                        {
                            // The synthesizer divider is looked up again for every matching entry.
                            res.Add(GetSingleFreqHParams(p, FSyntDivider(keys), hfT.RoleS));
                        }
                    }
                }
            return (IHFreqParams[])res.ToArray(typeof(IHFreqParams));
        }
        /// <summary>
        /// Devices without a parameter list are skipped, and each matching block contributes only
        /// its B reference divider.
        /// </summary>
        public ILFreqParams[] ReadMultiFreqLParams(ProcessKeys keys)
        {
            ArrayList res = new ArrayList();
            if (m_content.HardwareSettings.LFDevice != null)
                foreach (LFDeviceType lfT in m_content.HardwareSettings.LFDevice)
                {
                    if (lfT.LFDevice_Parameters != null)
                    {
                        foreach (LFDevice_ParametersType p in lfT.LFDevice_Parameters)
                        {
                            if (keys.CheckOpModeKey(p.OpModeKey))
                            {
                                LFreqParams rp = new LFreqParams();
                                rp.RefDividerB = p.RefDividerB;
                                res.Add(rp);
                            }
                        }
                    }
                }
            return (ILFreqParams[])res.ToArray(typeof(ILFreqParams));
        }
        /// <summary>
        /// Only NPeriods and the device ID are filled; other ConvParams members keep their
        /// defaults.
        /// </summary>
        private IConvParams GetSingleConv18Params(melvania.lib.RelPRVClasses.ConvDeviceBR18_ParametersType pars,
            int id)
        {
            return new ConvParams()
            {
                NPeriods = pars.NPeriods,
                ID = id
            };
        }
        public IConvParams[] ReadMultiConv18Params(ProcessKeys keys)
        {
            ArrayList res = new ArrayList();
            if (m_content.HardwareSettings.ConvDeviceBR18 != null)
                foreach (ConvDeviceBR18Type cdT in m_content.HardwareSettings.ConvDeviceBR18)
                {
                    foreach (ConvDeviceBR18_ParametersType p in cdT.ConvDevice_Parameters)
                    {
                        if (keys.CheckOpModeKey(p.OpModeKey))
                        {
                            res.Add(GetSingleConv18Params(p, cdT.ID));
                        }
                    }
                }
            return (IConvParams[])res.ToArray(typeof(IConvParams));
        }
        private IHeterodyne18Params GetSingleHeter18Params(melvania.lib.RelPRVClasses.HeterodyneDeviceBR18_ParametersType pars,
            int id, int syntdiv)
        {
            // Here an unspecified DivK defaults to 1, unlike the H-frequency parameters, where it
            // defaults to 0.
            return new Heterodyne18Params()
            {
                Id = id,
                FSyntDivider = syntdiv,
                Multiplier = pars.Multiplier,
                Osc = pars.Osc,
                DivK = pars.DivKSpecified ? pars.DivK : 1
            };
        }
        public IHeterodyne18Params[] ReadMultiHeter18Params(ProcessKeys keys)
        {
            ArrayList res = new ArrayList();
            if (m_content.HardwareSettings.HeterodyneDeviceBR18 != null)
                foreach (HeterodyneDeviceBR18Type hfT in m_content.HardwareSettings.HeterodyneDeviceBR18)
                {
                    foreach (HeterodyneDeviceBR18_ParametersType p in hfT.HeterodyneDevice_Parameters) // по модам
                    {
                        if (keys.CheckOpModeKey(p.OpModeKey))
                        {
                            res.Add(GetSingleHeter18Params(p, hfT.ID, FSyntDivider(keys)));
                        }
                    }
                }
            return (IHeterodyne18Params[])res.ToArray(typeof(IHeterodyne18Params));
        }
        /// <summary>
        /// A missing GenType becomes "Sum", and the period list decides the frequency count.
        /// </summary>
        private BitGen18Params GetSingleBitGen18Params(melvania.lib.RelPRVClasses.BitGenDeviceBR18_ParametersType pars)
        {
            BitGen18Params ph = new BitGen18Params();
            ph.GenType = pars.GenType;
            if (ph.GenType == null)
                ph.GenType = "Sum";
            ph.RateCoeff = pars.RateCoeff;
            ph.LSeq = pars.LSequence;
            // Example: NPeriods "10 20 30" gives NFreq 3 and, with no Coeffs, coefficients [1.0,
            // 1.0, 1.0].
            ph.NPeriods = ToIntList(pars.NPeriods);
            // The frequency count is the number of period values; default coefficients are all
            // 1.0, one per frequency.
            ph.NFreq = ph.NPeriods.Length;
            if (pars.Coeffs == null)
            {
                ph.Coeffs = new double[ph.NFreq];
                for (int i = 0; i < ph.NFreq; i++)
                    ph.Coeffs[i] = 1.0;
            }
            else
            {
                // Given coefficients are not checked against NFreq.
                ph.Coeffs = ToDoubleList(pars.Coeffs);
            }
            ph.BitSeq = pars.Sequence;
            return ph;
        }
        /// <summary>
        /// Returns the first matching parameter block across all devices, or null when none matches
        /// or no such device exists.
        /// </summary>
        public BitGen18Params ReadBitGen18Params(ProcessKeys keys)
        {
            if (m_content.HardwareSettings.BitGenDeviceBR18 != null)
                foreach (BitGenDeviceBR18Type bgdbr in m_content.HardwareSettings.BitGenDeviceBR18)
                {
                    foreach (BitGenDeviceBR18_ParametersType p in bgdbr.BitGenDeviceBR18_Parameters)
                    {
                        if (keys.CheckOpModeKey(p.OpModeKey))
                        {
                            return GetSingleBitGen18Params(p);
                        }
                    }
                }
            return null;
        }

        /// <summary>
        /// OpModeKey may list several modes separated by ';'; only the first entry with a matching
        /// frequency type and mode is changed, and false means nothing was changed.
        /// </summary>
        public bool SetZPZ(string mode, string ft, int val)
        {
            // Changes only the in-memory content; SavePRV must be called to write the new phase to
            // disk.
            CPhaseInfoType[] cpis = m_content.Corrections.CPhaseInfoGroup;
            foreach (CPhaseInfoType cpi in cpis)
            {
                if (cpi.FreqTypeKey == ft)
                {
                    // Tokens are compared exactly: "A;B" matches mode "B", but "A; B" yields " B",
                    // which does not.
                    string[] mm = cpi.OpModeKey.Split(new char[] { ';' });
                    foreach (string m in mm)
                    {
                        if (m == mode)
                        {
                            cpi.PhZ = val;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #region Unpacking
        /// <summary>
        /// Uses the same "&lt;?xml" marker as File2XmlString to decide whether the bytes need
        /// unpacking.
        /// </summary>
        public static string ConditionallyUnpack(byte[] bxml)
        {
            return Crunch.ConditionallyUnpack(bxml, "<?xml");
        }
        /// <summary>
        /// Re-reads the file from disk rather than re-serializing m_content, so the sum is checked
        /// against the exact text on disk; any exception, including a missing file or bad XML,
        /// yields false.
        /// </summary>
        public bool CheckControlSum()
        {
            try
            {
                // Read before the file-name check, so a null m_content throws and is caught,
                // returning false.
                int version = m_content.CheckSum;
                if (m_sfile_name == null) return false;
                XmlDocument xd = new XmlDocument();
                // With a null resolver, XmlDocument does not fetch external DTDs or entities named
                // in the file.
                xd.XmlResolver = null;
                string pp = File2XmlString(m_sfile_name);
                xd.LoadXml(pp);
                CheckSum csm = new CheckSum();
                ComputeCheckSum(xd.DocumentElement, csm);
                // The computed sum is compared with the CheckSum read from the content when it was
                // loaded, not with the file's attribute directly.
                return (csm.Value == version);
            }catch
            {
            }
            return false;
        }

        /// <summary>
        /// Same check against an XML string already in memory; the sum is compared with the value
        /// held in m_content, not with the attribute in _xmlString.
        /// </summary>
        public bool CheckControlSum(string _xmlString)
        {
            try
            {
                // A null m_content throws here and is caught, so the method returns false.
                int version = m_content.CheckSum;
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                string pp = _xmlString;
                xd.LoadXml(pp);
                CheckSum csm = new CheckSum();
                ComputeCheckSum(xd.DocumentElement, csm);
                return (csm.Value == version);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Checksum covers every element name, every attribute name and value except CheckSum
        /// itself, and every text node in document order; comments, whitespace and CDATA nodes are
        /// not counted, so reformatting that only adds whitespace keeps the sum, but reordering
        /// elements or attributes may change it.
        /// </summary>
        public static void ComputeCheckSum(XmlElement top, CheckSum cs)
        {
            // Walks the element tree depth-first in document order, feeding names and values into
            // the one CheckSum accumulator, so order affects the result.
            XmlNode nn = null;
            nn = top;
            cs.Inc(top.Name);
            foreach (XmlAttribute a in top.Attributes)
            {
                // The stored sum lives in this attribute, so it must be skipped or the sum would
                // depend on itself.
                if (a.Name != "CheckSum")
                {
                    cs.Inc(a.Name);
                    cs.Inc(a.Value);
                }
            }
            nn = nn.FirstChild;
            for (; nn != null; nn = nn.NextSibling)
            {
                if (nn.NodeType == XmlNodeType.Element)
                    ComputeCheckSum((XmlElement)nn, cs);
                else if (nn.NodeType == XmlNodeType.Text)
                {
                    // A text node's Name is always "#text", so each text node adds that fixed name
                    // followed by its content.
                    cs.Inc(nn.Name);
                    cs.Inc(((XmlText)nn).Value);
                }
            }
        }
        #endregion Unpacking
    }


}
