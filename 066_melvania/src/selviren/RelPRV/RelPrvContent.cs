/*
 * Wraps a measurement-parameters XML document that has been deserialized into a PARAMETERS object
 * graph, and answers queries about it for scanning and processing code. Content comes in through
 * the constructors, FromString or GetPrvConfig, with optional schema validation first. It goes out
 * through Content2XML or SavePRV, and SetZPZ edits the loaded graph in place. Most readers pick
 * entries by ProcessKeys, matching an operation-mode key and often a frequency-type key, and
 * either return values or push them into IRayInfoExSetter or IRayCorrSetter objects, which are
 * then closed. Configurations are looked up by ConfKey across all configuration groups. A checksum
 * over the XML element tree can be compared with the stored CheckSum value.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using norlania.lib.math;
using norlania.lib.math.scan;

using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;


namespace melvania.lib.RelPRV {
  /// <summary>
  /// Полное содержимое файла параметров измерений.
  /// Используется для записи/чтения данных в/из файла и дальнейшей работы.
  /// Содержимое файла может быть представлено в XML сериализованном по схеме виде.
  /// </summary>
  public class RelPrvContent : IPrvContentS, IPrvContent {
    /// <summary>
    /// Name of the selected configuration; the constructors set it to DefaultConfigName, and the
    /// Config property can change it afterwards.
    /// </summary>
    protected string m_ConfigurationName;

    /// <summary>
    /// Cached result of ScannerIdentification(); it stays null until a call builds an
    /// identification whose IsCorrect() is true.
    /// </summary>
    private ScannerIdentification m_ScannerIdentification;

    /// <summary>
    /// Все содержимое в удобном для дальнейшей работы виде.
    /// </summary>
    private PARAMETERS mm_content;

    /// <summary>
    /// Every method in this class reads the content through this accessor, so replacing the graph
    /// here changes what all later queries return. The constructors and LoadPRV assign it.
    /// </summary>
    protected PARAMETERS m_content {
      set { mm_content = value; }
      get { return mm_content; }
    }


    /// <summary>
    /// Имя файла, с которым связаны данные.
    /// </summary>
    protected string m_sfile_name;

    /// <summary>
    /// Счетчик ошибок при проверке относительно схемы.
    /// </summary>
    private int m_errcnt = 0;

    /// <summary>
    /// Конструктор порожденного класса.
    /// </summary>
    /// <param name="fname">Имя файла, с которым связаны данные.</param>
    /// <param name="bChk">Проверять на согласование с XML-схемой.</param>
    ///

    public RelPrvContent(PARAMETERS content) {
      // The content must be assigned before the next line, because DefaultConfigName dereferences
      // m_content.
      m_content = content;
      m_ConfigurationName = DefaultConfigName;
    }

    /// <summary>
    /// With bChk true the file is checked against the schema and loading aborts with an exception
    /// if any validation event occurs; with bChk false it is parsed directly. Either way
    /// m_sfile_name is set by LoadPRV.
    /// </summary>
    public RelPrvContent(string fname, bool bChk = true) {
      if (bChk) {
        ReadValidate(fname);
      }
      else {
        LoadPRV(fname);
      }
      // Runs after loading because DefaultConfigName reads Configurations from the content just
      // loaded; it yields null when the file has no Configurations element.
      m_ConfigurationName = DefaultConfigName;
    }

    /// <summary>
    /// Чтение и проверка файла
    /// </summary>
    /// <param name="fname"></param>
    private void ReadValidate(string fname) {
      // The counter is reset so that events from an earlier validation cannot make this file fail.
      m_errcnt = 0;
      SchemaChecker schchk = new SchemaChecker();

      string sstr = File2XmlString(fname);
      // Every validation event goes to vhandler, which counts it whatever its severity. One
      // warning is therefore enough to reject the file below.
      schchk.validatestring(sstr, new ValidationEventHandler(vhandler));
      if (m_errcnt > 0)
        throw new Exception("Bad zendenix file: " + fname);
      // The file is read a second time here for deserialization; the string used for validation is
      // not reused.
      LoadPRV(fname);

    }

    /// <summary>
    /// Правильное чтение XML файла - в нем еще может быть выше Unicode
    /// </summary>
    /// <param name="fname"></param>
    /// <returns></returns>
    public static string File2XmlString(string fname) {
      // Reads the file through Crunch.Load with "<?xml" as the marker string, so file reading and
      // XML-prefix handling stay in one place for ReadValidate, LoadPRV and CheckControlSum.
      return Crunch.Load(fname, "<?xml");
    }

    /// <summary>
    /// Получение конфигурации из содержимого файла (возможно упакованного).
    /// Если конфигурация не найдена - берется конфигурация по умолчанию.
    /// </summary>
    /// <param name="cont">Содержимое файла.</param>
    /// <param name="confName">Имя конфигурации.</param>
    /// <returns>Найденная конфигурация.</returns>
    public static IPrvConfiguration GetPrvConfig(byte[] cont, string confName) {
      // Each byte is widened to a char one for one, with no decoding, only to test whether the
      // data starts with the "<?xml" text. If it does not, the raw bytes are passed to
      // Crunch.UnPack instead.
      int len = cont.Length;
      char[] chars = new char[len];
      for (int i = 0; i < len; i++) {
        chars[i] = (char)cont[i];
      }
      string xml = new string(chars);
      if (!xml.StartsWith("<?xml")) {
        xml = Crunch.UnPack(cont);
      }
      // FromString returns null when deserialization fails.
      RelPrvContent prv = FromString(xml);
      IPrvConfiguration config = prv.GetConfiguration(confName);
      // An unknown or empty confName falls back to the document's default configuration. The
      // result can still be null if that lookup fails too.
      if (config == null) {
        config = prv.GetConfiguration(prv.DefaultConfigName);
      }
      return config;
    }

    /// <summary>
    /// Обработчик событий для схемы.
    /// </summary>
    /// <param name="sender">Отсылающий.</param>
    /// <param name="args">Аргументы.</param>
    void vhandler(object sender, ValidationEventArgs args) {
      // Running number of events, written into each log line; for example, the third event is
      // logged as "   3. Error:  <message>".
      m_errcnt++;
      LogWin.Default.LogEx.WriteLine(
        string.Format("{0,4}. {1}:  {2}", m_errcnt, args.Severity, args.Message));
    }

    /// <summary>
    /// Создание объекта по контенту, содержащемуcя в строке.
    /// </summary>
    /// <param name="xml">XML-описание контента.</param>
    /// <returns>Полученный объект.</returns>
    public static PARAMETERS ContentFromString(string xml) {
      // Сериализатор различает регистр. НО ВСЕ В XML УЖЕ ПЕРЕВЕДЕНО В NАmЕ.
      XmlSerializer serializer = new XmlSerializer(typeof(PARAMETERS));
      // Подписываемся на ошибки неописанных типов.
      serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
      // Both handlers only log. Unknown elements and attributes are skipped by the serializer and
      // do not abort deserialization.
      serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
      TextReader reader = new StringReader(xml);

      // Создание XML-документа на основе прочитанной XML-строки
      XmlTextReader xreader = new XmlTextReader(reader);
      // With no resolver, the reader does not fetch external DTDs or entities referenced by the
      // document.
      xreader.XmlResolver = null;
      PARAMETERS _parm = null;
      try {
        // Element and attribute names must match the PARAMETERS serialization attributes exactly,
        // since XmlSerializer is case-sensitive.
        _parm = (PARAMETERS)serializer.Deserialize(xreader);
      }
      catch (Exception ex) {
        // XmlSerializer wraps parse errors in an InvalidOperationException, so the inner message
        // usually holds the line and the actual cause; it is logged before the full trace.
        if (ex.InnerException != null) {
          LogWin.Default.LogEx.WriteLine(ex.InnerException.Message);
        }
        LogWin.TraceError(ex);
        reader.Close();
        // Callers get null instead of an exception, and FromString passes that null on.
        return null;
      }
      reader.Close();
      return _parm;
    } // static PARAMETERS ContentFromString(string xml)

    /// <summary>
    /// Метод - фабрика, читающий содержимое объекта из XML-строки.
    /// </summary>
    /// <param name="xml">Прочитанная строка.</param>
    /// <returns>Созданный объект.</returns>
    public static RelPrvContent FromString(string xml) {
      // A fresh wrapper is built around the deserialized graph; its file name stays null, so
      // CheckControlSum() without arguments returns false for it.
      PARAMETERS cont = RelPrvContent.ContentFromString(xml);
      if (cont != null)
        return new RelPrvContent(cont);
      else
        return null;
    }

    /// <summary>
    /// Содержимое файла параметров измерений.
    /// </summary>
    public PARAMETERS Content {
      get { return m_content; }
    }

    /// <summary>
    /// Получение строки с данными.
    /// Без учета BOM
    /// </summary>
    public string Content2XML() {
      // Serialization writes the "hwc" and "corr" prefixes for namespaces of the same names.
      // SavePRV uses the same mapping, so the string and the file have the same form.
      XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
      ns.Add("hwc", "hwc");
      ns.Add("corr", "corr");
      XmlSerializer serializer = new XmlSerializer(typeof(PARAMETERS));
      Stream wstream = new MemoryStream();
      try {
        // On a serialization error the error is logged and null is returned instead of a partial
        // string.
        serializer.Serialize(wstream, m_content, ns);
      }
      catch (Exception ex) {
        LogWin.TraceError(ex);
        wstream.Close();
        return null;
      }
      string res = null;
      StreamReader reader;
      try {
        // The stream position has to go back to the start after writing, or ReadToEnd would return
        // an empty string.
        wstream.Seek(0, SeekOrigin.Begin);
        // StreamReader detects encoding from byte-order marks by default, so a leading BOM is
        // consumed and not included in the returned text.
        reader = new StreamReader(wstream);
        res = reader.ReadToEnd();
      }
      catch (Exception) {
      }
      finally {
        wstream.Close();
      }
      return res;
    }

    /// <summary>
    /// Сохранение объекта в XML файл.
    /// </summary>
    /// <param name="filename">Имя фацйла.</param>
    /// <returns>true - успешно, false - ошибка.</returns>
    public bool SavePRV(string filename) {
      // Uses the same namespace prefixes as Content2XML.
      XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
      ns.Add("hwc", "hwc");
      ns.Add("corr", "corr");
      XmlSerializer serializer = new XmlSerializer(typeof(PARAMETERS));
      // FileMode.Create truncates an existing file. If serialization then fails, the file stays
      // truncated or partly written and false is returned.
      Stream wstream = new FileStream(
        filename, FileMode.Create);
      try {
        serializer.Serialize(wstream, m_content, ns);
      }
      catch (Exception ex) {
        LogWin.TraceError(ex);
        wstream.Close();
        return false;
      }
      wstream.Close();
      return true;
    }

    /// <summary>
    /// Чтение содержимого файла.
    /// </summary>
    /// <param name="fname">Имя фацйла.</param>
    private bool LoadPRV(string fname) {
      // The file name is recorded before parsing; ScanParametersFile and CheckControlSum() rely on
      // it.
      m_sfile_name = fname;
      // This path does no schema check; unknown nodes and attributes are only logged.
      string sstr = File2XmlString(fname); 
      RelPrvContent _tob = RelPrvContent.FromString(sstr);
      m_content = _tob.Content;
      return true;
    }

    // События, обрабатываемые при наличии неописанных данных.
    private static bool notsupportedattr(string s) {
      // Schema-location attributes on the root are expected in these files and carry no data, so
      // the unknown-node and unknown-attribute handlers stay silent for them.
      return s == "xsi:noNamespaceSchemaLocation" || s == "xsi:schemaLocation";
    }

    /// <summary>
    /// Обнаружен неизвестный узел.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected static void serializer_UnknownNode(object sender, XmlNodeEventArgs e) {
      // Every other unmatched name is written to the log with its position, and reading continues.
      if (notsupportedattr(e.Name))
        return;
      LogWin.Default.Log.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
      LogWin.Default.Log.WriteLine(
        "at line " + e.LineNumber + " position " + e.LinePosition);
    }

    /// <summary>
    /// Обнаружен неизвестный атрибут.
    /// </summary>
    protected static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e) {
      XmlAttribute attr = e.Attr;
      if (notsupportedattr(attr.Name))
        return;
      LogWin.Default.Log.WriteLine(
          "Unknown attribute " + attr.Name + "='" + attr.Value + "'");
      LogWin.Default.Log.WriteLine(
          "at line " + e.LineNumber + " position " + e.LinePosition);
    }

    public bool ExpirationDate(out DateTime _date) {
      // The out value is DateTime.MinValue whenever false is returned.
      _date = new DateTime();
      if (m_content == null)
        return false;
      ExpirationDateType edt = m_content.ParameterFileIdentification.ExpirationDate;
      if (edt == null) return false;
      // The date is built from the separate Year, Month and Day fields, with no time part.
      _date = new DateTime(edt.Year, edt.Month, edt.Day);
      return true;
    }

    /// <summary>
    /// Сканирующая система. Реализует IPrvContent
    /// </summary>
    public ScannerIdentification ScannerIdentification() {
      if (m_content == null)
        return null;
      // Once a valid identification has been cached it is returned, even if the content changed
      // later.
      if (m_ScannerIdentification != null)
        return m_ScannerIdentification;    // Кэширование объекта
      melvania.lib.RelPRVClasses.ScannerIdentification ident = m_content.ScannerIdentification;
      ParameterFileIdentificationType paridentidentification = m_content.ParameterFileIdentification;
      if (ident == null)
        return null;
      ScannerIdentification ssys = new ScannerIdentification();
      // Deflection-system values other than Spherical and OEMDeflectionA stay UNDEF.
      DEFLECTIONSYSTEM dsys = DEFLECTIONSYSTEM.UNDEF;
      switch (ident.DeflectionSystem) {
        case DeflectionSystemIdentificationType.Spherical:
          dsys = DEFLECTIONSYSTEM.SPHERICAL;
          break;
        case DeflectionSystemIdentificationType.OEMDeflectionA:
          dsys = DEFLECTIONSYSTEM.OEMDeflectionA;
          break;          
      }
      // Fields are taken from two places: id, label, repair sequence and deflection type from the
      // scanner identification, and the maintenance mode and version from the parameter-file
      // identification.
      ssys.SetValue(
        ident.ScannerId, ident.ScannerLabel,
        CvtProcClass(ident.ProcessingClass), dsys,
        paridentidentification.MaintMode,
        ident.ScannerRepairSeq, paridentidentification.ZENDENIXVersion
        );
      // An incorrect identification is not cached, so every later call rebuilds it and returns
      // null again.
      if (!ssys.IsCorrect()) return null; // Кэширование только для существующих

      m_ScannerIdentification = ssys;

      return ssys;
    }

    public int ScannerID() {
      // Returns -1 when there is no content, no scanner identification, or a ScannerId that is not
      // an integer, for example "A12".
      if (m_content == null)
        return -1;
      melvania.lib.RelPRVClasses.ScannerIdentification ident = m_content.ScannerIdentification;
      if (ident == null)
        return -1;
      int id;
      // TryParse accepts an optional sign and surrounding whitespace, so " 42" gives 42.
      bool ok = int.TryParse(ident.ScannerId, out id);
      if (!ok) return -1;
      return id;
    }


    private string CvtProcClass(ProcessingClassType val) {
      // Only the two listed processing classes have a file path. Any other value gives null, which
      // is then passed to ScannerIdentification.SetValue.
      switch (val) {  // Тупая установка по таблице ( включая словари!!! )
        case ProcessingClassType.ProcessingViLongprp:
          return "../Processing/ViLong.prp";
        case ProcessingClassType.ProcessingViShortprp:
          return "../Processing/ViShort.prp";
        default: return null;
      }
    }


    /// <summary>
    /// Использование лазерной безопасности. 
    /// </summary>
    public bool LaserSafety {
      get { // Специальная логика - есть переменная + информация, что она установлена должным образом
        // XmlSerializer sets the matching *Specified flag only when the optional element was
        // present, so an absent element counts as false even if the value field defaults to true.
        return m_content.HardwareSettings.Usage.CBUS_LaserSafetySpecified && m_content.HardwareSettings.Usage.CBUS_LaserSafety;
      }
    }

    /// <summary>
    ///   Допустимый уровень паразитной обратной связи
    /// </summary>
    public double MaxCrosstalk {
      // An absent Max_Crosstalk element gives 200; a present one is returned as is, zero included.
      get {
	// В некоторые файлы мы не добавили это поле и тогда подставляем default k max corsstalk из maintserv
	return m_content.HardwareSettings.Usage.Max_CrosstalkSpecified
	       ? m_content.HardwareSettings.Usage.Max_Crosstalk : 200;
      }
    }

    /// <summary>
    /// Список конфигураций.
    /// </summary>
    public string[] Configs {
      get {
        // Null when any level of the configuration tree is missing. An existing but empty group
        // list gives an empty array.
        if (m_content == null || m_content.Configurations == null ||
          m_content.Configurations.ConfigurationGroup == null)
          return null;
        ArrayList al = new ArrayList();
        foreach (ConfigurationGroupType cgt in m_content.Configurations.ConfigurationGroup) {
          foreach (ConfigurationType cont in cgt.Configuration) {
            // Keys are added group by group in document order; duplicates across groups are kept.
            al.Add(cont.ConfKey);
          }
        }
        return (string[])al.ToArray(typeof(string));
      }
    }

    /// <summary>
    /// Имена конфигураций.
    /// </summary>
    public Hashtable ConfigsEx {
      get {
        if (m_content == null || m_content.Configurations == null ||
          m_content.Configurations.ConfigurationGroup == null)
          return null;
        Hashtable ht = new Hashtable();
        foreach (ConfigurationGroupType cgt in m_content.Configurations.ConfigurationGroup) {
          foreach (ConfigurationType cont in cgt.Configuration) {
            // Hashtable.Add throws if two configurations share a ConfKey, so this property needs
            // unique keys in the file.
            ht.Add(cont.ConfKey, cont.Name);
          }
        }
        return ht;
      }
    }

    /// <summary>
    /// Список групп.
    /// </summary>
    public Hashtable Groups {
      get {
        if (m_content == null || m_content.Configurations == null ||
          m_content.Configurations.ConfigurationGroup == null)
          return null;
        Hashtable ht = new Hashtable();
        foreach (ConfigurationGroupType cgt in m_content.Configurations.ConfigurationGroup) {
          ArrayList confs = new ArrayList();
          foreach (ConfigurationType cont in cgt.Configuration) {
            confs.Add(cont.ConfKey);
          }
          // Each group name maps to a string[] of its ConfKeys, for example "G1" maps to
          // ["c1","c2"]. Two groups with the same name make Add throw.
          ht.Add(cgt.Name, confs.ToArray(typeof(string)));
        }
        return ht;
      }
    }

    public IHVData HVCorrection {
      // A new HVData wrapper is built on each access around the current HVCorrectionPC element.
      get { return new HVData(m_content.FunctionalConfiguration.HVCorrectionPC); }
    }

    /// <summary>
    /// Информация о платах.
    /// </summary>
    /// <returns></returns>
    public Hashtable ModuleDescriptions() {
      Hashtable ht = new Hashtable();
      // Для короткого СМ.
      CommunicationModuleType item = m_content.HardwareConfiguration.Item;
      // The first communication-module item is matched against the six known BY types in turn. An
      // item of any other type, or a null item, adds no entry.
      if (item is BY73Type) {
        BYModuleDescription bymd = new BYModuleDescription(item as BY73Type);
        ht.Add(bymd.Name, bymd);
      }
      // Для длинного СМ.
      else if (item is BY73BType) {
        BYModuleDescription bymd = new BYModuleDescription(item as BY73BType);
        ht.Add(bymd.Name, bymd);
      }
      else if (item is BY73CType) {
        BYModuleDescription bymd = new BYModuleDescription(item as BY73CType);
        ht.Add(bymd.Name, bymd);
      }
      else if (item is BY73HType) {
        BYModuleDescription bymd = new BYModuleDescription(item as BY73HType);
        ht.Add(bymd.Name, bymd);
      }
      else if (item is BY74AType) {
        BYModuleDescription bymd = new BYModuleDescription(item as BY74AType);
        ht.Add(bymd.Name, bymd);
      }
      else if (item is BY76Type) {
        BYModuleDescription bymd = new BYModuleDescription(item as BY76Type);
        ht.Add(bymd.Name, bymd);
      }
      // The BA8X module comes from a separate slot (Item1) and is added whatever the first item
      // was. If both have the same Name, Add throws.
      BA8XType item1 = m_content.HardwareConfiguration.Item1;
      if (item1 != null) {
        BA8XModuleDescription ba8x = new BA8XModuleDescription(item1 as BA8XType);
        ht.Add(ba8x.Name, ba8x);
      }
      return ht;
    }

    /// <summary>
    /// Информация о платах.
    /// </summary>
    /// <returns></returns>
    public Hashtable CBUSModuleDescriptions() {
      Hashtable ht = new Hashtable();
      CBUSModuleType[] Modules = m_content.HardwareConfiguration.CBUS_Configuration;
      // Мы работаем с наследниками спец типа, для серии работаем с базовым типом, здесь спец работа
      if (Modules != null) {
        foreach (CBUSModuleType cat in Modules) {
          // Every module description gets the shared CBUS_Settings, so each module can find its
          // own settings there.
          CBUSModuleDescription cmd = new CBUSModuleDescription(cat, m_content.HardwareSettings.CBUS_Settings);
          // Keys are the module NAME values as text; two modules with the same NAME make Add
          // throw.
          ht.Add(cat.NAME.ToString(), cmd);
        }
      }
      return ht;
    }

    /// <summary>
    /// Информация о платах.
    /// </summary>
    /// <returns></returns>
    public Hashtable DeflectionModuleDescriptions() {
      // Опять специфическая дедукция - делаем только для сферики - эта часть дает мотор!!!
      return DeflectionModuleDescription.CreateAll(m_content);
    }

    /// <summary>
    /// Builds the same table as DeflectionModuleDescriptions through the same factory call.
    /// </summary>
    public Hashtable MotorsDescriptions() {
      // Опять специфическая дедукция - делаем только для сферики - эта часть дает мотор!!!
      return DeflectionModuleDescription.CreateAll(m_content);
    }

    /// <summary>
    /// Конфигурации, не имеющие времени задержки (Delay).
    /// VoltageSourcesSetup, ThermalStabilizationSetup.
    /// </summary>
    public Hashtable FunctionalConfigurations() {
      // The keys used here ("HVCorrectionPC", "FBFreq", "FBTmlActivator" and one camera key) are
      // what callers look up; an absent element leaves its key out instead of storing null.
      Hashtable ht = new Hashtable();
      if (m_content != null && m_content.FunctionalConfiguration != null) {
        if (m_content.FunctionalConfiguration.HVCorrectionPC != null)
          ht.Add("HVCorrectionPC", HVCorrection);
        if (m_content.FunctionalConfiguration.FBFreq != null)
          ht.Add("FBFreq", new FBlock(m_content.FunctionalConfiguration.FBFreq));

        if (m_content.FunctionalConfiguration.FBTmlActivator != null)
          ht.Add("FBTmlActivator", new FBlock(m_content.FunctionalConfiguration.FBTmlActivator));
        object o = null;
        if (m_content.FunctionalConfiguration.Camera != null) {
          o = m_content.FunctionalConfiguration.Camera.Item;
          if (o != null) {
            // The camera item's runtime type picks both the key and the wrapper class. An item of
            // another type adds nothing.
            if (o is FBOlympusCameraType)
              ht.Add("FbOlympusHwSwitch", new FBCameraData(o));
            else if (o is FBBlueFox3CameraSetType)
              ht.Add("FBBlueFox3Set", new FBBlueFox3CameraSetData(o));
            else if (o is FBDMMCameraSetType) ht.Add("FBDMMCameraSet", new FBDMMCameraSetData(o));
          }
        }
      }
      return ht;
    }

    /// <summary>
    /// Конфигурация по умолчанию.
    /// </summary>
    public string DefaultConfigName {
      get {
        // Depends on m_content not being null, so it can be used only after content has been
        // loaded.
        if (m_content.Configurations != null)
          return m_content.Configurations.Default;
        return null;
      }
    }

    /// <summary>
    /// Имя файла.
    /// </summary>
    public string ScanParametersFile { get { return m_sfile_name; } }

    /// <summary>
    /// Имя файла.
    /// </summary>
    public string ZENDENIXFileName {
      get { return m_sfile_name; }
      set { m_sfile_name = value; }
    }

    /// <summary>
    /// Имя конфигурации.
    /// </summary>
    public string Config {
      get { return m_ConfigurationName; }
      set { m_ConfigurationName = value; }
    }

    /// <summary>
    /// Любой файл может содержать конфигурации.
    /// </summary>
    public bool HasConfiguration {
      // Always true, whether or not the content has a Configurations element.
      get { return true; }
    }

    /// <summary>
    /// Создание списка конфигураций. Реализация IPrvContentS
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, IPrvConfiguration> ListConfigurations() {
      if (m_content == null || m_content.Configurations == null ||
        m_content.Configurations.ConfigurationGroup == null) {
        return null;
      }

      // A file without OperationModes is treated as having no usable configurations, even when
      // groups exist.
      if (Content.OperationModes == null) return null;

      Dictionary<string, IPrvConfiguration> res = new Dictionary<string, IPrvConfiguration>();

      foreach (ConfigurationGroupType cgt in m_content.Configurations.ConfigurationGroup) {
        foreach (ConfigurationType cont in cgt.Configuration) {
          // Each MFConfig gets only the key and this object, so it reads its data from this
          // content when asked. Duplicate ConfKeys make Dictionary.Add throw.
          res.Add(cont.ConfKey, new MFConfig(cont.ConfKey, this));
        }
      }
      return res;
    }

    /// <summary>
    /// Получение конфигурации по имени. Реализация IPrvContentS.
    /// </summary>
    /// <param name="fullName">Имя конфигурации.</param>
    /// <returns></returns>
    public IPrvConfiguration GetConfiguration(string fullName) {
      // Returns null for a null or empty name, a file without OperationModes, or a key that no
      // configuration has.
      if (string.IsNullOrEmpty(fullName))
        return null;

      if (Content.OperationModes == null) return null;

      ConfigurationType conf = GetConfigType(fullName);
      if (conf == null) return null;
      return new MFConfig(conf.ConfKey, this);
    }



    public IDeflectionInfo GetDeflectionInfo(string fullName) {
      IPrvConfiguration config = GetConfiguration(fullName);
      if (config == null) return null;
      return config.GetDeflectionInfo();
    }

    public int NFreq(string fullName) {
      IPrvConfiguration config = GetConfiguration(fullName);
      // An unknown configuration gives zero frequencies instead of an error.
      if (config == null) return 0;
      return config.NFreq();
    }

    public CONVMODE GetConvMode() {
      BA8XType item1 = m_content.HardwareConfiguration.Item1;
      if (item1 != null) {
        BA8XModuleDescription ba8x = new BA8XModuleDescription(item1);
        // The conversion mode is read through a BA8XModuleDescription built from the BA8X element;
        // without that element the mode is A0.
        return ba8x.ConvMode;
      }
      return CONVMODE.A0;
    }
    /// <summary>
    /// Получение частоты кристалла. Для нужд встраиваемого в себя MaintServer. Без него вообще непонятно, как должны работать значения рачастот.
    /// </summary>
    /// <returns></returns>
    public double GetFCrystal() {
      BA8XType item1 = m_content.HardwareConfiguration.Item1;
      if (item1 != null) {
        return item1.Fcrystal;
      }
      // The fixed value 77.76 is returned when the file has no BA8X module; otherwise the module's
      // Fcrystal is used as stored.
      return 77.76;
    }

    /// <summary>
    /// Перебор для удобного поиска (по ключу).
    /// </summary>
    /// <param name="Key">Ключ конфигурации.</param>
    /// <returns>Объект конфигурации.</returns>
    private ConfigurationType GetConfigType(string Key) {
      if (m_content.Configurations == null)
        return null;
      // Linear search over all groups with an exact, case-sensitive key comparison. The first
      // match in document order wins.
      foreach (ConfigurationGroupType cgt in m_content.Configurations.ConfigurationGroup) {
        foreach (ConfigurationType conft in cgt.Configuration) {
          if (conft.ConfKey == Key)
            return conft;
        }
      }
      return null;
    }

    /// <summary>
    /// Конвертация XML-объекта из строки в число.
    /// </summary>
    /// <param name="dt">Строка символов</param>
    /// <returns>Массив целых чисел.</returns>
    public static int[] ToIntList(string dt) {
      if (dt == null) return new int[0];
      // Splits on spaces and commas; empty pieces from adjacent separators are dropped later. For
      // example, "1, 2,,3" splits to "1","","2","","3" and gives [1,2,3].
      return ToIntList(dt.Split(new char[] { ' ', ',' }));
    }

    /// <summary>
    /// Конвертация XML-объекта из строки в целое число.
    /// </summary>
    /// <param name="dt">Строка чисел</param>
    /// <returns>Массив целых чисел.</returns>
    public static int[] ToIntList(string[] dat) {
      if (dat == null) return new int[0];
      List<int> res = new List<int>();
      foreach (string s in dat) {
        if (s != "" && s != null) {
          // int.Parse throws on any non-numeric piece, so one bad token aborts the whole
          // conversion.
          res.Add(int.Parse(s));
        }
      }
      return res.ToArray();
    }

    /// <summary>
    /// Конвертация XML-объекта из строки в список вещественных чисел.
    /// </summary>
    /// <param name="dt">Строка символов</param>
    /// <returns>Массив вещественных чисел.</returns>
    public static double[] ToDoubleList(string dt) {
      if (dt == null) return new double[0];
      // Uses the same splitting rule as ToIntList, so "0.5 1.5" gives [0.5, 1.5].
      return ToDoubleList(dt.Split(new char[] { ' ', ',' }));
    }

    /// <summary>
    /// Конвертация XML-объекта из строки в вещественное число.
    /// </summary>
    /// <param name="dt">Строка чисел</param>
    /// <returns>Массив вещественных чисел.</returns>
    public static double[] ToDoubleList(string[] dat) {
      if (dat == null) return new double[0];
      List<double> res = new List<double>();
      foreach (string s in dat) {
        if (s != "" && s != null)
          res.Add(InvDouble.Parse(s));
      }
      return res.ToArray();
    }

    /// <summary>
    /// Сборка информации об отклоняющей системе. Реализация IPrvContent
    /// </summary>
    /// <returns></returns>
    public IDeflectionInfo GetDeflInfo() {
      // Returns null when there are no corrections, or when no spherical group has a CMirror
      // element.
      if (m_content.Corrections == null)
        return null;

      ScannerIdentification ident = ScannerIdentification();

      // Both spherical and OEM systems are reported with DEFLECTIONSYSTEM.SPHERICAL below, and
      // only the first group that has a CMirror is used.
      if (ident.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL || ident.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA) {
        foreach (SphericalDeflectionSystemType sphericaldefs in m_content.Corrections.SphericalDeflectionSystemGroup) {
          if (sphericaldefs.CMirror != null) {
            CMirrorType mirroro = sphericaldefs.CMirror;
            DeflectionSystemType sdsystem = m_content.HardwareConfiguration.DeflectionSystem;
            SupportType supp = (sdsystem != null) ? sdsystem.Support : null;
            // SAX is rescaled from the 1296000-per-turn scale to the 32768-per-turn scale. For
            // example, SAX 648000 gives 16384; without SAX, AXR is taken as it is.
            double sax = mirroro.SAXSpecified ? mirroro.SAX * 32768d / 1296000 : mirroro.AXR;
            int[] mark = ToIntList(mirroro.SMarkerAngles);
            // Много лишних действий
            if (mark != null && mark.Length != 0) {
              for (int i = 0; i < mark.Length; i++) {
                // The cast binds before the shift, so this is floor(m*2^32/1296000) shifted right
                // by 17, which is m*32768/1296000. For example, 324000 becomes 2^30, then 8192.
                mark[i] = (int)(long)(mark[i] * Math.Pow(2, 32) / 1296000.0) >> 17;
              }
            }
            else {
              // Without SMarkerAngles, MarkerAngles are used with no conversion, since they are
              // taken to be on the 32768 scale already.
              mark = ToIntList(mirroro.MarkerAngles);
            }

            // The support start and end go into the result only when the deflection system reports
            // encoder support.
            if (supp != null && supp.EncHaveSupport) {
              return new DeflectionInfo(DEFLECTIONSYSTEM.SPHERICAL, sphericaldefs.PanInverted,
                  sax, 0, supp.SupportStart, supp.SupportEnd, mark);
            }
            else {
              return new DeflectionInfo(DEFLECTIONSYSTEM.SPHERICAL, sphericaldefs.PanInverted, 
                  sax, 0, mark);
            }
          }
        }
      }
      return null;
    }

    public double ReadGainValue(ProcessKeys keys) {
      if (m_content.Corrections != null) {
        // The first gain entry that matches both the frequency-type and the operation-mode key
        // wins; with no match the gain is 1.
        foreach (CGainType gain in m_content.Corrections.CGainGroup) {
          if (keys.CheckFreqTypeKey(gain.FreqTypeKey) && keys.CheckOpModeKey(gain.OpModeKey))
            return gain.Value;
        }
      }
      return 1;
    }

    public List<CameraData> ReadCameraData() {
      // Тоже - безопасное
      CameraParamsType[] cameraset = m_content.Corrections.CameraSet;
      // Both a missing camera set and an empty one give null, never an empty list.
      if (cameraset == null || cameraset.Length == 0) return null;
      // Тупо копируем для выпендрежа - вроде тоже довольно дешево, так как делается только 1 раз перед серией сканирований
      List<CameraData> rez = new List<CameraData>();
      foreach (CameraParamsType cpar in cameraset) {
        // Copies are made so callers do not hold the deserialized objects.
        rez.Add(new CameraData {
          Id = cpar.Id,
          Parameters = cpar.Parameters,
          Position = cpar.Position
        });
      }
      return rez;
    }


    public void PushDeflectionData(IRayInfoExSetter ri) {
      // Вычислено для всех типов ConfigKey - это две части - SphericalDeflectionSystemGroup и DeflectionSystemSpecification - 
      //  - у них одинаковые ключи !!! Поэтому можно не дублировать информацию от схемы. Скорее всего в будущем это неверно.

      ScannerIdentification ident = ScannerIdentification();
      // Only spherical and OEM systems are configured as spherical deflectors. Every other case,
      // including an empty group array, ends at the fixed setter at the bottom.
      if (ident != null && (ident.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL || ident.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA)) {
        SphericalDeflectionSystemType[] spdefarr = m_content.Corrections.SphericalDeflectionSystemGroup;
        for (int i = 0; i < spdefarr.Length; i++) {
          SphericalDeflectionSystemType spdef = spdefarr[i];
          // A setter is created per group, but the loop body returns after the first group, so
          // only spherical group 0 reaches the receiver.
          ISphericalRayDeflectorSetter sph = ri.MakeSphericalDeflectorSetter();

          sph.SetEncoderCoeff(spdef.PanEncoderCoeff);
          sph.SetPanInverted(spdef.PanInverted, spdef.MirrorInverted);

          if (spdef.CMirror != null) {
            CMirrorType mir = spdef.CMirror;
            // По многим признакам осталось бестолковщина
            double sax = mir.SAXSpecified ? mir.SAX : mir.AXR / 32768d * 1296000;
            // A stored degree value is multiplied by 3600 when the S-form is absent, so
            // MirrorAxisAngle 45 gives 162000.
            double angle = mir.SMirrorAxisAngleSpecified ? mir.SMirrorAxisAngle : mir.MirrorAxisAngle * 3600;
            double miangle = mir.SMirrorAngleSpecified ? mir.SMirrorAngle : mir.MirrorAngle * 3600;
            // A stored radian value is scaled by 648000/π, so π/2 gives 324000.
            double rdx = mir.SRayDirXSpecified ? mir.SRayDirX : mir.RayDirX / Math.PI * 648000;
            double rdy = mir.SRayDirYSpecified ? mir.SRayDirY : mir.RayDirY / Math.PI * 648000;
            double smprec = mir.SMirrorPrecSpecified ? mir.SMirrorPrec : 0;


            sph.SetAX(sax);
            sph.SetMirror(angle, mir.MirrorAxisShift, miangle, mir.MirrorPos, rdx, rdy, mir.RayShiftX, mir.RayShiftY, smprec);
            AngleThermoCorrType atc = spdef.AngleThermoCorr;
            if (atc != null) {
              sph.SetAngleThermoCorr(atc.Alpha, atc.Beta0, atc.Beta1, atc.Beta2, atc.Beta3, atc.T0,
                atc.Enabled, atc.Fourier, atc.GammaX, atc.GammaY);
            }

            // Preference is the reverse of GetDeflInfo. SMarkerAngles are used as they are, and
            // only when they are absent are MarkerAngles rescaled up to the 1296000 scale.
            int[] mak = ToIntList(mir.SMarkerAngles);
            if (mak == null || mak.Length == 0) {
              mak = ToIntList(mir.MarkerAngles);
              if (mak != null && mak.Length != 0) {
                for (int j = 0; j < mak.Length; j++) {
                  // For example, 8192 becomes 324000. The result is truncated toward zero.
                  mak[j] = (int)(mak[j] * 1296000.0 / 32768.0);
                }
              }
            }
            if (mak != null) { sph.SetMarkerAngles(mak); }
          }
          if (spdef.Fourier != null) {
            double[] fur = ToDoubleList(spdef.Fourier);
            sph.SetFourier(fur);
          }
          if (spdef.FourierPan != null) {
            double[] fur = ToDoubleList(spdef.FourierPan);
            sph.SetFourierPan(fur);
          }

          EncoderCorrTableType ect = spdef.MirrorEncoderCorrTable;
          // Only the first text block of the table is parsed. Its number of values must equal
          // NPoints exactly, or the push stops with an exception before Close is called.
          if (ect != null && ect.Text.Length > 0) {
            int num = ect.NPoints;
            int[] ii = ToIntList(ect.Text[0]);
            if (ii.Length != num) throw new Exception("Wrong length of mirror encoder correction table");
            sph.SetMirrCorrTable(num, ii);
          }
          ect = spdef.PanEncoderCorrTable;
          if (ect != null && ect.Text.Length > 0) {
            int num = ect.NPoints;
            int[] ii = ToIntList(ect.Text[0]);
            if (ii.Length != num) throw new Exception("Wrong length of pan encoder correction table");
            sph.SetPanCorrTable(num, ii);
          }
          // Результирующие числа пульсов энкодеров
          if (ident.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL) {
            TmlMotorsType tmlmotors = null;
            if (m_content.HardwareConfiguration.DeflectionSystem != null)
              tmlmotors = m_content.HardwareConfiguration.DeflectionSystem.Item as TmlMotorsType;
            // Дефолты противозначны
            if (tmlmotors != null) {
              int penc = 1;
              int menc = 1;
              // Motor 0 gives the pan count and motor 1 the mirror count; note the order (mirror,
              // pan) in the SetNPulses call.
              if (tmlmotors.TmlMotor_0 != null && tmlmotors.TmlMotor_0.TmlMotor_0_Parameters != null)
                penc = tmlmotors.TmlMotor_0.TmlMotor_0_Parameters.EncoderCount;
              if (tmlmotors.TmlMotor_1 != null && tmlmotors.TmlMotor_1.TmlMotor_1_Parameters != null)
                menc = tmlmotors.TmlMotor_1.TmlMotor_1_Parameters.EncoderCount;
              sph.SetNPulses(menc, penc);
            }
          }
          else if (ident.DeflectionSystem == DEFLECTIONSYSTEM.OEMDeflectionA) {
            OEMDeflectionTypeA OEMDef = null;
            if (m_content.HardwareConfiguration.DeflectionSystem != null)
              OEMDef = m_content.HardwareConfiguration.DeflectionSystem.Item as OEMDeflectionTypeA; 
            if (OEMDef != null) {
              int penc = 1;
              int menc = 1;
              if (OEMDef.TmlMotor_0 != null && OEMDef.TmlMotor_0.TmlMotor_0_Parameters != null)
                penc = OEMDef.TmlMotor_0.TmlMotor_0_Parameters.EncoderCount;
              // On OEM systems the mirror count comes from passive axis 1 instead of a second
              // motor.
              if (OEMDef.PassiveAxis_1 != null && OEMDef.PassiveAxis_1.PassiveAxis_1_Parameters != null)
                menc = OEMDef.PassiveAxis_1.PassiveAxis_1_Parameters.EncoderCount;
              sph.SetNPulses(menc, penc);
            }            
          }

          // The deflector setter has to be closed to commit the values. The method returns here,
          // so the fixed setter below is never created on this path.
          sph.Close();
          return;
        }
      }
      // Это fixed либо по умолчанию
      IFixedRayDeflectorSetter fix = ri.MakeFixedDeflectorSetter();
      fix.Close();
    }

    public void PushAmpResolveConf(string confKey, IRayInfoExSetter irc) {
      // OperationModes must exist here; only a missing ambiguity group or a missing conf list
      // means there is nothing to push.
      ResolveAmbiguityGroupType ambig = m_content.OperationModes.ResolveAmbiguityGroup;
      // Для старых настроек неинтересно
      if (ambig == null || ambig.ResolveAmbiguityConf == null) return;
      foreach (ResolveAmbiguityConfType amb in ambig.ResolveAmbiguityConf) {
        // Only the first entry whose ConfKey matches exactly is applied, and the loop then breaks.
        if (amb.ConfKey == confKey) {
          // Слишком много везде для старых
          if (amb.MinFreqSpecified) {
            // Without MinFreq the receiver's minimum frequency is left unchanged.
            irc.SetAmbResolveMinFreq(amb.MinFreq);
          }
          string wt = amb.Weight;
          if (wt != null) {
            int[] wii = ToIntList(wt);
            irc.SetAmbResolveWeight(wii);
          }
          // MaxDistance is always set, even when the element was absent and has its default value.
          irc.SetMaxDistance(amb.MaxDistance);
	  if( amb.NoiseCorrection != null ){
	    irc.SetNoiseCorrection(ToDoubleList(amb.NoiseCorrection));
	  }
          break;
        }
      }
    }

    public void PushTiltSensorData(IRayInfoExSetter irc) {
      // Это значительно лучше сделать интерфейсно, но уже не будет никогда использоваться
      TiltSensorType tilt = m_content.Corrections.TiltSensor;
      // Для архаики бессмысленно
      if (tilt == null) return;
      // Для работы с MS
      string ss = tilt.TCorr;
      // doubar stays null when there is no TCorr text, and SetTiltData receives that null.
      double[] doubar = null;
      if (ss != null) {
        // Only spaces separate values here, and empty entries are removed, so "1  2" gives two
        // values but "1,2" is a single token.
        string[] dat = ss.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        doubar = new double[dat.Length];
        for (int i = 0; i < doubar.Length; i++) {
          doubar[i] = InvDouble.Parse(dat[i]);
        }
      }
      irc.SetTiltData(tilt.CoeffX, tilt.CoeffY, tilt.AngleX, tilt.AngleY, tilt.Delay, doubar);
    }

    public void PushDelayData(IRayInfoExSetter irc) {
      DelayInfoType di = m_content.Corrections.DelayInfo;
      // Without delay info the receiver gets no delay call at all.
      if (di == null) return;

      irc.SetDelays(di.AbsDelay, di.CoeffDelay);
    }

    public void PushCameraProcessingData(IRayInfoExSetter irc) {
      CameraParamsType[] cps = m_content.Corrections.CameraSet;
      if (cps == null) return;
      // Each camera is added in file order; no filtering by keys is done.
      foreach (CameraParamsType cp in cps) {
        irc.AddCamera(cp.Id, cp.Position, cp.Parameters);
      }
    }

    public void PushSinglePassRayCorr(ProcessKeys keys, IRayCorrSetter irc) {
      // The frequency index is the two keys joined by '#', for example mode "M1" and type "F2"
      // give "M1#F2".
      irc.SetFreqIdx(keys.OpModeKey + "#" + keys.FreqTypeKey);

      // There is no break here, so if several frequencies match, SetFreq is called for each and
      // the last one in file order is what remains.
      foreach (FrequencyType fr in m_content.OperationModes.FrequencyGroup.Frequency) {
        if (keys.CheckOpModeKey(fr.OpModeKey) && keys.CheckFreqTypeKey(fr.FreqTypeKey)) {
          irc.SetFreq(fr.Value);
        }
      }


      // Close is needed on every path; this early return still closes the receiver when there are
      // no corrections.
      if (m_content.Corrections == null) {
        irc.Close();
        return;
      }
      if (m_content.Corrections.CDistAmplGroup != null) {
        if (m_content.Corrections.CDistAmplGroup.CDistAmpl != null) {
          // For this and each correction group below, only the first entry that matches both keys
          // is pushed. A missing Text gives an empty int array.
          foreach (CDistAmplType cda in m_content.Corrections.CDistAmplGroup.CDistAmpl) {
            if (keys.CheckOpModeKey(cda.OpModeKey) && keys.CheckFreqTypeKey(cda.FreqTypeKey)) {
              int step = cda.ACorrStep;
              int[] ii = ToIntList(((cda.Text != null) ? cda.Text[0] : null));
              irc.SetACorr(step, ii);
              break;
            }
          }
        }
        if (m_content.Corrections.CDistAmplGroup.CDistAmplVar != null) {
          foreach (CDistAmplVarType cdav in m_content.Corrections.CDistAmplGroup.CDistAmplVar) {
            if (keys.CheckOpModeKey(cdav.OpModeKey) && keys.CheckFreqTypeKey(cdav.FreqTypeKey)) {
              int[] ii = ToIntList(((cdav.Text != null) ? cdav.Text[0] : null));
              irc.SetACorrVar(ii);
              break;
            }
          }
        }
      }
      if (m_content.Corrections.CDistDistGroup != null) {
        foreach (CDistDistType cdd in m_content.Corrections.CDistDistGroup.CDistDist) {
          if (keys.CheckOpModeKey(cdd.OpModeKey) && keys.CheckFreqTypeKey(cdd.FreqTypeKey)) {
            int stb = cdd.DCorrStart;
            int step = cdd.DCorrStep;
            int[] ii = ToIntList(((cdd.Text != null) ? cdd.Text[0] : null));
            irc.SetDCorr(stb, step, ii);
            break;
          }
        }
      }
      if (m_content.Corrections.CLTempBoardGroup != null) {
        foreach (CLTempBoardType cltb in m_content.Corrections.CLTempBoardGroup) {
          if (keys.CheckOpModeKey(cltb.OpModeKey) && keys.CheckFreqTypeKey(cltb.FreqTypeKey)) {
            irc.SetLTempBoard(cltb.LTempBoard);
            break;
          }
        }
      }
      if (m_content.Corrections.CLTempLaserGroup != null) {
        foreach (CLTempLaserType cltl in m_content.Corrections.CLTempLaserGroup) {
          if (keys.CheckOpModeKey(cltl.OpModeKey) && keys.CheckFreqTypeKey(cltl.FreqTypeKey)) {
            irc.SetLTempLaser(cltl.LTempLaser);
            break;
          }
        }
      }
      if (m_content.Corrections.CLTempReceiverGroup != null) {
        foreach (CLTempReceiverType cltr in m_content.Corrections.CLTempReceiverGroup) {
          if (keys.CheckOpModeKey(cltr.OpModeKey) && keys.CheckFreqTypeKey(cltr.FreqTypeKey)) {
            irc.SetLTempReceiver(cltr.LTempReceiver);
            break;
          }
        }
      }
      if (m_content.Corrections.CPhaseInfoGroup != null) {
        foreach (CPhaseInfoType cpit in m_content.Corrections.CPhaseInfoGroup) {
          if (keys.CheckOpModeKey(cpit.OpModeKey) && keys.CheckFreqTypeKey(cpit.FreqTypeKey)) {
            irc.SetZPhase(cpit.PhZ);
            break;
          }
        }
      }
      if (m_content.Corrections.AmpCorrectionGroup != null) {
        // The first amplitude-correction string is sent whatever the keys are; the group carries
        // no mode or frequency keys.
        foreach (string tacg in m_content.Corrections.AmpCorrectionGroup) {
          irc.SetDACorr(ToDoubleList(tacg));
          // Посылаем один
          break;
        }
      }
      if (m_content.Corrections.CMarkerDataGroup != null) {
        foreach (CMarkerDataType cmd in m_content.Corrections.CMarkerDataGroup) {
          if (keys.CheckOpModeKey(cmd.OpModeKey) && keys.CheckFreqTypeKey(cmd.FreqTypeKey)) {
            irc.SetMarkerData(cmd.MarkerData);
            irc.SetRMCorrA(cmd.RMCorrA);
            irc.SetRMCorrTRC(cmd.RMCorrTRC);
            irc.SetRMCorrTL(cmd.RMCorrTL);
            break;
          }
        }
      }
      if (m_content.Corrections.COptXTalkGroup != null) {
        foreach (COptXTalkType copt in m_content.Corrections.COptXTalkGroup) {
          if (keys.CheckOpModeKey(copt.OpModeKey) && keys.CheckFreqTypeKey(copt.FreqTypeKey)) {
            // Absent optical crosstalk values are sent as 0, while the back-crosstalk values are
            // always sent as stored.
            double otx = copt.OptXTXSpecified ? copt.OptXTX : 0;
            double oty = copt.OptXTYSpecified ? copt.OptXTY : 0;
            irc.SetOptXT(otx, oty, copt.BackXTX, copt.BackXTY);
            break;
          }
        }
      }
      if (m_content.Corrections.CExtraFreqInfoGroup != null) {
        foreach (CExtraFreqInfoType cfr in m_content.Corrections.CExtraFreqInfoGroup) {
          if (keys.CheckOpModeKey(cfr.OpModeKey) && keys.CheckFreqTypeKey(cfr.FreqTypeKey)) {
            irc.SetMaxXTalk(cfr.MaxXTalk);
            break;
          }
        }
      }
      // Closing commits everything set above. Correction groups with no match leave their setters
      // uncalled.
      irc.Close();
    }

    public int FSyntDivider(ProcessKeys keys) {
      // Only the operation mode is checked; the first CommonParameters entry for that mode wins,
      // and -1 means there is none.
      foreach (CommonParametersType fr in m_content.HardwareSettings.CommonParameters) {
        // 20130530: Плохая логика - на вход даем сферы и выход - делитель - так как интересен одинаковый для каналов
        if (keys.CheckOpModeKey(fr.OpModeKey))
          return fr.FSyntDivider;

      }
      return -1;
    }

    /// <summary>
    /// Чтение длины окна цифровой обработки из настроек. Реализация IPrvContentS
    /// </summary>
    /// <param name="keys">Ключи режима и частн.</param>
    public int WindowLength(ProcessKeys keys, out int _ww2) {
      // _ww2 is 0 whenever -1 is returned.
      _ww2 = 0;
      foreach (CommonParametersType fr in m_content.HardwareSettings.CommonParameters) {
        // 20130530: Плохая логика - на вход даем сферы и выход - делитель - так как интересен одинаковый для каналов
        if (keys.CheckOpModeKey(fr.OpModeKey)) {
          _ww2 = fr.WindowLength2;
          return fr.WindowLength;
        }
      }
      return -1;
    }

    /// <summary>
    /// Делитель опорной частоты. Реализация IPrvContentS
    /// </summary>
    /// <param name="keys"></param>
    public int RefDividerA(ProcessKeys keys) {
      foreach (CommonParametersType fr in m_content.HardwareSettings.CommonParameters) {
        if (keys.CheckOpModeKey(fr.OpModeKey)) {
          return fr.RefDividerA;
        }
      }
      return -1;
    }

    /// <summary>
    /// Конвертация XML-объекта в IConvParams. Реализация IPrvContentS
    /// </summary>
    private IConvParams GetSingleConvParams(ConvDevice_ParametersType pars, int id) {
      ConvParams cp = new ConvParams();
      // ADC0 and ADC1 are always written as 0.
      int adc0 = 0;// нет для них описания
      int adc1 = 0;
      cp.Active = pars.Active;
      cp.ADC0 = adc0;
      cp.ADC1 = adc1;
      cp.NPeriods = pars.NPeriods;
      cp.ID = id;
      return cp;
    }

    /// <summary>
    /// Чтение всех параметров конверсии. Реализция IPrvContentS.
    /// </summary>
    /// <param name="keys"></param>
    public IConvParams[] ReadMultiConvParams(ProcessKeys keys) {
      ArrayList al = new ArrayList(); // потом преобразуем
      if (m_content.HardwareSettings.ConvDevice != null) {
        foreach (ConvDeviceType bsfp in m_content.HardwareSettings.ConvDevice) {
          foreach (ConvDevice_ParametersType hp in bsfp.ConvDevice_Parameters) {
            // One entry per matching parameter set of each device, in document order; an empty
            // result gives an empty array, not null.
            if (keys.CheckOpModeKey(hp.OpModeKey)) {
              al.Add(GetSingleConvParams(hp, bsfp.ID));
            }
          }
        }
      }
      return (IConvParams[])al.ToArray(typeof(IConvParams));
    }

    private IHFreqParams GetSingleFreqHParams(HFDevice_ParametersType pars, int syntdiv, string roleS) {
      HFreqParams hp = new HFreqParams();
      hp.FSyntDivider = syntdiv;
      hp.Active = pars.Active;
      hp.MultiplierH = pars.MultiplierH;
      hp.MultiplierS = pars.MultiplierS;
      // Without an explicit oscillator, a device whose RoleS is "Signal1" uses "Osc1" and every
      // other role uses "Osc0".
      hp.Osc = pars.Osc != null ? pars.Osc : (roleS == "Signal1" ? "Osc1" : "Osc0");
      // When DivK is absent the HF default is 0, while the BR18 heterodyne default below is 1.
      hp.DivK = pars.DivKSpecified ? pars.DivK : 0;
      return hp;
    }

    /// <summary>
    /// Конверсия XML-данных в IHFreqParams[] Реализция IPrvContentS
    /// </summary>
    /// <param name="keys"></param>
    public IHFreqParams[] ReadMultiFreqHParams(ProcessKeys keys) {
      ArrayList al = new ArrayList();

      if (m_content.HardwareSettings.HFDevice != null) {
        foreach (HFDeviceType device0 in m_content.HardwareSettings.HFDevice) {
          foreach (HFDevice_ParametersType bsfp in device0.HFDevice_Parameters) {
            // 20130530: Плохая логика - на вход даем сферы и выход - делитель - так как интересен одинаковый для каналов
            if (keys.CheckOpModeKey(bsfp.OpModeKey)) {
              // FSyntDivider is looked up again for each matching entry; it gives -1 when no
              // common parameters match the mode.
              al.Add(GetSingleFreqHParams(bsfp, FSyntDivider(keys), device0.RoleS));
            }
          }
        }
      }
      return (IHFreqParams[])al.ToArray(typeof(IHFreqParams));
    }


    /// <summary>
    /// Конверсия XML-данных в ILFreqParams[] Реализция IPrvContentS
    /// </summary>
    /// <param name="keys"></param>
    public ILFreqParams[] ReadMultiFreqLParams(ProcessKeys keys) {
      ArrayList al = new ArrayList();
      if (m_content.HardwareSettings.LFDevice != null) {
        foreach (LFDeviceType device0 in m_content.HardwareSettings.LFDevice) {
          if (device0.LFDevice_Parameters != null) {
            // Devices without a parameter list are skipped, and only RefDividerB is copied into
            // each result.
            foreach (LFDevice_ParametersType bsfp in device0.LFDevice_Parameters) {
              if (keys.CheckOpModeKey(bsfp.OpModeKey)) {
                LFreqParams lfp = new LFreqParams();
                lfp.RefDividerB = bsfp.RefDividerB;
                al.Add(lfp);
              }
            }
          }
        }
      }
      return (ILFreqParams[])al.ToArray(typeof(ILFreqParams));
    }

    private IConvParams GetSingleConv18Params(ConvDeviceBR18_ParametersType pars, int id) {
      ConvParams cp = new ConvParams();
      cp.NPeriods = pars.NPeriods;
      cp.ID = id;
      return cp;
    }

    public IConvParams[] ReadMultiConv18Params(ProcessKeys keys) {
      ArrayList al = new ArrayList(); // потом преобразуем
      if (m_content.HardwareSettings.ConvDeviceBR18 != null) {
        foreach (ConvDeviceBR18Type bsfp in m_content.HardwareSettings.ConvDeviceBR18) {
          foreach (ConvDeviceBR18_ParametersType hp in bsfp.ConvDevice_Parameters) {
            if (keys.CheckOpModeKey(hp.OpModeKey)) {
              al.Add(GetSingleConv18Params(hp, bsfp.ID));
            }
          }
        }
      }
      return (IConvParams[])al.ToArray(typeof(IConvParams));
    }

    private IHeterodyne18Params GetSingleHeter18Params(HeterodyneDeviceBR18_ParametersType pars, int id, int syntdiv) {
      Heterodyne18Params h18 = new Heterodyne18Params();
      h18.Id = id;
      h18.FSyntDivider = syntdiv;
      h18.Multiplier = pars.Multiplier;
      h18.Osc = pars.Osc;
      // An absent DivK defaults to 1 here.
      h18.DivK = pars.DivKSpecified ? pars.DivK : 1;
      return h18;
    }

    /// <summary>
    /// Чтение параметров гетеродинов для заданного режима.
    /// </summary>
    /// <param name="keys"></param>
    public IHeterodyne18Params[] ReadMultiHeter18Params(ProcessKeys keys) {
      ArrayList al = new ArrayList(); // потом преобразуем
      if (m_content.HardwareSettings.HeterodyneDeviceBR18 != null) {
        foreach (HeterodyneDeviceBR18Type bsfp in m_content.HardwareSettings.HeterodyneDeviceBR18) {
          foreach (HeterodyneDeviceBR18_ParametersType hp in bsfp.HeterodyneDevice_Parameters) {
            if (keys.CheckOpModeKey(hp.OpModeKey)) {
              al.Add(GetSingleHeter18Params(hp, bsfp.ID, FSyntDivider(keys)));
            }
          }
        }
      }
      return (IHeterodyne18Params[])al.ToArray(typeof(IHeterodyne18Params));
    }

    private BitGen18Params GetSingleBitGen18Params(BitGenDeviceBR18_ParametersType pars) {
      BitGen18Params bg18 = new BitGen18Params();
      bg18.GenType = pars.GenType;
      // A missing generator type defaults to "Sum".
      if (bg18.GenType == null) bg18.GenType = "Sum";
      bg18.RateCoeff = pars.RateCoeff;
      bg18.LSeq = pars.LSequence;
      bg18.NPeriods = ToIntList(pars.NPeriods);
      // The number of frequencies is the number of NPeriods values. For example, "4 5 6" gives
      // NFreq 3 and, with no Coeffs, Coeffs [1,1,1].
      bg18.NFreq = bg18.NPeriods.Length;
      if (pars.Coeffs == null) {
        bg18.Coeffs = new double[bg18.NFreq];
        for (int i = 0; i < bg18.NFreq; i++) bg18.Coeffs[i] = 1;
      }
      else {
        // Explicit Coeffs are used as parsed; their count is not checked against NFreq.
        bg18.Coeffs = ToDoubleList(pars.Coeffs);
      }
      bg18.BitSeq = pars.Sequence;
      return bg18;
    }

    public BitGen18Params ReadBitGen18Params(ProcessKeys keys) {
      if (m_content.HardwareSettings.BitGenDeviceBR18 != null) {
        foreach (BitGenDeviceBR18Type bsfp in m_content.HardwareSettings.BitGenDeviceBR18) {
          foreach (BitGenDeviceBR18_ParametersType hp in bsfp.BitGenDeviceBR18_Parameters) {
            // Only the first matching parameter set across all bit-generator devices is returned;
            // with no match the result is null.
            if (keys.CheckOpModeKey(hp.OpModeKey)) {
              return GetSingleBitGen18Params(hp);
            }
          }
        }
      }
      return null;
    }


    public bool SetZPZ(string mode, string ft, int val) {
      CPhaseInfoType[] ph = m_content.Corrections.CPhaseInfoGroup;
      foreach (CPhaseInfoType p in ph) {
        // Matching here is exact: the frequency type must be equal, and the mode must equal one of
        // the ';'-separated parts of OpModeKey. For example, "A;B" matches mode "B".
        if (p.FreqTypeKey == ft) {
          foreach (string m in p.OpModeKey.Split(';')) {
            if (m == mode) {
              // Only the in-memory graph changes. The file changes only when the content is later
              // saved through SavePRV.
              p.PhZ = val;
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Распаковка потока.
    /// </summary>
    /// <param name="bxml">Поток.</param>
    /// <returns>Строка</returns>
    public static string ConditionallyUnpack(byte[] bxml) {
      // Same prefix test as GetPrvConfig, done by Crunch.ConditionallyUnpack.
      return Crunch.ConditionallyUnpack(bxml, "<?xml");
    }

    /// <summary>
    /// Проверка контрольной суммы. 
    /// Проверка OK - значит это настоящий файл относительно parameters.xsd
    /// </summary>
    public bool CheckControlSum() {
      try {
        // The stored sum is read first; any exception below, including file or XML errors, gives
        // false.
        int cs = m_content.CheckSum;   // Бывают ошибки на чтение суммы !!!
        // Content built from a string has no file name, so this form cannot check it; use the
        // overload that takes the XML text.
        if (m_sfile_name == null) return false;  // Считывать не из чего
        XmlDocument xdoc = new XmlDocument();
        xdoc.XmlResolver = null;
        string sfile = File2XmlString(m_sfile_name);
        // The checksum is computed over the file as it is now on disk, not over the deserialized
        // graph, so unsaved edits are not included.
        xdoc.LoadXml(sfile);
        CheckSum crc = new CheckSum();
        RelPrvContent.ComputeCheckSum(xdoc.DocumentElement, crc);
        return crc.Value == cs;
      } catch {
        return false;
      }
    }

    /// <summary>
    /// Проверка контрольной суммы исходя из строки.
    /// </summary>
    /// <param name="_xmlString">Строка с данными PRV в xml формате.</param>
    /// <returns>true - content.CheckSum == computed checksum</returns>
    public bool CheckControlSum(string _xmlString) {
      try {
        // Compares the stored sum of the loaded content with a sum computed from the given text,
        // which may come from another source.
        int cs = m_content.CheckSum;   // Бывают ошибки на чтение суммы !!!

        XmlDocument xdoc = new XmlDocument();
        xdoc.XmlResolver = null;
        xdoc.LoadXml(_xmlString);
        CheckSum crc = new CheckSum();
        RelPrvContent.ComputeCheckSum(xdoc.DocumentElement, crc);
        return crc.Value == cs;
      }
      catch {
        return false;
      }
    }

    /// <summary>
    /// Создание контрольной суммы. 
    /// </summary>
    /// <param name="top">Файл, для которого создается сумма.</param>
    /// <param name="cs">Класс для выполнения операций с контрольной суммой.</param>
    public static void ComputeCheckSum(XmlElement top, CheckSum cs) {
      XmlNode node = top;
      // Depth-first walk: the element name, then each attribute name and value in document order,
      // then the children. Reordering any step changes the result.
      cs.Inc(top.Name);
      foreach (XmlAttribute att in top.Attributes) {
        // The CheckSum attribute is left out, so writing the sum into the file does not change the
        // sum itself.
        if (att.Name == "CheckSum")
          continue;
        cs.Inc(att.Name);
        cs.Inc(att.Value);
      }

      node = node.FirstChild;
      while (node != null) {
        // Only element and text children count. Comments, CDATA sections, processing instructions
        // and whitespace nodes are ignored.
        if (node.NodeType == XmlNodeType.Element) {
          ComputeCheckSum((XmlElement)node, cs);
        }
        else if (node.NodeType == XmlNodeType.Text) {
          // A text node's Name is "#text", so this string goes into the sum before the text value.
          cs.Inc(node.Name);
          cs.Inc(((XmlText)node).Value);
        }
        node = node.NextSibling;
      }
    }
  }
}
