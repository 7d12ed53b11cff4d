/*
 * Wraps the PARAMETERS tree deserialized from an XML parameter file and answers queries about it.
 * The tree comes from a file (optionally schema-checked first), from an XML string, or from raw
 * bytes that are unpacked when they don't start with an XML declaration. Read accessors expose
 * configurations, module descriptions and hardware settings. The Push methods copy calibration and
 * correction values into setter interfaces, many of them choosing the first entry whose
 * operation-mode and frequency-type keys match a ProcessKeys and falling back to a fixed default
 * otherwise. The tree can be written back as XML, and a checksum over element names, attributes
 * and text checks a file or string against the stored CheckSum value.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Configuration;



namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Every accessor reads m_content directly, so an instance is only usable once a constructor or
    /// LoadPRV has filled it; ScannerIdentification results are cached on top of it.
    /// </summary>
    public class RelPrvContent : IPrvContentS, IPrvContent
    {
        /// <summary>
        /// Backing field for m_content; derived classes go through the protected property, not this
        /// field.
        /// </summary>
        private melvania.lib.RelPRVClasses.PARAMETERS mm_content;
        protected melvania.lib.RelPRVClasses.PARAMETERS m_content { get { return mm_content; } set { mm_content = value; } }
        /// <summary>
        /// Path of the loaded file; ScanParametersFile and ZENDENIXFileName both expose it, and the
        /// parameterless CheckControlSum rereads the file it names. It stays null for instances
        /// built from a PARAMETERS object or a string.
        /// </summary>
        protected string m_sfile_name;
        /// <summary>
        /// Count of schema validation events; reset and read only inside ReadValidate, and
        /// incremented by vhandler.
        /// </summary>
        private int m_errcnt;

        /// <summary>
        /// Key of the selected configuration, set to the file's default key at construction and
        /// afterwards changed only through Config.
        /// </summary>
        protected string m_ConfigurationName;

        /// <summary>
        /// Cache filled by the first ScannerIdentification call that yields a correct result; it is
        /// built from whatever m_content held at that moment.
        /// </summary>
        private ScannerIdentification m_ScannerIdentification;

        /// <summary>
        /// Takes the given tree as is and selects its default configuration; DefaultConfigName
        /// dereferences content, so a null tree fails here.
        /// </summary>
        public RelPrvContent(melvania.lib.RelPRVClasses.PARAMETERS content)
        {
            m_content = content;
            m_ConfigurationName = DefaultConfigName;
        }
        public RelPrvContent(string fname, bool bChk=true)
        {
            // The configuration name is assigned after loading because DefaultConfigName reads
            // m_content. With bChk the file must pass schema validation first, otherwise
            // ReadValidate throws before anything is loaded.
            if (bChk) ReadValidate(fname); else LoadPRV(fname);  m_ConfigurationName = DefaultConfigName;
        }

        /// <summary>
        /// The file text comes from Crunch.Load, which is given "&lt;?xml" as the marker of plain
        /// XML content.
        /// </summary>
        public static string File2XmlString(string fname)
        {
            return melvania.lib.Gen.Crunch.Load(fname,"<?xml");
        }

        /// <summary>
        /// Turns raw bytes into a configuration: the named one if the file defines it, otherwise
        /// the file's default one.
        /// </summary>
        public static IPrvConfiguration GetPrvConfig(byte[] cont, string confName)
        {
            int len = cont.Length;
            // Each byte is widened to one char, so the prefix test below only needs the raw bytes
            // to begin with the ASCII declaration.
            char[] data = new char[len];
            int i;
            for (i = 0; i < len; i++)
                data[i] = (char)cont[i];
            string sss = new string(data);
            // Bytes without a leading XML declaration are handed to Crunch.UnPack, which works on
            // the original byte array rather than on the widened string.
            if (!sss.StartsWith("<?xml")) sss = melvania.lib.Gen.Crunch.UnPack(cont);
            RelPrvContent cc = RelPrvContent.FromString(sss);
            IPrvConfiguration conf = cc.GetConfiguration(confName);
            // A missing or unknown confName falls back to the default configuration key; the
            // result is still null when that key doesn't match either.
            if (conf == null) conf = cc.GetConfiguration(cc.DefaultConfigName);
            return conf;
        }

        /// <summary>
        /// The file is read twice: once here as a string for the schema check, and again by LoadPRV
        /// for deserialization.
        /// </summary>
        private void ReadValidate(string fname)
        {
            m_errcnt = 0;
            SchemaChecker sch = new SchemaChecker();
            string sss = RelPrvContent.File2XmlString(fname);
            // vhandler is called once per validation event and counts each of them, whatever its
            // severity.
            sch.validatestring(sss,new System.Xml.Schema.ValidationEventHandler(vhandler));
            // A single warning is enough to reject the file, since every event counts; the details
            // are already in the log by then.
            if (m_errcnt > 0)
                throw new Exception("Bad zendenix file: " + fname);
            LoadPRV(fname);
            
        }
        /// <summary>
        /// Logs each event with a running number, severity and message, e.g. "   1. Error:  ...",
        /// so the count in the exception matches the numbered log lines.
        /// </summary>
        private void vhandler(object sender, System.Xml.Schema.ValidationEventArgs args)
        {            
            m_errcnt++;
            melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(String.Format("{0,4}. {1}:  {2}", m_errcnt, args.Severity, args.Message));
        }

        /// <summary>
        /// Deserializes an XML string into a PARAMETERS tree, returning null instead of throwing
        /// when the XML can't be mapped.
        /// </summary>
        public static melvania.lib.RelPRVClasses.PARAMETERS ContentFromString(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(melvania.lib.RelPRVClasses.PARAMETERS));
            // Unknown nodes and attributes are only logged; deserialization carries on and simply
            // drops them.
            serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
            serializer.UnknownAttribute +=new XmlAttributeEventHandler(serializer_UnknownAttribute);

            TextReader textReader = new StringReader(xml);
            System.Xml.XmlTextReader txtReader = new System.Xml.XmlTextReader(textReader);
            // With no resolver, external DTDs or entities referenced by the text are not fetched.
            txtReader.XmlResolver = null;

            melvania.lib.RelPRVClasses.PARAMETERS res = null;
            try
            {
                res = (melvania.lib.RelPRVClasses.PARAMETERS)serializer.Deserialize(txtReader);
            }
            catch (Exception e)
            {
                // The serializer wraps the real cause, such as a bad value at a given line, in
                // InnerException, so that message is logged before the outer trace.
                if (e.InnerException != null) melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(e.InnerException.Message);
                melvania.lib.Gen.LogWin.TraceError(e);
                // The reader is closed on both the failure and the success path before returning.
                textReader.Close();
                return null;
            }
            textReader.Close();
            return res;
        }

        /// <summary>
        /// Returns null when ContentFromString fails, so callers must check before using the
        /// instance.
        /// </summary>
        public static RelPrvContent FromString(string xml)
        {
            melvania.lib.RelPRVClasses.PARAMETERS res = ContentFromString(xml);
            if (res != null) return new RelPrvContent(res);
            return null;
        }

        public melvania.lib.RelPRVClasses.PARAMETERS Content
        { get { return m_content; } }

        /// <summary>
        /// An absent CBUS_LaserSafety value counts as false.
        /// </summary>
        public bool LaserSafety
        { get { if (m_content.HardwareSettings.Usage.CBUS_LaserSafetySpecified) return m_content.HardwareSettings.Usage.CBUS_LaserSafety; else return false;} }

        /// <summary>
        /// Falls back to 200 when Max_Crosstalk isn't present in the file.
        /// </summary>
        public double MaxCrosstalk
        { get { return (m_content.HardwareSettings.Usage.Max_CrosstalkSpecified)?m_content.HardwareSettings.Usage.Max_Crosstalk:200; } }

        

        /// <summary>
        /// Flattens the keys of all configuration groups into one array in document order; null
        /// when the file has no configuration groups.
        /// </summary>
        public string[] Configs
        {
            get
            {
                if (m_content == null || m_content.Configurations == null || m_content.Configurations.ConfigurationGroup == null) return null;
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                foreach (melvania.lib.RelPRVClasses.ConfigurationGroupType gr in m_content.Configurations.ConfigurationGroup)
                    foreach (melvania.lib.RelPRVClasses.ConfigurationType conf in gr.Configuration)
                        list.Add(conf.ConfKey);
                return (string[])list.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Maps each configuration key to its display name; Hashtable.Add throws ArgumentException
        /// if two configurations share a key.
        /// </summary>
        public System.Collections.Hashtable ConfigsEx
        {
            get
            {
                if (m_content == null || m_content.Configurations == null || m_content.Configurations.ConfigurationGroup == null) return null;

                System.Collections.Hashtable list = new System.Collections.Hashtable();
                foreach (melvania.lib.RelPRVClasses.ConfigurationGroupType gr in m_content.Configurations.ConfigurationGroup)
                    foreach (melvania.lib.RelPRVClasses.ConfigurationType conf in gr.Configuration)
                        list.Add(conf.ConfKey, conf.Name);
                return list;
            }
        }


        /// <summary>
        /// Maps each group name to the string array of its configuration keys; two groups with the
        /// same name make Add throw.
        /// </summary>
        public System.Collections.Hashtable Groups
        {
            get
            {
                if (m_content == null || m_content.Configurations == null || m_content.Configurations.ConfigurationGroup == null) return null;
                System.Collections.Hashtable res = new System.Collections.Hashtable();
                foreach (melvania.lib.RelPRVClasses.ConfigurationGroupType gr in m_content.Configurations.ConfigurationGroup)
                {
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    foreach (melvania.lib.RelPRVClasses.ConfigurationType conf in gr.Configuration)
                        list.Add(conf.ConfKey);

                    res.Add(gr.Name, list.ToArray(typeof(string)));
                }
                return res;
            }
        }

        public IHVData HVCorrection
        {
            // Builds a new HVData around HVCorrectionPC on every access; nothing is cached.
            get { return new HVData(m_content.FunctionalConfiguration.HVCorrectionPC);}
        }
        


        /// <summary>
        /// Returns at most two entries: the communication module held in Item, when it is one of
        /// the six BY types tested, and the BA8X module held in Item1. Any other type in Item is
        /// skipped without notice.
        /// </summary>
        public System.Collections.Hashtable ModuleDescriptions()
        {
            System.Collections.Hashtable res = new System.Collections.Hashtable();
            
            melvania.lib.RelPRVClasses.CommunicationModuleType mod = m_content.HardwareConfiguration.Item;
            if (mod is melvania.lib.RelPRVClasses.BY73Type)
            {
                BYModuleDescription byd = new BYModuleDescription(mod as melvania.lib.RelPRVClasses.BY73Type);
                res.Add(byd.Name,byd);
            }
            else if( mod is melvania.lib.RelPRVClasses.BY73BType)
            {
                BYModuleDescription byd = new BYModuleDescription(mod as melvania.lib.RelPRVClasses.BY73BType);
                res.Add(byd.Name, byd);
            }
            else if (mod is melvania.lib.RelPRVClasses.BY73CType)
            {
                BYModuleDescription byd = new BYModuleDescription(mod as melvania.lib.RelPRVClasses.BY73CType);
                res.Add(byd.Name, byd);
            }
            else if (mod is melvania.lib.RelPRVClasses.BY73HType)
            {
                BYModuleDescription byd = new BYModuleDescription(mod as melvania.lib.RelPRVClasses.BY73HType);
                res.Add(byd.Name, byd);
            }
            else if (mod is melvania.lib.RelPRVClasses.BY74AType)
            {
                BYModuleDescription byd = new BYModuleDescription(mod as melvania.lib.RelPRVClasses.BY74AType);
                res.Add(byd.Name, byd);
            }
            else if (mod is melvania.lib.RelPRVClasses.BY76Type)
            {
                BYModuleDescription byd = new BYModuleDescription(mod as melvania.lib.RelPRVClasses.BY76Type);
                res.Add(byd.Name, byd);
            }

            // Item1 is added independently of Item, so both can be present; equal names on the two
            // descriptions make Add throw.
            melvania.lib.RelPRVClasses.BA8XType ba8x =  m_content.HardwareConfiguration.Item1;
            if (ba8x != null)
            {
                BA8XModuleDescription ba8Xd = new BA8XModuleDescription(ba8x);
                res.Add(ba8Xd.Name, ba8Xd);
            }
            
            return res;   
        }

        
        
        /// <summary>
        /// One description per CBUS module, keyed by its NAME value; every description receives the
        /// same shared CBUS_Settings block.
        /// </summary>
        public System.Collections.Hashtable CBUSModuleDescriptions()
        {
            System.Collections.Hashtable res = new System.Collections.Hashtable();
            melvania.lib.RelPRVClasses.CBUSModuleType[] mm = m_content.HardwareConfiguration.CBUS_Configuration;
            if (mm != null)
            {
                foreach (melvania.lib.RelPRVClasses.CBUSModuleType mod in mm)
                {
                    CBUSModuleDescription cd = new CBUSModuleDescription(mod,m_content.HardwareSettings.CBUS_Settings);
                    res.Add(mod.NAME.ToString(), cd);
                }
            }
            return res;   
        }

        
        /// <summary>
        /// Builds the table from the whole content tree; MotorsDescriptions below returns a table
        /// built by the same call.
        /// </summary>
        public System.Collections.Hashtable DeflectionModuleDescriptions()
        { return DeflectionModuleDescription.CreateAll(m_content); }
        public System.Collections.Hashtable MotorsDescriptions()
        { return DeflectionModuleDescription.CreateAll(m_content); }
        

        /// <summary>
        /// Collects the functional blocks present in the file under fixed keys; absent blocks
        /// simply have no entry, and an empty table is returned when there is no
        /// FunctionalConfiguration.
        /// </summary>
        public System.Collections.Hashtable FunctionalConfigurations()
        {
            System.Collections.Hashtable res = new System.Collections.Hashtable();

            if (m_content != null && m_content.FunctionalConfiguration != null)
            {
                if (m_content.FunctionalConfiguration.HVCorrectionPC != null) res.Add("HVCorrectionPC", HVCorrection);
                if (m_content.FunctionalConfiguration.FBFreq != null)
                    res.Add("FBFreq", new FBlock(m_content.FunctionalConfiguration.FBFreq));
                if (m_content.FunctionalConfiguration.FBTmlActivator != null)
                    res.Add("FBTmlActivator", new FBlock(m_content.FunctionalConfiguration.FBTmlActivator));
                object cm = null;
                // Only one camera entry is added, chosen by the runtime type of Camera.Item; an
                // item of any other type adds nothing.
                if (m_content.FunctionalConfiguration.Camera != null)
                {
                    cm = m_content.FunctionalConfiguration.Camera.Item;
                    if ( cm !=null)
                    {
                        if (cm is melvania.lib.RelPRVClasses.FBOlympusCameraType)
                            res.Add("FbOlympusHwSwitch", new FBCameraData(cm as melvania.lib.RelPRVClasses.FBOlympusCameraType));
                        else if (cm is melvania.lib.RelPRVClasses.FBBlueFox3CameraSetType)
                            res.Add("FBBlueFox3Set", new FBBlueFox3CameraSetData(cm as melvania.lib.RelPRVClasses.FBBlueFox3CameraSetType));
                        else if (cm is melvania.lib.RelPRVClasses.FBDMMCameraSetType)
                            res.Add("FBDMMCameraSet", new FBDMMCameraSetData(cm as melvania.lib.RelPRVClasses.FBDMMCameraSetType));

                    }
                }
                
            }

            return res;   
        }

        /// <summary>
        /// Null when the file has no Configurations section, and that null then flows into
        /// m_ConfigurationName.
        /// </summary>
        public string DefaultConfigName
        {
            get
            {
                if (m_content.Configurations != null) return m_content.Configurations.Default;
                return null;
            }
        }

        /// <summary>
        /// Serializes the current tree, including any in-memory edits such as SetZPZ, to a string.
        /// Returns null when serialization fails or the stream can't be read back.
        /// </summary>
        public string Content2XML()
        {
            XmlSerializerNamespaces serial_namespaces = new XmlSerializerNamespaces();
            // Binds the prefixes "hwc" and "corr" to namespaces of the same name, matching what
            // SavePRV writes.
            serial_namespaces.Add("hwc", "hwc");
            serial_namespaces.Add("corr", "corr");
            
            XmlSerializer serializer = new XmlSerializer(typeof(melvania.lib.RelPRVClasses.PARAMETERS));

            Stream outt = new System.IO.MemoryStream();
            
            try
            {
                serializer.Serialize(outt, this.m_content, serial_namespaces);
            }
            catch (Exception e)
            {
                melvania.lib.Gen.LogWin.TraceError(e);
                outt.Close();
                return null; 
            }
            string res = null;
            try
            {
                // The stream is left at its end after Serialize, so it is rewound before reading
                // it into the string.
                outt.Seek(0, SeekOrigin.Begin);
                System.IO.StreamReader reader = new System.IO.StreamReader(outt);
                res = reader.ReadToEnd();
            }
            catch (Exception ) { };
            outt.Close();
            return res;
        }
        /// <summary>
        /// Writes the same XML as Content2XML to a file and returns false if serialization fails.
        /// </summary>
        public bool SavePRV(string filename)
        {                        
            
            XmlSerializerNamespaces serial_namespaces = new XmlSerializerNamespaces();
            serial_namespaces.Add("hwc", "hwc");
            serial_namespaces.Add("corr", "corr");

            XmlSerializer serializer = new XmlSerializer(typeof(melvania.lib.RelPRVClasses.PARAMETERS));
            
            // FileMode.Create truncates an existing file, and because this open happens outside
            // the try, a failure to open throws instead of returning false.
            Stream outt =new System.IO.FileStream(filename, System.IO.FileMode.Create);      
            
            try
            {
                serializer.Serialize(outt, this.m_content,serial_namespaces);
            }
            catch (Exception e)
            {
                melvania.lib.Gen.LogWin.TraceError(e);
                // On a serialization error the file keeps whatever was written before the failure.
                outt.Close();
                return false;
            }

            outt.Close();
            return true;
        }
        /// <summary>
        /// Remembers the file name first, then reads and deserializes it and takes over the
        /// resulting tree; it reports true whenever it returns.
        /// </summary>
        private bool LoadPRV(string fname)
        {
            m_sfile_name = fname;
            
             string xml= File2XmlString(fname);
             RelPrvContent rr = RelPrvContent.FromString(xml);
             m_content = rr.Content;
            return true;
        }
        /// <summary>
        /// The two schema-location attributes are expected on the root and have no mapped property,
        /// so they are kept out of the unknown-item log.
        /// </summary>
        private static bool notsupportedattr(string s)
        { return s == "xsi:noNamespaceSchemaLocation" || s == "xsi:schemaLocation";}

        /// <summary>
        /// Logs nodes the serializer can't map, with their text and position; deserialization
        /// continues.
        /// </summary>
        protected static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            if (!notsupportedattr(e.Name))
            {
                melvania.lib.Gen.LogWin.Default.Log.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
                melvania.lib.Gen.LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
            }
        }
        
        /// <summary>
        /// Logs unmapped attributes with name, value and position; schema-location attributes are
        /// filtered first.
        /// </summary>
        protected static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            System.Xml.XmlAttribute attr = e.Attr;            
            if (!notsupportedattr(attr.Name))
            {
                melvania.lib.Gen.LogWin.Default.Log.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
                melvania.lib.Gen.LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
            }

        }


        /// <summary>
        /// Returns false with _date left at DateTime's default when there is no content or no
        /// ExpirationDate element. Out-of-range parts make the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool ExpirationDate(out DateTime _date)
        {
            _date = new DateTime();
            if (m_content == null) return false;
            melvania.lib.RelPRVClasses.ExpirationDateType dd = m_content.ParameterFileIdentification.ExpirationDate;
            if (dd == null) return false;

            _date = new DateTime(dd.Year, dd.Month, dd.Day);

            return true;
        }

        /// <summary>
        /// Builds the identification from the ScannerIdentification and ParameterFileIdentification
        /// elements and caches it. Missing or incorrect data returns null and is not cached, so
        /// later calls try again.
        /// </summary>
        public ScannerIdentification ScannerIdentification()
        {
            if (m_content == null) return null;

            if (m_ScannerIdentification != null) return m_ScannerIdentification;
            
            
            melvania.lib.RelPRVClasses.ScannerIdentification si = m_content.ScannerIdentification;
                        
            melvania.lib.RelPRVClasses.ParameterFileIdentificationType pf = m_content.ParameterFileIdentification;
            if (si == null) return null; // error

            ScannerIdentification res = new ScannerIdentification();
            
            // Deflection systems other than the two mapped below stay UNDEF.
            DEFLECTIONSYSTEM ds = DEFLECTIONSYSTEM.UNDEF;
            switch (si.DeflectionSystem)
            {
                case melvania.lib.RelPRVClasses.DeflectionSystemIdentificationType.Spherical: ds = DEFLECTIONSYSTEM.SPHERICAL; break;
                case melvania.lib.RelPRVClasses.DeflectionSystemIdentificationType.OEMDeflectionA: ds = DEFLECTIONSYSTEM.OEMDeflectionA; break;
            };

            res.SetValue(                        
                        si.ScannerId,
                        si.ScannerLabel,
                        CvtProcClass(si.ProcessingClass),
                        ds,
                        pf.MaintMode,
                        si.ScannerRepairSeq,
                        pf.ZENDENIXVersion);
            // The assembled object decides on its own correctness; a rejected one yields null
            // instead of a partially filled result.
            if (!res.IsCorrect()) return null;
            m_ScannerIdentification = res;
            return res;
        }
        

        /// <summary>
        /// Parses ScannerId as an integer and returns -1 when content or the element is missing or
        /// the text isn't a number; an id that is literally -1 can't be told apart from these
        /// cases.
        /// </summary>
        public int ScannerID()
        {
            if (m_content == null) return -1;

            melvania.lib.RelPRVClasses.ScannerIdentification si = m_content.ScannerIdentification;
                        
            if (si == null) return -1; // error

            int id;
            
            if (!int.TryParse(si.ScannerId,out id)) return -1;

            return id;
        }
        
        /// <summary>
        /// Maps the two known processing classes to relative .prp paths; any other value gives
        /// null.
        /// </summary>
        private string CvtProcClass(melvania.lib.RelPRVClasses.ProcessingClassType val)
        {
            switch(val)
            {
                case melvania.lib.RelPRVClasses.ProcessingClassType.ProcessingViLongprp: return "../Processing/ViLong.prp";
                case melvania.lib.RelPRVClasses.ProcessingClassType.ProcessingViShortprp: return "../Processing/ViShort.prp";

                 default: return null;
            }
        }
        public string ScanParametersFile
        { get { return m_sfile_name; } }

        //************************* IPrvContent Members *******************************
        public string ZENDENIXFileName
        { get { return m_sfile_name; } set { m_sfile_name = value; } }

        /// <summary>
        /// Holds the selected configuration key; assigning it does not check that the key exists.
        /// </summary>
        public string Config
        { get { return m_ConfigurationName;} set { m_ConfigurationName = value;} }

        /// <summary>
        /// Always true for this content type.
        /// </summary>
        public bool HasConfiguration
        { get { return true;} }

        /// <summary>
        /// Builds one MFConfig per configuration key, each holding a reference back to this
        /// instance. Returns null when configuration groups or OperationModes are missing, and a
        /// repeated ConfKey makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, IPrvConfiguration> ListConfigurations()
        {
            if (m_content == null || m_content.Configurations == null || this.m_content.Configurations.ConfigurationGroup == null) return null;

            if (Content.OperationModes == null) return null;

            Dictionary<String, IPrvConfiguration> res = new Dictionary<string, IPrvConfiguration>();
            foreach (melvania.lib.RelPRVClasses.ConfigurationGroupType gr in  m_content.Configurations.ConfigurationGroup)
                foreach (melvania.lib.RelPRVClasses.ConfigurationType conf in gr.Configuration)
                    res.Add(conf.ConfKey, new MFConfig(conf.ConfKey,this));
            
            return res;
        }

        /// <summary>
        /// Returns null for a null or empty name, a file without OperationModes, or an unknown key;
        /// otherwise a new MFConfig that reads its data back through this instance.
        /// </summary>
        public IPrvConfiguration GetConfiguration(string fullName)
        {
            if (String.IsNullOrEmpty(fullName)) return null;
            if (Content.OperationModes == null) return null;
            melvania.lib.RelPRVClasses.ConfigurationType conf = GetConfigType(fullName);
            if (conf == null) return null;
            
            return new MFConfig(conf.ConfKey,this);

        }


        /// <summary>
        /// Resolves the key with GetConfiguration and asks that configuration for its deflection
        /// info, giving null for an unknown key.
        /// </summary>
        public IDeflectionInfo GetDeflectionInfo(string fullName)
        {
            IPrvConfiguration conf = GetConfiguration(fullName);
            if (conf == null) return null;
            return conf.GetDeflectionInfo();
        }

        /// <summary>
        /// Frequency count of the named configuration, or 0 when the key can't be resolved.
        /// </summary>
        public int NFreq(string fullName)
        {
            IPrvConfiguration conf = GetConfiguration(fullName);
            if (conf == null) return 0;
            return conf.NFreq();
        }




        /// <summary>
        /// Without a BA8X module in Item1 the mode defaults to CONVMODE.A0.
        /// </summary>
        public melvania.lib.Interfaces.CONVMODE GetConvMode()
        {
            melvania.lib.RelPRVClasses.BA8XType ba8x = m_content.HardwareConfiguration.Item1;

            if (ba8x != null)
            {
                BA8XModuleDescription ba8Xd = new BA8XModuleDescription(ba8x);
                return ba8Xd.ConvMode;
            }
            return melvania.lib.Interfaces.CONVMODE.A0;
        }

        /// <summary>
        /// Reads Fcrystal from the BA8X module; without one the constant 77.760 is returned.
        /// </summary>
        public double GetFCrystal()
        {
            melvania.lib.RelPRVClasses.BA8XType ba8x = m_content.HardwareConfiguration.Item1;

            if (ba8x != null)
            {
                return ba8x.Fcrystal;
            }
            return 77.760;
        }

        /// <summary>
        /// Linear search over all groups in document order; the first configuration whose ConfKey
        /// equals Key exactly wins.
        /// </summary>
        private melvania.lib.RelPRVClasses.ConfigurationType GetConfigType(string Key)
        {
            if (m_content.Configurations == null) return null;
            foreach (melvania.lib.RelPRVClasses.ConfigurationGroupType gr in m_content.Configurations.ConfigurationGroup)
                foreach (melvania.lib.RelPRVClasses.ConfigurationType conf in gr.Configuration)
                    if(conf.ConfKey==Key) return conf;
            return null;
            
        }
        

        /// <summary>
        /// Splits on both spaces and commas; the empty tokens produced by adjacent separators are
        /// dropped later, so "1, 2" gives [1, 2]. A null string gives an empty array, never null.
        /// </summary>
        public static int[] ToIntList(string dt)
        {
            if (dt == null) return new int[0];
            return RelPrvContent.ToIntList(dt.Split(' ', ','));
        }
        /// <summary>
        /// Empty and null tokens are skipped; any other token must parse as an integer or
        /// Int32.Parse throws FormatException.
        /// </summary>
        public static int[] ToIntList(string[] dat)
        {
            if (dat == null) return new int[0];
            List<int> res = new List<int>();
            foreach (string s in dat)
            {
                if (s != "" && s != null)
                    res.Add(Int32.Parse(s));
            }
            return res.ToArray();
        }

        /// <summary>
        /// Same splitting as ToIntList; a null string gives an empty array.
        /// </summary>
        public static double[] ToDoubleList(string dt)
        {
            if (dt == null) return new double[0];            
            return RelPrvContent.ToDoubleList(dt.Split(' ', ','));
        }
        /// <summary>
        /// Empty and null tokens are skipped and each remaining token goes through InvDouble.Parse.
        /// </summary>
        public static double[] ToDoubleList(string[] dat)
        {
            if (dat == null) return new double[0];
            List<double> res = new List<double>();
            foreach (string s in dat)
            {
                if (s != "" && s != null)
                    res.Add(norlania.lib.math.InvDouble.Parse(s));
            }
            return res.ToArray();
        }

        /// <summary>
        /// Builds deflection info from the first spherical deflection group entry that has a
        /// CMirror; null when there are no corrections, no such entry, or the scanner uses another
        /// deflection system. Both accepted systems are reported as SPHERICAL.
        /// </summary>
        public  IDeflectionInfo GetDeflInfo()
        {
            if (m_content.Corrections == null) return null;
            ScannerIdentification si = this.ScannerIdentification();
            if (si.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL ||
                si.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA )
                foreach (melvania.lib.RelPRVClasses.SphericalDeflectionSystemType cd in m_content.Corrections.SphericalDeflectionSystemGroup)
                {
                    if (cd.CMirror != null)
                    {
                        melvania.lib.RelPRVClasses.CMirrorType mr = cd.CMirror;
                        melvania.lib.RelPRVClasses.DeflectionSystemType ds = m_content.HardwareConfiguration.DeflectionSystem;
                        melvania.lib.RelPRVClasses.SupportType spt= ds!=null?ds.Support:null;

                        // SAX is rescaled by 32768/1296000, e.g. 648000 → 16384; when SAX is
                        // absent AXR is taken unchanged.
                        double ax = mr.SAXSpecified ? mr.SAX * 0x00008000L / (1296000.0) : mr.AXR;
                        int[] markers = ToIntList(mr.SMarkerAngles);
                        if (markers != null && markers.Length != 0)
                        {
                            // Uses the same scale as SAX: 648000 × 2^32 / 1296000 = 2147483648,
                            // truncated to long and shifted right by 17, gives 16384.
                            // MarkerAngles, used when SMarkerAngles is empty, is taken without
                            // scaling.
                            for (int i = 0; i < markers.Length; i++)
                                markers[i] = (int)((long)((markers[i] * Math.Pow(2, 32)) / (1296000.0)) >> 17);
                        }
                        else
                            markers = ToIntList(mr.MarkerAngles);

                        // The support range is passed only when the deflection hardware has a
                        // Support element that reports encoder support.
                        if (spt != null && spt.EncHaveSupport)
                            return new DeflectionInfo(DEFLECTIONSYSTEM.SPHERICAL,cd.PanInverted, ax, 0, spt.SupportStart, spt.SupportEnd, markers);
                        else
                            return new DeflectionInfo(DEFLECTIONSYSTEM.SPHERICAL, cd.PanInverted, ax, 0, markers);
                    }
                }
            return null;
        }

        /// <summary>
        /// Gain of the first CGainGroup entry that matches both frequency-type and op-mode keys; 1
        /// when none matches or there are no corrections.
        /// </summary>
        public double ReadGainValue(ProcessKeys keys)
        {

            if (m_content.Corrections != null)
            {
                foreach (melvania.lib.RelPRVClasses.CGainType gg in m_content.Corrections.CGainGroup)
                    if (keys.CheckFreqTypeKey(gg.FreqTypeKey) && keys.CheckOpModeKey(gg.OpModeKey))
                            return gg.Value;
            }

            return 1;
        }
        /// <summary>
        /// Copies each camera entry's id, parameters and position into CameraData; returns null
        /// rather than an empty list when there are none.
        /// </summary>
        public List<norlania.lib.math.scan.CameraData> ReadCameraData()
        {
            melvania.lib.RelPRVClasses.CameraParamsType[] cams = m_content.Corrections.CameraSet;
            if (cams == null || cams.Length == 0) return null;       
            List<norlania.lib.math.scan.CameraData> res = new List<norlania.lib.math.scan.CameraData>();
            foreach (melvania.lib.RelPRVClasses.CameraParamsType cam in cams)
            {
                res.Add(new norlania.lib.math.scan.CameraData {Id=cam.Id,Parameters=cam.Parameters,Position = cam.Position});
            }
            return res;
        }
            
       

        /// <summary>
        /// Configures only the first spherical deflection group entry and returns after closing its
        /// setter. The fixed deflector is used for other deflection systems or an empty group.
        /// </summary>
        public void PushDeflectionData(melvania.lib.Interfaces.IRayInfoExSetter ri)
        {

            ScannerIdentification si = ScannerIdentification();

            if (si.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL ||
                si.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA )            
                foreach (melvania.lib.RelPRVClasses.SphericalDeflectionSystemType cd in m_content.Corrections.SphericalDeflectionSystemGroup)
                {

                    // Setter calls follow a fixed order: encoder coefficient, inversion flags,
                    // mirror geometry and markers, Fourier terms, correction tables, pulse counts,
                    // then Close.
                    melvania.lib.Interfaces.ISphericalRayDeflectorSetter rd = ri.MakeSphericalDeflectorSetter();
                    rd.SetEncoderCoeff(cd.PanEncoderCoeff);
                    rd.SetPanInverted(cd.PanInverted, cd.MirrorInverted);

                    if (cd.CMirror != null)
                    {
                        melvania.lib.RelPRVClasses.CMirrorType mr = cd.CMirror;
                        // The S-prefixed values are used as they are; the others are converted,
                        // AXR through division by 32768 and multiplication by 1296000, the reverse
                        // of the scaling in GetDeflInfo.
                        double ax = mr.SAXSpecified ? mr.SAX : mr.AXR / 0x00008000L * (1296000.0);
                        // Plain angle values are multiplied by 3600 to match the S-prefixed form.
                        double axangle = mr.SMirrorAxisAngleSpecified ? mr.SMirrorAxisAngle : mr.MirrorAxisAngle * 3600.0;
                        double angle = mr.SMirrorAngleSpecified ? mr.SMirrorAngle : mr.MirrorAngle * 3600.0;
                        // RayDirX/π×180 gives degrees and ×3600 gives arcseconds, e.g. π/2 →
                        // 324000.
                        double RayDirX = mr.SRayDirXSpecified ? mr.SRayDirX : (mr.RayDirX / Math.PI) * (180.0 * 3600.0);
                        double RayDirY = mr.SRayDirYSpecified ? mr.SRayDirY : (mr.RayDirY / Math.PI) * (180.0 * 3600.0);
                        double MirrorPrec = mr.SMirrorPrecSpecified ? mr.SMirrorPrec : 0;
                        rd.SetAX(ax);
                        rd.SetMirror(axangle, mr.MirrorAxisShift, angle, mr.MirrorPos, RayDirX, RayDirY, mr.RayShiftX, mr.RayShiftY, MirrorPrec);

                        int[] markers = ToIntList(mr.SMarkerAngles);
                        if (markers == null || markers.Length == 0)
                        {
                            markers = ToIntList(mr.MarkerAngles);
                            if (markers != null)
                            { // for computations in arcsec
                                for (int i = 0; i < markers.Length; i++)
                                    markers[i] = (int)(markers[i] * (1296000.0 / 0x00008000L));
                            }
                        }
                        if (markers != null)
                            rd.SetMarkerAngles(markers);
                    }

                    if (cd.Fourier!= null)
                    {
                        double[] val = ToDoubleList(cd.Fourier);
                        rd.SetFourier(val);                        
                    }

                    if (cd.FourierPan!=null)
                    {
                        double[] val = ToDoubleList(cd.FourierPan);
                        rd.SetFourierPan(val);
                    }

                    melvania.lib.RelPRVClasses.EncoderCorrTableType mrt = cd.MirrorEncoderCorrTable;
                    // Only the first Text node of the table is parsed, and its token count must
                    // equal NPoints. For example NPoints 4 with "0 1 2" throws, leaving the setter
                    // unclosed.
                    if (mrt != null && mrt.Text.Length > 0)
                    {
                        int mtblnp = mrt.NPoints;
                        int[] pts =ToIntList(mrt.Text[0]);
                        if (pts.Length != mtblnp) throw new System.Exception("Wrong length of mirror encoder correction table");
                        rd.SetMirrCorrTable(mtblnp, pts);
                    }
                    melvania.lib.RelPRVClasses.EncoderCorrTableType trt = cd.PanEncoderCorrTable;
                    if (trt != null && trt.Text.Length > 0)
                    {
                        int mtblnp = trt.NPoints;
                        int[] pts = ToIntList(trt.Text[0]);
                        if (pts.Length != mtblnp) throw new System.Exception("Wrong length of pan encoder correction table");
                        rd.SetPanCorrTable(mtblnp, pts);
                    }

                    if (si.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL)
                    {
                        melvania.lib.RelPRVClasses.TmlMotorsType motors = null;
                        if (m_content.HardwareConfiguration.DeflectionSystem != null)
                            motors = m_content.HardwareConfiguration.DeflectionSystem.Item as melvania.lib.RelPRVClasses.TmlMotorsType;
                        if (motors != null)
                        {
                            // A missing motor or missing motor parameters leave that pulse count
                            // at 1. SetNPulses is called only when the deflection Item has the
                            // motor type expected for the system.
                            int mirrornpulses = 1, panpulses = 1;
                            if (motors.TmlMotor_0 != null && motors.TmlMotor_0.TmlMotor_0_Parameters != null)
                                mirrornpulses = motors.TmlMotor_0.TmlMotor_0_Parameters.EncoderCount;
                            if (motors.TmlMotor_1 != null && motors.TmlMotor_1.TmlMotor_1_Parameters != null)
                                panpulses = motors.TmlMotor_1.TmlMotor_1_Parameters.EncoderCount;
                            rd.SetNPulses(panpulses, mirrornpulses);
                        }
                    }
                    else if (si.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA)
                    {
                        melvania.lib.RelPRVClasses.OEMDeflectionTypeA motors = null;
                        if (m_content.HardwareConfiguration.DeflectionSystem != null)
                            motors = m_content.HardwareConfiguration.DeflectionSystem.Item as melvania.lib.RelPRVClasses.OEMDeflectionTypeA;
                        if (motors != null)
                        {
                            int mirrornpulses = 1, panpulses = 1;
                            if (motors.TmlMotor_0 != null && motors.TmlMotor_0.TmlMotor_0_Parameters != null)
                                mirrornpulses = motors.TmlMotor_0.TmlMotor_0_Parameters.EncoderCount;
                            // For this system the pan count comes from the passive axis instead of
                            // a second motor.
                            if (motors.PassiveAxis_1 != null && motors.PassiveAxis_1.PassiveAxis_1_Parameters != null)
                                panpulses = motors.PassiveAxis_1.PassiveAxis_1_Parameters.EncoderCount;
                            rd.SetNPulses(panpulses, mirrornpulses);
                        }
                    }
                    rd.Close();
                    return;
                }
            // otherwise fixed mirror
            melvania.lib.Interfaces.IFixedRayDeflectorSetter rdf = ri.MakeFixedDeflectorSetter();

            rdf.Close();

        }

        /// <summary>
        /// Applies the first ResolveAmbiguityConf whose ConfKey equals confKey; with no match
        /// nothing is set. MinFreq, Weight and NoiseCorrection are optional, while MaxDistance is
        /// always passed.
        /// </summary>
        public void PushAmpResolveConf(string confKey,melvania.lib.Interfaces.IRayInfoExSetter irc)
        {
            melvania.lib.RelPRVClasses.ResolveAmbiguityGroupType m = m_content.OperationModes.ResolveAmbiguityGroup;
            if (m == null || m.ResolveAmbiguityConf == null) return;
            foreach (melvania.lib.RelPRVClasses.ResolveAmbiguityConfType dd in m.ResolveAmbiguityConf)
                if (dd.ConfKey == confKey)
                {
                    if (dd.MinFreqSpecified) irc.SetAmbResolveMinFreq(dd.MinFreq);
                    string we = dd.Weight;
                    if (we != null)
                    {
                        int[] w = ToIntList(we);
                        irc.SetAmbResolveWeight(w);
                    }
                    irc.SetMaxDistance(dd.MaxDistance);
                    if (dd.NoiseCorrection != null)
                        irc.SetNoiseCorrection(ToDoubleList(dd.NoiseCorrection));
                    break;
                }
        }

        /// <summary>
        /// Passes tilt coefficients, angles, delay and an optional correction list; nothing is set
        /// when the file has no TiltSensor.
        /// </summary>
        public void PushTiltSensorData(melvania.lib.Interfaces.IRayInfoExSetter irc)
        {
            melvania.lib.RelPRVClasses.TiltSensorType tilt = m_content.Corrections.TiltSensor;
            if (tilt == null) return;
            double[] tcorr = null;
            
            if (tilt.TCorr != null)
            {
                string[] dat = tilt.TCorr.Split(' ');
                tcorr = new double[dat.Length];
                for (int i = 0; i < tcorr.Length; i++)
                    tcorr[i] = double.Parse(dat[i], System.Globalization.CultureInfo.InvariantCulture);
                
            }
            irc.SetTiltData(tilt.CoeffX, tilt.CoeffY,tilt.AngleX, tilt.AngleY, tilt.Delay, tcorr);            
        }

        /// <summary>
        /// Passes absolute and coefficient delays when a DelayInfo element exists.
        /// </summary>
        public void PushDelayData(melvania.lib.Interfaces.IRayInfoExSetter irc)
        {
            melvania.lib.RelPRVClasses.DelayInfoType d = m_content.Corrections.DelayInfo;
            if (d == null) return;
            irc.SetDelays(d.AbsDelay, d.CoeffDelay);
        }

        /// <summary>
        /// Adds every camera entry in document order; nothing is added when there is no CameraSet.
        /// </summary>
        public void PushCameraProcessingData(melvania.lib.Interfaces.IRayInfoExSetter irc)
        {
            melvania.lib.RelPRVClasses.CameraParamsType[] cams = m_content.Corrections.CameraSet;
            if (cams == null) return;
            foreach (melvania.lib.RelPRVClasses.CameraParamsType cam in cams )
                irc.AddCamera(cam.Id, cam.Position, cam.Parameters);
        }

        /// <summary>
        /// Fills a ray-correction setter for one op-mode/frequency-type pair and closes it on both
        /// exit paths.
        /// </summary>
        public void PushSinglePassRayCorr(ProcessKeys keys, melvania.lib.Interfaces.IRayCorrSetter irc)
        {

            // The index is the two keys joined by '#', e.g. "A" and "B" give "A#B".
            irc.SetFreqIdx(keys.OpModeKey + "#" + keys.FreqTypeKey);
            // SetFreq is called for every matching frequency entry, not only the first.
            foreach (melvania.lib.RelPRVClasses.FrequencyType fr in m_content.OperationModes.FrequencyGroup.Frequency)
                if (keys.CheckOpModeKey(fr.OpModeKey) && keys.CheckFreqTypeKey(fr.FreqTypeKey))
                     irc.SetFreq(fr.Value);

            if (m_content.Corrections == null)
            {
                irc.Close();
                return;
            }

            // For each group below, only the first entry matching both keys is applied, through
            // break.
            if (m_content.Corrections.CDistAmplGroup != null)
            {
                if (this.m_content.Corrections.CDistAmplGroup.CDistAmpl != null)
                {
                    foreach (melvania.lib.RelPRVClasses.CDistAmplType cd in m_content.Corrections.CDistAmplGroup.CDistAmpl)
                        if (keys.CheckOpModeKey(cd.OpModeKey) && keys.CheckFreqTypeKey(cd.FreqTypeKey))
                        {
                            int step = cd.ACorrStep;
                            // Only the first Text node is parsed; a null Text gives an empty
                            // array, so the setter is still called.
                            int[] md = ToIntList(cd.Text != null ? cd.Text[0] : null);
                            irc.SetACorr(step, md);
                            break;
                        }
                }
                if (this.m_content.Corrections.CDistAmplGroup.CDistAmplVar != null)
                {
                    foreach (melvania.lib.RelPRVClasses.CDistAmplVarType cd in m_content.Corrections.CDistAmplGroup.CDistAmplVar)
                        if (keys.CheckOpModeKey(cd.OpModeKey) && keys.CheckFreqTypeKey(cd.FreqTypeKey))
                        {
                            int[] md = ToIntList(cd.Text != null ? cd.Text[0] : null);
                            irc.SetACorrVar(md);
                            break;
                        }
                }
            }

            if (m_content.Corrections.CDistDistGroup != null)
            {
                foreach (melvania.lib.RelPRVClasses.CDistDistType cdd in m_content.Corrections.CDistDistGroup.CDistDist)
                    if (keys.CheckOpModeKey(cdd.OpModeKey) && keys.CheckFreqTypeKey(cdd.FreqTypeKey))
                    {
                        int start = cdd.DCorrStart;
                        int step = cdd.DCorrStep;
                        int[] md = ToIntList(cdd.Text != null ? cdd.Text[0] : null);
                        irc.SetDCorr(start, step, md);
                        break;
                    }
            }
            if (m_content.Corrections.CLTempBoardGroup != null)
            {
                foreach (melvania.lib.RelPRVClasses.CLTempBoardType ltb in m_content.Corrections.CLTempBoardGroup)
                    if (keys.CheckOpModeKey(ltb.OpModeKey) && keys.CheckFreqTypeKey(ltb.FreqTypeKey))
                    {
                        irc.SetLTempBoard(ltb.LTempBoard);
                        break;
                    }
            }
            if (m_content.Corrections.CLTempLaserGroup!=null)
            {
                foreach (melvania.lib.RelPRVClasses.CLTempLaserType ltb in m_content.Corrections.CLTempLaserGroup)
                    if (keys.CheckOpModeKey(ltb.OpModeKey) && keys.CheckFreqTypeKey(ltb.FreqTypeKey))
                    {
                        irc.SetLTempLaser(ltb.LTempLaser);
                        break;
                    }
            }
            if (m_content.Corrections.CLTempReceiverGroup != null)
            {
                foreach (melvania.lib.RelPRVClasses.CLTempReceiverType ltb in m_content.Corrections.CLTempReceiverGroup)
                    if (keys.CheckOpModeKey(ltb.OpModeKey) && keys.CheckFreqTypeKey(ltb.FreqTypeKey))
                    {
                        irc.SetLTempReceiver(ltb.LTempReceiver);
                        break;
                    }
            }
            if (m_content.Corrections.CPhaseInfoGroup != null)
            {
                foreach (melvania.lib.RelPRVClasses.CPhaseInfoType pz in m_content.Corrections.CPhaseInfoGroup)
                    if (keys.CheckOpModeKey(pz.OpModeKey) && keys.CheckFreqTypeKey(pz.FreqTypeKey))
                    {
                        irc.SetZPhase(pz.PhZ); break;
                    }
            }
            // The first string in AmpCorrectionGroup is used regardless of the keys, and the loop
            // stops after it.
            if (m_content.Corrections.AmpCorrectionGroup != null)
            {// ignore selector
                foreach (string solset in m_content.Corrections.AmpCorrectionGroup)
                {
                    irc.SetDACorr(ToDoubleList(solset));
                    break;
                }
            }
            if (m_content.Corrections.CMarkerDataGroup != null)
            {
                foreach (melvania.lib.RelPRVClasses.CMarkerDataType cmd in m_content.Corrections.CMarkerDataGroup)
                    if (keys.CheckOpModeKey(cmd.OpModeKey) && keys.CheckFreqTypeKey(cmd.FreqTypeKey))
                    {
                        irc.SetMarkerData(cmd.MarkerData);
                        irc.SetRMCorrA(cmd.RMCorrA);
                        irc.SetRMCorrTRC(cmd.RMCorrTRC);
                        break;
                    }
            }
            if (m_content.Corrections.COptXTalkGroup != null)
            {
                foreach (melvania.lib.RelPRVClasses.COptXTalkType oxt in m_content.Corrections.COptXTalkGroup)
                    if (keys.CheckOpModeKey(oxt.OpModeKey) && keys.CheckFreqTypeKey(oxt.FreqTypeKey))
                    {
                        // Unspecified optical crosstalk X and Y default to 0; the back values are
                        // passed as read.
                        double x = oxt.OptXTXSpecified ? oxt.OptXTX : 0;
                        double y = oxt.OptXTYSpecified ? oxt.OptXTY : 0;
                        irc.SetOptXT(x, y, oxt.BackXTX, oxt.BackXTY);
                        break;
                    }
            }
            if (m_content.Corrections.CExtraFreqInfoGroup != null)
            {
                foreach (melvania.lib.RelPRVClasses.CExtraFreqInfoType cei in m_content.Corrections.CExtraFreqInfoGroup)
                    if (keys.CheckOpModeKey(cei.OpModeKey) && keys.CheckFreqTypeKey(cei.FreqTypeKey))
                    {
                        irc.SetMaxXTalk(cei.MaxXTalk);                        
                        break;
                    }
            }
            irc.Close();
        }
        /// <summary>
        /// Divider of the first CommonParameters entry whose op mode matches; -1 when none does.
        /// </summary>
        public int FSyntDivider(ProcessKeys keys)
        {
            foreach (melvania.lib.RelPRVClasses.CommonParametersType cp in m_content.HardwareSettings.CommonParameters)
                if (keys.CheckOpModeKey(cp.OpModeKey))
                {
                    return cp.FSyntDivider;
                }
            return -1;
        }
        /// <summary>
        /// Returns WindowLength of the first matching entry and WindowLength2 through _ww2; with no
        /// match it gives -1 and sets _ww2 to 0.
        /// </summary>
        public int WindowLength(ProcessKeys keys, out int _ww2)
        {
            _ww2 = 0;
            foreach (melvania.lib.RelPRVClasses.CommonParametersType cp in m_content.HardwareSettings.CommonParameters)
                if (keys.CheckOpModeKey(cp.OpModeKey))
                {
                    _ww2 = cp.WindowLength2;
                    return cp.WindowLength;
                }            
            return -1;
        }
        /// <summary>
        /// RefDividerA of the first matching CommonParameters entry, or -1.
        /// </summary>
        public int RefDividerA(ProcessKeys keys)
        {
            foreach (melvania.lib.RelPRVClasses.CommonParametersType cp in m_content.HardwareSettings.CommonParameters)
                if (keys.CheckOpModeKey(cp.OpModeKey))
                    return cp.RefDividerA;
            return -1;
        }

        /// <summary>
        /// Copies Active and NPeriods and tags the result with the device id; ADC0 and ADC1 are set
        /// to 0 whatever the input.
        /// </summary>
        IConvParams GetSingleConvParams(melvania.lib.RelPRVClasses.ConvDevice_ParametersType pars,int id)
        {
            ConvParams ret = new ConvParams();
            int adc0 = 0;
            int adc1 = 0;

            ret.Active = pars.Active;
            ret.ADC0 = adc0;
            ret.ADC1 = adc1;
            ret.NPeriods = pars.NPeriods;
            ret.ID = id;
            return ret;
        }

        /// <summary>
        /// One entry for every matching parameter block across all ConvDevice elements, in document
        /// order. The result is an empty array, not null, when there are none.
        /// </summary>
        public IConvParams[] ReadMultiConvParams(ProcessKeys keys)
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            if (m_content.HardwareSettings.ConvDevice != null)
            {
                foreach (melvania.lib.RelPRVClasses.ConvDeviceType cd in m_content.HardwareSettings.ConvDevice)
                {
                    foreach (melvania.lib.RelPRVClasses.ConvDevice_ParametersType pars in cd.ConvDevice_Parameters)
                        if (keys.CheckOpModeKey(pars.OpModeKey))
                            ret.Add(GetSingleConvParams(pars,cd.ID));
                }
            }
            return (IConvParams[])ret.ToArray(typeof(IConvParams));

        }
        /// <summary>
        /// Osc falls back by role when the file omits it: "Signal1" gives "Osc1", any other role
        /// "Osc0". An unspecified DivK becomes 0.
        /// </summary>
        IHFreqParams GetSingleFreqHParams(melvania.lib.RelPRVClasses.HFDevice_ParametersType pars,int syntdiv,string roleS)
        {
            HFreqParams ret = new HFreqParams();
            ret.FSyntDivider= syntdiv;
            ret.Active = pars.Active;
            ret.MultiplierH = pars.MultiplierH;
            ret.MultiplierS = pars.MultiplierS;
            ret.Osc = pars.Osc != null ? pars.Osc : roleS=="Signal1"?"Osc1":"Osc0";
            ret.DivK = pars.DivKSpecified?pars.DivK:0; 
            return ret;
        }
        
       
        
        /// <summary>
        /// FSyntDivider is looked up again for each matching block and is -1 when no
        /// CommonParameters entry matches the op mode.
        /// </summary>
        public IHFreqParams[] ReadMultiFreqHParams(ProcessKeys keys)
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            if (m_content.HardwareSettings.HFDevice != null)
            {
                foreach (melvania.lib.RelPRVClasses.HFDeviceType cd in m_content.HardwareSettings.HFDevice)
                {                   
                    foreach (melvania.lib.RelPRVClasses.HFDevice_ParametersType pars in cd.HFDevice_Parameters)                        
                        if (keys.CheckOpModeKey(pars.OpModeKey))
                            ret.Add(GetSingleFreqHParams(pars,FSyntDivider(keys),cd.RoleS));                    
                }
            }
            return (IHFreqParams[])ret.ToArray(typeof(IHFreqParams));

        }

        /// <summary>
        /// Devices without a parameter list are skipped; only RefDividerB is copied into each
        /// result.
        /// </summary>
        public ILFreqParams[] ReadMultiFreqLParams(ProcessKeys keys)
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            if (m_content.HardwareSettings.LFDevice != null)
            {
                foreach (melvania.lib.RelPRVClasses.LFDeviceType cd in m_content.HardwareSettings.LFDevice)
                {
                    if (cd.LFDevice_Parameters != null)
                        foreach (melvania.lib.RelPRVClasses.LFDevice_ParametersType pars in cd.LFDevice_Parameters)
                            if (keys.CheckOpModeKey(pars.OpModeKey))
                            {
                                LFreqParams lpars = new LFreqParams();
                                lpars.RefDividerB = pars.RefDividerB;
                                ret.Add(lpars);
                            }
                }
            }
            return (ILFreqParams[])ret.ToArray(typeof(ILFreqParams));
        }


        /// <summary>
        /// Only NPeriods and ID are set; the other ConvParams fields keep their defaults.
        /// </summary>
        IConvParams GetSingleConv18Params(melvania.lib.RelPRVClasses.ConvDeviceBR18_ParametersType pars, int id)
        {
            ConvParams ret = new ConvParams();
            ret.NPeriods = pars.NPeriods;
            ret.ID = id;
            return ret;
        }

        //-------------------  BR18
        public IConvParams[] ReadMultiConv18Params(ProcessKeys keys)
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            if (m_content.HardwareSettings.ConvDeviceBR18 != null)
            {
                foreach (melvania.lib.RelPRVClasses.ConvDeviceBR18Type cd in m_content.HardwareSettings.ConvDeviceBR18)
                {
                    foreach (melvania.lib.RelPRVClasses.ConvDeviceBR18_ParametersType pars in cd.ConvDevice_Parameters)
                        if (keys.CheckOpModeKey(pars.OpModeKey))
                            ret.Add(GetSingleConv18Params(pars, cd.ID));
                }
            }
            return (IConvParams[])ret.ToArray(typeof(IConvParams));
        }

        /// <summary>
        /// Unlike the HF parameters, an unspecified DivK defaults to 1 here.
        /// </summary>
        IHeterodyne18Params GetSingleHeter18Params(melvania.lib.RelPRVClasses.HeterodyneDeviceBR18_ParametersType pars, int id, int syntdiv)
        {
            Heterodyne18Params ret = new Heterodyne18Params();
            ret.Id = id;
            ret.FSyntDivider= syntdiv;
            ret.Multiplier = pars.Multiplier;
            ret.Osc = pars.Osc;
            ret.DivK = pars.DivKSpecified ? pars.DivK : 1;
            return ret;
        }

        
        //-------------------  BR18
        public IHeterodyne18Params[] ReadMultiHeter18Params(ProcessKeys keys)
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            if (m_content.HardwareSettings.HeterodyneDeviceBR18 != null)
            {
                foreach (melvania.lib.RelPRVClasses.HeterodyneDeviceBR18Type cd in m_content.HardwareSettings.HeterodyneDeviceBR18)
                {
                    foreach (melvania.lib.RelPRVClasses.HeterodyneDeviceBR18_ParametersType pars in cd.HeterodyneDevice_Parameters)
                        if (keys.CheckOpModeKey(pars.OpModeKey))
                            ret.Add(GetSingleHeter18Params(pars, cd.ID,FSyntDivider(keys)));
                }
            }
            return (IHeterodyne18Params[])ret.ToArray(typeof(IHeterodyne18Params));
        }
        

        /// <summary>
        /// GenType defaults to "Sum", and NFreq is the number of NPeriods tokens. Without Coeffs
        /// every coefficient is 1, e.g. "4 5 6" gives NFreq 3 and Coeffs [1, 1, 1]; supplied Coeffs
        /// are not checked against NFreq.
        /// </summary>
        BitGen18Params GetSingleBitGen18Params(melvania.lib.RelPRVClasses.BitGenDeviceBR18_ParametersType pars)
        {
            BitGen18Params ret = new BitGen18Params();
            ret.GenType = pars.GenType;
            if (ret.GenType == null) ret.GenType = "Sum";
            ret.RateCoeff = pars.RateCoeff;
            ret.LSeq = pars.LSequence;
            ret.NPeriods = ToIntList(pars.NPeriods);
            ret.NFreq = ret.NPeriods.Length;
            if (pars.Coeffs == null)
            {
                ret.Coeffs = new double[ret.NFreq];
                for (int i = 0; i < ret.NFreq; i++) ret.Coeffs[i] = 1;
            }else
                ret.Coeffs = ToDoubleList(pars.Coeffs);
            ret.BitSeq = pars.Sequence;
            return ret;
        }
        
        
        /// <summary>
        /// Returns the parameters of the first matching block across all BitGen devices, or null.
        /// </summary>
        public  BitGen18Params ReadBitGen18Params(ProcessKeys keys)
        {            
            if (m_content.HardwareSettings.BitGenDeviceBR18 != null)
            {
                foreach (melvania.lib.RelPRVClasses.BitGenDeviceBR18Type cd in m_content.HardwareSettings.BitGenDeviceBR18)
                {
                    foreach (melvania.lib.RelPRVClasses.BitGenDeviceBR18_ParametersType pars in cd.BitGenDeviceBR18_Parameters)
                        if (keys.CheckOpModeKey(pars.OpModeKey))
                            return GetSingleBitGen18Params(pars);
                }
            }
            return null;
        }


        #region 
        /// <summary>
        /// Sets PhZ on the first phase entry whose FreqTypeKey equals ft and whose ';'-separated
        /// OpModeKey list contains mode exactly, e.g. "A;B" matches mode "B". Only the in-memory
        /// tree changes until it is saved or serialized.
        /// </summary>
        public bool SetZPZ(string mode,string ft, int val)
        {
            melvania.lib.RelPRVClasses.CPhaseInfoType[] pinf = m_content.Corrections.CPhaseInfoGroup;
            foreach (melvania.lib.RelPRVClasses.CPhaseInfoType p in pinf)
            {
                if (p.FreqTypeKey == ft)
                {
                    string[] mds = p.OpModeKey.Split(';');
                    foreach (string m in mds)
                        if (m == mode)
                        {
                            p.PhZ = val; return true;
                        }
                }
                
            }
            return false;
        }
        #endregion


        /// <summary>
        /// Delegates to Crunch.ConditionallyUnpack with "&lt;?xml" as the marker of plain XML.
        /// </summary>
        public static string ConditionallyUnpack(byte[] bxml)
        {
            return melvania.lib.Gen.Crunch.ConditionallyUnpack(bxml,"<?xml");
        }

        /// <summary>
        /// Compute the checksum of loaded from file XML and compares to hcmXml value
        /// </summary>
        /// <returns>true if OK</returns>
        public bool CheckControlSum()
        {
            // Rereads the file named by m_sfile_name, so ZENDENIXFileName must still point at the
            // loaded file. A null name gives false, and any read, parse or cast error is also
            // reported as false.
            try
            {
                int origValue = m_content.CheckSum;
                if (m_sfile_name == null) return false;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                string xml = File2XmlString(m_sfile_name);
                doc.LoadXml(xml);
                CheckSum cs = new CheckSum();
                ComputeCheckSum((System.Xml.XmlElement)doc.DocumentElement, cs);
                return cs.Value == origValue;
            }
            catch
            { return false; }
        }
        /// <summary>
        /// The sum of the given XML is compared with the CheckSum held in the loaded content, not
        /// with a value inside the string; any exception yields false.
        /// </summary>
        public bool CheckControlSum(string _xmlString)
        {
            try
            {
                int origValue = m_content.CheckSum;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(_xmlString);
                CheckSum cs = new CheckSum();
                ComputeCheckSum((System.Xml.XmlElement)doc.DocumentElement, cs);
                return cs.Value == origValue;
            }
            catch
            { return false; }
            
        }

        /// <summary>
        /// Computes the control sum of xml document
        /// </summary>
        public static void ComputeCheckSum(System.Xml.XmlElement top, CheckSum cs)
        {
            // Visits elements depth first: the element name, then each attribute's name and value,
            // then the children in order. Attributes named CheckSum are skipped at every level so
            // the stored value doesn't feed its own sum.
            System.Xml.XmlNode node = top;
            cs.Inc(top.Name);
            foreach (System.Xml.XmlAttribute attr in top.Attributes)
                if (attr.Name != "CheckSum")
                {
                    cs.Inc(attr.Name);
                    cs.Inc(attr.Value);
                }
            for (node = node.FirstChild; node != null; node = node.NextSibling)
                if (node.NodeType == System.Xml.XmlNodeType.Element)
                    ComputeCheckSum((System.Xml.XmlElement)node, cs);
                else
                    if (node.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        // Text nodes add their node name and value; comments, CDATA and other node
                        // types are left out of the sum.
                        cs.Inc(node.Name);
                        cs.Inc(((System.Xml.XmlText)node).Value);
                    }
        }
    }
}
