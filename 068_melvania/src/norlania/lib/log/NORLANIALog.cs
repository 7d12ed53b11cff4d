/*
 * Keeps a static registry of named log origins and routes their output by message type. GetLogger
 * creates an origin the first time a name is requested and returns the cached one after that.
 * LogToFile and LogToWriteLine subscribe a line-writing callback to the static per-type events of
 * NORLANIALogOrigin, once for each flag set in the mask. A global on/off switch is read from
 * application settings and can be overridden later.
 */
using System;
using System.Collections.Generic;
using System.IO;

using norlania.lib.log;
using configuration = System.Configuration.ConfigurationManager;

namespace norlania.lib.log
{
    public class NORLANIALog
    {
        public static Dictionary<string,NORLANIALogOrigin> Loggers = new Dictionary<string, NORLANIALogOrigin>();

        /// <summary>
        /// Uses the type's short Name, so same-named types in different namespaces share one
        /// logger.
        /// </summary>
        public static IBSILog GetLogger(Type _type) { return GetLogger(_type.Name); }
        /* <summary>
          <para>Получить именованный объект журнала</para>
          </summary>
          <param name="_str" type="string">
          <para>Имя объекта в журнале.</para>
         </param>
          */
        public static IBSILog GetLogger(string _str)
        {
            NORLANIALogOrigin origin = null;
            if (!Loggers.TryGetValue(_str, out origin))
            {
                origin = new NORLANIALogOrigin(_str);
                Loggers.Add(_str, origin);
            }
            return origin;
}

        /* <summary>
          <para>Зафиксировать сообщения журнала в указанном файле журнала</para>
          </summary>
          <param name="path" type="string">
          <para>Путь к файлу журнала</para>
         </param>
         <param name="useDate" type="bool">
          <para>При true добавлять к имени файла при записи в него дату сохранения.</para>
         </param>
          */
        public static void LogAllToFile(string path, bool useDate) { LogToFile(LogMessageType.ALL, path, useDate); }

        public static void LogToFile(LogMessageType messageTypes, string path, bool useDate)
        {
            // For a bare file name such as app.log the directory part is empty, so the absolute
            // current directory is used instead.
            string logDir = Path.GetDirectoryName(path);
            if (logDir == "") logDir = Path.GetFullPath(".");
            LogWriter lw = new LogWriter
            {
                LogDirectory = logDir,
                LogName = Path.GetFileName(path),
                UseDate = useDate
            };
            // Each call creates a new LogWriter and adds another subscription, so overlapping
            // calls deliver the same lines to every subscribed writer.
            LogToWriteLine(messageTypes, lw.WriteLine);
        }

        public static void LogToWriteLine(LogMessageType messageTypes, LogWriteLine proc)
        {
            // Each flag is tested on its own, so a combined mask subscribes proc to several
            // events.
            if ((messageTypes & LogMessageType.FATAL) != 0) NORLANIALogOrigin.FatalWriteLine += proc;
            if ((messageTypes & LogMessageType.ERROR) != 0) NORLANIALogOrigin.ErrorWriteLine += proc;
            if ((messageTypes & LogMessageType.WARN) != 0) NORLANIALogOrigin.WarnWriteLine += proc;
            if ((messageTypes & LogMessageType.INFO) != 0) NORLANIALogOrigin.InfoWriteLine += proc;
            if ((messageTypes & LogMessageType.TRACE) != 0) NORLANIALogOrigin.TraceWriteLine += proc;
            if ((messageTypes & LogMessageType.DEBUG) != 0) NORLANIALogOrigin.DebugWriteLine += proc;
        }

        private static bool GetBool(string key, bool defVal)
        {
            try
            {
                string s = configuration.AppSettings[key];
                if (s == null)
                    return defVal;
                // The test is case-insensitive: true or True give true, and any other text gives
                // false. A missing key or a configuration error gives defVal.
                return s.ToUpper() == "TRUE";
            }
            catch (Exception) { return defVal; }
        }

        /// <summary>
        /// Read once during static initialization; later changes to the settings are not seen, but
        /// the setter and Configure can override the value.
        /// </summary>
        private static bool useNorlaniaLog = GetBool("norlania.lib.log.use", false);

        public static bool UseNorlaniaLog
        {
            get { return useNorlaniaLog; }
            set { useNorlaniaLog = value; }
        }

        public static void Configure() { useNorlaniaLog = true;}

        /// <summary>
        /// Does nothing; its signature matches LogWriter.WriteLine, so it can serve as a callback
        /// that discards lines.
        /// </summary>
        public static void EmptyWriteLine(string str)
        {
        }

    }
}
