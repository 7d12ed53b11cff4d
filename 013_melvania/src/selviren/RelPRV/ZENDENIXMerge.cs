using System;
using System.Collections.Generic;
using melvania.lib.RelPRVClasses;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using melvania.lib.Gen;
using System.Linq;
using System.Reflection;


namespace melvania.lib.RelPRV
{
    // Класс, вся функциональность которого заключается только в том, чтобы объединить два файла в формате ZENDENIX.
    public class ZENDENIXMerge
    {
        // Главный метод, обобщающий алгоритм работы класса ZENDENIXMerge.
        // В параметрах передаем файл ZENDENIX, файл поправок и код операции
        public static void Merge(PARAMETERS Zendenix, ZENDENIX_CORRECTIONS CorFile, string oper)
        {
            // History is updated before the corrections are merged. The correction file's
            // Operations items are stamped with the current UTC time and with oper as the
            // including operator, added to the ZENDENIX history, and the sequence number is
            // advanced. ScannerIdentification must be non-null, because its ScannerId is read even
            // when there is nothing to add.
            Zendenix.History = UpdateHistory(Zendenix.History, CorFile.Operations, oper, Zendenix.ScannerIdentification.ScannerId);

            // The merge proper goes through the two-argument overload, which does not look at the
            // Operations section.
            Merge(Zendenix, CorFile);
        }

        // Главный метод, обобщающий алгоритм работы класса ZENDENIXMerge.
        // В параметрах передаем файл ZENDENIX и файл поправок
        public static void Merge(PARAMETERS Zendenix, ZENDENIX_CORRECTIONS CorFile)
        {
            // Groups are updated on the ZENDENIX's own Corrections object. When the ZENDENIX has
            // none, a fresh empty one is used, and it is attached at the end.
            Corrections c = Zendenix.Corrections;
            if (c == null) c = new Corrections();

            // The correction's Corrections section is dereferenced without a null check in the
            // steps below, so callers pass one. MergeAll checks this before calling.
            Corrections c1 = CorFile.Corrections;

            // 0. Предварительные данные
            Hashtable opmodes = GetOpmodes(Zendenix.OperationModes);

            // 1. Метки
            c.CMarkerDataGroup = UpdateMarkers(c.CMarkerDataGroup, c1.CMarkerDataGroup, opmodes);

            // 2. Фазы
            c.CPhaseInfoGroup = UpdateZPhases(c.CPhaseInfoGroup, c1.CPhaseInfoGroup, opmodes);

            // 3. Оптическая перспектива
            c.COptXTalkGroup = UpdateOptXTalk(c.COptXTalkGroup, c1.COptXTalkGroup, opmodes);

            // 4. Распределение начальных углов
            c.CDistAmplGroup = UpdateDistAmpl(c.CDistAmplGroup, c1.CDistAmplGroup, opmodes);

            // 5. Распределение моментов начала
            c.CDistDistGroup = UpdateDistDist(c.CDistDistGroup, c1.CDistDistGroup, opmodes);

            // 6. Система отклонения
            c.SphericalDeflectionSystemGroup = UpdateSphDeflection(c.SphericalDeflectionSystemGroup, c1.SphericalDeflectionSystemGroup);

            // 7. Температура платы
            c.CLTempBoardGroup = UpdateTempBoard(c.CLTempBoardGroup, c1.CLTempBoardGroup, opmodes);

            // 8. Температура лазера
            c.CLTempLaserGroup = UpdateTempLaser(c.CLTempLaserGroup, c1.CLTempLaserGroup, opmodes);

            // 9. Температура приемника
            c.CLTempReceiverGroup = UpdateTempReceiver(c.CLTempReceiverGroup, c1.CLTempReceiverGroup, opmodes);

            // These four sections are not merged by key. A non-null correction section replaces
            // the ZENDENIX one whole, and a null one leaves the ZENDENIX section as it was.
            if (c1.AmpCorrectionGroup != null)
                c.AmpCorrectionGroup = c1.AmpCorrectionGroup;

            if (c1.TiltSensor != null)
                c.TiltSensor= c1.TiltSensor;

            if (c1.DelayInfo != null)
                c.DelayInfo = c1.DelayInfo;

            if (c1.CameraSet != null)
                c.CameraSet = c1.CameraSet;

            // This assignment matters only when a fresh Corrections object was created above.
            // Otherwise c already is the ZENDENIX's object.
            Zendenix.Corrections = c;
        }

        // Главный метод, обобщающий алгоритм работы класса ZENDENIXMerge.
        // В параметрах передаем файл ZENDENIX, файл поправок и код операции
        public static void MergeCorr(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string ver)
        {
            // The history record built here carries this computer's name as the workplace and the
            // current local time as the operation time.
            Zendenix.History = UpdateHistory(Zendenix, operatorID, operation, ver);

            // The two-argument MergeCorr wraps the corrections without any Operations items, so
            // the record above is the only one added on this path.
            MergeCorr(Zendenix, CorFile);
        }

        public static void MergeSN(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string ver)
        {
            // Only the hardware configuration is taken from CorFile: module serial numbers, CBUS
            // IDs and firmware versions. Its Corrections section is not used on this path.
            Zendenix.History = UpdateHistory(Zendenix, operatorID, operation, ver);

            UpdateSN(Zendenix, CorFile);
        }

        // Главный метод, обобщающий алгоритм работы класса ZENDENIXMerge.
        // В параметрах передаем файл ZENDENIX и файл поправок
        public static void MergeCorr(PARAMETERS Zendenix, PARAMETERS CorFile)
        {
            // The wrapper adapts a full PARAMETERS correction file to the Merge overload that
            // takes ZENDENIX_CORRECTIONS. Only its Corrections property is set.
            ZENDENIX_CORRECTIONS c = new ZENDENIX_CORRECTIONS();
            c.Corrections = CorFile.Corrections;

            // No history is written on this path. The two-argument Merge reads only the
            // Corrections section.
            Merge(Zendenix, c);
        }

        // Главный метод, обобщающий алгоритм работы класса ZENDENIXMerge.
        // В параметрах передаем файл ZENDENIX, файл поправок и код операции
        public static void MergeAll(PARAMETERS Zendenix, PARAMETERS CorFile, string oper)
        {
            // Without a Corrections section, both the Corrections merge and its history step are
            // skipped. Frequencies and hardware settings are still merged below.
            if (CorFile.Corrections != null)
            {
                // Будем делать через Merge(ZENDENIX,ZENDENIX_CORRECTIONS, string)
                // иначе параметры из секции Operations не будут обработаны.
                ZENDENIX_CORRECTIONS c = new ZENDENIX_CORRECTIONS();
                c.Corrections = CorFile.Corrections;

                Merge(Zendenix, c, oper);
            }

            // Only frequency values are merged from OperationModes; the ZENDENIX's list of OpModes
            // is left as it is. Zendenix.OperationModes must be present when the correction has
            // this section.
            if (CorFile.OperationModes != null)
                MergeFrequencyGroup(Zendenix.OperationModes.FrequencyGroup, CorFile.OperationModes.FrequencyGroup);

            // MergeHardwareSettings returns early when either side has no HardwareSettings, so no
            // check is needed here.
            MergeHardwareSettings(Zendenix.HardwareSettings, CorFile.HardwareSettings);
        }

        // Ручной финт для тонкой обработки избранных закладок из операции HH	
        // Изначально сделано для ZENDENIX-ов, в которых
        // некоторые закладки имели operationmodekey="_HH", а нам нужно было только "MQ".
        public static void ApplyCDistAmplGroup(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // Убираем из присылаемых поправок CDistAmplGroup записи с _HH
            // поскольку они потом нам будут мешать при более общей обработке.
            CDistAmplType[] items = Cor.Corrections.CDistAmplGroup.CDistAmpl;
            // Filtering replaces the array on Cor itself, so the caller's correction object loses
            // its "_HH" entries too. The same happens to the variant list below.
            if (items != null) // убираем лишние _HH в меню и тексте
            {
                items = items.Where(x => x.OpModeKey != "_HH").ToArray();
                Cor.Corrections.CDistAmplGroup.CDistAmpl = items;
            }
            CDistAmplVarType[] items1 = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
            if (items1 != null) // убираем лишние _HH в тексте
            {
                items1 = items1.Where(x => x.OpModeKey != "_HH").ToArray();
                Cor.Corrections.CDistAmplGroup.CDistAmplVar = items1;
            }

            // Далее из ZENDENIX оставляем только элементы "MQ" и объединяем их с поправками.
            // Если в ZENDENIX элементов нет, берем поправки как есть.
            items = Zendenix.Corrections.CDistAmplGroup.CDistAmpl;
            // Of the ZENDENIX's own entries, only those keyed exactly "MQ" are kept; entries keyed
            // "HQ;MQ", "HQ" or anything else are discarded. Example: ZENDENIX entries keyed MQ, HQ
            // and _HH, plus correction entries keyed HQ and MQ, become the ZENDENIX MQ entry
            // followed by both correction entries.
            if (items != null)
            {
                items = items.Where(x => x.OpModeKey == "MQ").ToArray();
                if (items != null) // Из всех ZENDENIX-ов берем только "MQ"
                {
                    if (Cor.Corrections.CDistAmplGroup.CDistAmpl != null)
                    {
                        // Enumerable.Union keeps the ZENDENIX entries first, then the correction
                        // entries. It drops items that are equal under the element type's default
                        // equality comparer.
                        Zendenix.Corrections.CDistAmplGroup.CDistAmpl = items.Union(Cor.Corrections.CDistAmplGroup.CDistAmpl).ToArray();
                    }
                    else
                        Zendenix.Corrections.CDistAmplGroup.CDistAmpl = items;
                }
                else
                {
                    Zendenix.Corrections.CDistAmplGroup.CDistAmpl = Cor.Corrections.CDistAmplGroup.CDistAmpl;
                }
            }
            else
            {
                // With no ZENDENIX array, the filtered correction array is taken as it is, null
                // included.
                Zendenix.Corrections.CDistAmplGroup.CDistAmpl = Cor.Corrections.CDistAmplGroup.CDistAmpl;
            }
            // The text variant list goes through the same "MQ" filter and union, independently of
            // the main list.
            items1 = Zendenix.Corrections.CDistAmplGroup.CDistAmplVar;
            if (items1 != null)
            {
                items1 = items1.Where(x => x.OpModeKey == "MQ").ToArray();
                if (items1 != null) // Из всех ZENDENIX-ов берем только "MQ"
                {
                    if (Cor.Corrections.CDistAmplGroup.CDistAmplVar != null)
                        Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = items1.Union(Cor.Corrections.CDistAmplGroup.CDistAmplVar).ToArray();
                    else
                        Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = items1;
                }
                else
                    Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
            }
            else
                Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
        }

        // Ручной финт для тонкой обработки избранных закладок из операции HH
        // Изначально сделано для ZENDENIX-ов, в которых
        // некоторые закладки имели operationmodekey="_HH", а нам нужно было только "MQ".
        public static void ApplyCDistDistGroup(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // для _HH - ну никак не можем их использовать - уибраем из поправок
            CDistDistType[] items = Cor.Corrections.CDistDistGroup.CDistDist;
            // As in ApplyCDistAmplGroup, "_HH" entries are removed from Cor's own arrays before
            // anything is copied into the ZENDENIX.
            if (items != null)
            {
                items = items.Where(x => x.OpModeKey != "_HH").ToArray();
                Cor.Corrections.CDistDistGroup.CDistDist = items;
            }
            // The distance group's variant list has the element type CDistAmplVarType, the same
            // type as the amplitude group's variant list.
            CDistAmplVarType[] items1 = Cor.Corrections.CDistDistGroup.CDistDistVar;
            if (items1 != null)
            {
                items1 = items1.Where(x => x.OpModeKey != "_HH").ToArray();
                Cor.Corrections.CDistDistGroup.CDistDistVar = items1;
            }
            // From the ZENDENIX only entries keyed "MQ" are kept, followed by the correction's
            // entries. With no ZENDENIX array, the correction's array is taken.
            items = Zendenix.Corrections.CDistDistGroup.CDistDist;
            if (items != null)
            {
                items = items.Where(x => x.OpModeKey == "MQ").ToArray();
                if (items != null)
                {
                    if (Cor.Corrections.CDistDistGroup.CDistDist != null)
                        Zendenix.Corrections.CDistDistGroup.CDistDist = items.Union(Cor.Corrections.CDistDistGroup.CDistDist).ToArray();
                    else
                        Zendenix.Corrections.CDistDistGroup.CDistDist = items;
                }
                else
                {
                    Zendenix.Corrections.CDistDistGroup.CDistDist = Cor.Corrections.CDistDistGroup.CDistDist;
                }
            }
            else
            {
                Zendenix.Corrections.CDistDistGroup.CDistDist = Cor.Corrections.CDistDistGroup.CDistDist;
            }
            // The variant list gets the same "MQ" filter and union as the main list above.
            items1 = Zendenix.Corrections.CDistDistGroup.CDistDistVar;
            if (items1 != null)
            {
                items1 = items1.Where(x => x.OpModeKey == "MQ").ToArray();
                if (items1 != null)
                {
                    if (Cor.Corrections.CDistDistGroup.CDistDistVar != null)
                        Zendenix.Corrections.CDistDistGroup.CDistDistVar = items1.Union(Cor.Corrections.CDistDistGroup.CDistDistVar).ToArray();
                    else
                        Zendenix.Corrections.CDistDistGroup.CDistDistVar = items1;
                }
                else
                {
                    Zendenix.Corrections.CDistDistGroup.CDistDistVar = Cor.Corrections.CDistDistGroup.CDistDistVar;
                }
            }
            else
            {
                Zendenix.Corrections.CDistDistGroup.CDistDistVar = Cor.Corrections.CDistDistGroup.CDistDistVar;
            }
        }

        // Ручной финт для тонкой обработки избранных параметров из CBUS_SETTINGS 
        // Короче, убираем _HH и заменяем HQ на HQ;MQ.
        public static void ApplyCBUS(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // убираем _HH с поправками
            CBUS_ParameterType[] items = Cor.HardwareSettings.CBUS_Settings;
            // The "_HH" filter result is kept only in the local array, so Cor.HardwareSettings
            // still holds its original array. The "HQ" renaming, however, changes the parameter
            // objects themselves, which both sides then share.
            if (items != null)
            {
                items = items.Where(x => x.OpModeKey != "_HH").ToArray();
                foreach (CBUS_ParameterType p in items)
                {
                    // Only an exact "HQ" key is widened; a key such as "HQ;LQ" is left alone.
                    // Example: entries keyed "_HH", "HQ" and "MQ" come out as "HQ;MQ" and "MQ".
                    if (p.OpModeKey == "HQ")
                        p.OpModeKey = "HQ;MQ";
                }
            }
            // The ZENDENIX's CBUS settings are replaced, not merged. They become null when the
            // correction has no settings.
            Zendenix.HardwareSettings.CBUS_Settings = items;
        }

        // Ручной финт для тонкой обработки избранных параметров из tag HVCorrectionPC 
        // Короче, замена HQ на HQ;MQ.
        public static void ApplyHVCorrectionPC(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // Cor.FunctionalConfiguration and its HVCorrectionPC are dereferenced without checks.
            // Unlike ApplyCBUS, no entries are filtered out here.
            HVParametersType[] items = Cor.FunctionalConfiguration.HVCorrectionPC.Parameters;
            if (items != null)
            {
                foreach (HVParametersType p in items)
                {
                    // The renaming happens on the correction's objects, which then also become the
                    // ZENDENIX's parameter entries.
                    if (p.OpModeKey == "HQ")
                        p.OpModeKey = "HQ;MQ";
                }
            }
            // The correction's array object is assigned directly to Zendenix.
            Zendenix.FunctionalConfiguration.HVCorrectionPC.Parameters = items;
        }

        // еще финты. Другие финты.
        public static void Merge(PARAMETERS Zendenix, PARAMETERS Cor, bool ruFriazino)
        {
            // The order matters: both Apply* calls filter Cor in place before its data is copied
            // into Zendenix.
            ApplyCDistAmplGroup(Zendenix, Cor);

            // AmpCorrectionGroup is copied only when the flag is set; otherwise the ZENDENIX keeps
            // its own group.
            if (ruFriazino)
                Zendenix.Corrections.AmpCorrectionGroup = Cor.Corrections.AmpCorrectionGroup;

            ApplyCDistDistGroup(Zendenix, Cor);

            // The laser temperature group is replaced whole, even when the correction's group is
            // null. It is not merged by key as in the general Merge.
            Zendenix.Corrections.CLTempLaserGroup = Cor.Corrections.CLTempLaserGroup;

            ApplyHVCorrectionPC(Zendenix, Cor);

            // все что сгенерило _HH мы тоже не хотим использовать
            ApplyCBUS(Zendenix, Cor);
        }

        /// <summary>
        /// Records the operation with a workplace string passed in by the caller instead of the
        /// machine name. It then merges the correction's Corrections section through the
        /// three-argument Merge.
        /// </summary>
        public static void MergeDeflection(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string workplace, string ver)
        {
            // Сформируем новый блок History (обычно там содержится только одна запись) -
            // Блок из ZENDENIX_Correction полностью игнорируется, а History назначается корректной записью
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            // DateTime.Now.ToString gives local time in the current culture's format.
            // UpdateHistory adds a separate UTC stamp as IncludingDateTime.
            hi.OperationDateTime = System.DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = workplace;
            hi.SoftwareVersion = ver;
            // The history item is built here, with workplace passed in explicitly. The
            // ZENDENIX_CORRECTIONS below has no Operations, so Merge adds nothing further to the
            // history.
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[]{hi}, operatorID, Zendenix.ScannerIdentification.ScannerId);

            // CDistAmplGroup, CDistDistGroup, CPhaseInfoGroup, COptXTalkGroup, SphericalDeflectionSystemGroup, TiltSensor 
            ZENDENIX_CORRECTIONS rc = new ZENDENIX_CORRECTIONS();
            rc.Corrections = CorFile.Corrections;
            // Zendenix.OperationModes must be present, since the Corrections merge builds its
            // opmode table from it.
            Merge(Zendenix, rc, operation);
        }

        /// <summary>
        /// Adds a history entry, then merges CBUS parameter settings through UpdateCBUS. Unlike
        /// ApplyCBUS, existing ZENDENIX settings are kept unless a correction entry with the same
        /// name and opmode updates them.
        /// </summary>
        public static void MergeCBUS(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            // Сформируем новый блок History (обычно там содержится только одна запись) -
            // Блок из ZENDENIX_Correction полностью игнорируется, а History назначается корректной записью

            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            hi.OperationDateTime = System.DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            // In this method the workplace field receives the operation code, not a computer name.
            hi.WorkPlace = operation;
            hi.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[]{hi}, operatorID, Zendenix.ScannerIdentification.ScannerId);

            // Both HardwareSettings objects are passed on without null checks.
            UpdateCBUS(Zendenix.HardwareSettings, Cor.HardwareSettings);
        }
        /// <summary>
        /// Same pattern as MergeCBUS, applied to the high-voltage correction parameters, which
        /// UpdateHV merges by exact opmode key.
        /// </summary>
        public static void MergeHV(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            // Сформируем новый блок History (обычно там содержится только одна запись) -
            // Блок из ZENDENIX_Correction полностью игнорируется, а History назначается корректной записью
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            hi.OperationDateTime = System.DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = operation;
            hi.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[]{hi}, operatorID, Zendenix.ScannerIdentification.ScannerId);

            UpdateHV(Zendenix.FunctionalConfiguration, Cor.FunctionalConfiguration);
        }
        /// <summary>
        /// The history record is written first, so it is kept even when the checks below find
        /// nothing to merge.
        /// </summary>
        public static void MergeLSFTY(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            hi.OperationDateTime = System.DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = operation;
            hi.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[]{hi}, operatorID, Zendenix.ScannerIdentification.ScannerId);
            if (Cor.HardwareConfiguration == null) return;

            // Only the first CBUS module of the correction is used. Any further modules are
            // ignored.
            if (Cor.HardwareConfiguration.CBUS_Configuration == null || Cor.HardwareConfiguration.CBUS_Configuration.Length < 1)
                return;

            UpdateLSFTY(Zendenix.HardwareConfiguration.CBUS_Configuration, Cor.HardwareConfiguration.CBUS_Configuration[0]);
        }


        // Сформируем новый блок History (обычно там содержится только одна запись) -
        // Блок из ZENDENIX_Correction полностью игнорируется, а History назначается корректной записью
        public static HistoryType UpdateHistory(PARAMETERS Zendenix, string operatorID, string operation, string ver)
        {
            // Builds the single history item for the current operation. Its sequence number is
            // left at the type's default, and operatorID is used both as the operator and as the
            // including operator.
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;	// прописываем код операции,
            hi.OperationDateTime = System.DateTime.Now.ToString();
            hi.OperatorID = operatorID;	// а также идентификатор пользователя
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = Environment.MachineName; // Наименование компьютера
            hi.SoftwareVersion = ver;					// Версия программы
            return UpdateHistory(Zendenix.History, new HistoryItemType[] { hi }, operatorID, Zendenix.ScannerIdentification.ScannerId);
        }

        // Обработка истории
        protected static HistoryType UpdateHistory(HistoryType rhist, HistoryItemType[] chist, string oper, string scid)
        {
            // If history to merge is null or empty - do nothing
            if (chist == null || chist.Length == 0)
                return rhist;

            // A new history block starts at sequence number 1 but is not flagged as specified. The
            // next step treats that the same way, since it falls back to 1.
            if (rhist == null)
            {
                rhist = new HistoryType();
                rhist.ZENDENIXDeviceID = scid;
                rhist.ZENDENIXSeqNumber = 1;
            }

            // The including stamp uses UTC time, formatted with the current culture's short date
            // and long time patterns, so its text differs between machines with different
            // settings.
            DateTime now = DateTime.Now.ToUniversalTime();
            string tag_name = now.ToShortDateString() + " " + now.ToLongTimeString();
            // Example: a history at sequence 5 that receives items numbered 0 and 7 ends at 8. A
            // history with no specified number that receives one item numbered 0 ends at 2.
            int max_seq = rhist.ZENDENIXSeqNumberSpecified ? rhist.ZENDENIXSeqNumber : 1;
            foreach (HistoryItemType i in chist)
            {
                // The incoming items themselves are modified, so the caller's array carries these
                // stamps after the call.
                i.IncludingDateTime = tag_name;
                i.IncludingOperatorID = oper;
                max_seq = (int)Math.Max(max_seq, i.ZENDENIXSeqNumber);
            }

            // Incoming items are passed to MergeArr first and the existing history items second.
            rhist.Item = MergeArr<HistoryItemType>.Merge(chist, rhist.Item);

            // The stored number is one past the highest number seen. Flagging it as specified
            // makes later calls start from it.
            rhist.ZENDENIXSeqNumber = max_seq + 1;
            rhist.ZENDENIXSeqNumberSpecified = true;

            return rhist;
        }

        /// <summary>
        /// Copies the prolog of one ZENDENIX file into another and adds _com as an XML comment; the
        /// prolog is everything before the first "&lt;PARA" tag. The second file is rewritten so
        /// that, after the copied prolog and the comment, its content starts at its own "&lt;PARA"
        /// tag.
        /// </summary>
        public static void AddComments(string _zendenixFile, string _zendenixFileNew, string _com)
        {
            const string tag_begin = "<PARA"; //элемент, перед которым добавляется комментарий

            List<string> pre = new List<string>(); // тэги файла до комментария
            {
                // Lines are split on both CR and LF, so CRLF endings produce empty strings, which
                // are skipped. Each line is then cut after every '>', so tags on one line become
                // separate pieces. Example: '<?xml version="1.0"?><PARAMETERS a="1">' yields the
                // declaration, which is kept, and the PARAMETERS tag, which stops the scan.
                string[] lines = RelPrvContent.File2XmlString(_zendenixFile).Split(new char[] { '\r', '\n' });
                foreach (string l in lines)
                {
                    if (l == "") continue;
                    string li = l;
                    bool flag = false;
                    while (li != null && li != "")
                    {
                        string t; int ii = li.IndexOf(">");
                        if (ii < 0)
                        {
                            t = li;
                            li = null;
                        }
                        else
                        {
                            t = li.Substring(0, ii + 1);
                            li = li.Substring(ii + 1);
                        }
                        // The test is a plain substring search, so any piece containing "<PARA"
                        // ends the prolog, including the start of a longer tag name. That piece
                        // itself is not copied.
                        if (t.IndexOf(tag_begin) >= 0)
                        {
                            flag = true;
                            break;
                        }
                        pre.Add(t);
                    }
                    // The flag carries the inner break out to the line loop, so reading stops at
                    // the first "<PARA" in the file.
                    if (flag) break;
                }
            }

            {
                // The whole target file is read and closed before the StreamWriter below reopens
                // it and empties it.
                StreamReader rd = File.OpenText(_zendenixFileNew);
                string str = rd.ReadToEnd();
                rd.Close();

                // Assumes _zendenixFileNew contains "<PARA". If it does not, ind is -1 and Substring
                // throws after the file has already been truncated by the StreamWriter.
                int ind = str.IndexOf(tag_begin);

                StreamWriter sw = new StreamWriter(_zendenixFileNew);
                // Each collected piece is written on its own line, so the copied prolog comes out
                // one tag per line whatever its original layout.
                foreach (string s in pre) sw.WriteLine(s);
                sw.WriteLine("<!--" + _com + "  -->");
                // The target's own text before "<PARA" is dropped and replaced by the prolog
                // copied from the first file plus the new comment.
                sw.Write(str.Substring(ind));
                sw.Close();
            }
        }
        // ------------------------------------------
        // Метки
        private static CMarkerDataType[] UpdateMarkers(CMarkerDataType[] mrkr, CMarkerDataType[] mrk, Hashtable opmodes)
        {
            // An empty correction leaves the ZENDENIX array untouched. A missing ZENDENIX array
            // takes the correction's array object.
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;
            // Each correction entry cuts its opmode and frequency coverage out of the existing
            // entries before the next correction entry is processed. The existing array can
            // therefore shrink or split step by step.
            foreach (CMarkerDataType m in mrk)
            {
                string opc = m.OpModeKey;
                string frc = m.FreqTypeKey;

                mrkr = RemoveMarkerKeys(mrkr, opc, frc, opmodes);
            }
            // The narrowed ZENDENIX entries and all correction entries are then combined by
            // MergeArr.
            return MergeArr<CMarkerDataType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Narrows every existing entry against one correction key pair using RemoveKeys. Zero
        /// strings drop the entry, two strings rekey it, and four strings also add a copy carrying
        /// the second pair. A correction entry with neither key set applies to everything, so all
        /// existing entries are dropped.
        /// </summary>
        private static CMarkerDataType[] RemoveMarkerKeys(CMarkerDataType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CMarkerDataType[0];
            ArrayList arr = new ArrayList();
            foreach (CMarkerDataType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    // Copies for the extra pair are added before the narrowed original. Each copy
                    // carries the same MarkerData as the original.
                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CMarkerDataType m1 = new CMarkerDataType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.MarkerData = m.MarkerData;
                        arr.Add(m1);
                    }
                    // The original object is rekeyed in place, so the ZENDENIX entry the caller
                    // holds changes too.
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CMarkerDataType[])arr.ToArray(typeof(CMarkerDataType));
        }
        // Фазы первой сцены зондирования
        private static CPhaseInfoType[] UpdateZPhases(CPhaseInfoType[] mrkr, CPhaseInfoType[] mrk, Hashtable opmodes)
        {
            // Phases of the first scene are merged with the same remove-then-merge scheme as
            // markers.
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;
            foreach (CPhaseInfoType m in mrk)
            {
                string opc = m.OpModeKey;
                string frc = m.FreqTypeKey;

                mrkr = RemoveZPhaseKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CPhaseInfoType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Same narrowing as RemoveMarkerKeys. Only the keys and PhZ are set on the split copy.
        /// </summary>
        private static CPhaseInfoType[] RemoveZPhaseKeys(CPhaseInfoType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CPhaseInfoType[0];
            ArrayList arr = new ArrayList();
            foreach (CPhaseInfoType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CPhaseInfoType m1 = new CPhaseInfoType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.PhZ = m.PhZ;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CPhaseInfoType[])arr.ToArray(typeof(CPhaseInfoType));
        }

        private static DistAmplGroupType UpdateDistAmpl(DistAmplGroupType mrkr, DistAmplGroupType mrk, Hashtable opmodes)
        {
            // A missing correction group leaves the ZENDENIX group unchanged.
            if (mrk == null) return mrkr;
            // Returns the ZENDENIX group unchanged only when both correction lists are null or
            // empty.
            if (mrk.CDistAmpl == null || mrk.CDistAmpl.Length == 0)
                if (mrk.CDistAmplVar == null || mrk.CDistAmplVar.Length == 0)
                    return mrkr;
            // With no ZENDENIX group, the correction's group object is used as it is.
            if (mrkr == null)
                return mrk;

            CDistAmplType[] l1 = mrkr.CDistAmpl;
            CDistAmplVarType[] l2 = mrkr.CDistAmplVar;

            // Both ZENDENIX lists are narrowed by the keys of every correction entry from both
            // correction lists. A correction given only in the variant list therefore still cuts
            // its keys out of the main list, and the reverse holds as well.
            if (mrk.CDistAmpl != null)
                foreach (CDistAmplType m in mrk.CDistAmpl)
                {
                    string opc = m.OpModeKey;
                    string frc = m.FreqTypeKey;
                    if (l1 != null)
                        l1 = RemoveDistAmplKeys(l1, opc, frc, opmodes);
                    if (l2 != null)
                        l2 = RemoveDistAmplVarKeys(l2, opc, frc, opmodes);
                }
            if (mrk.CDistAmplVar != null)
                foreach (CDistAmplVarType m in mrk.CDistAmplVar)
                {
                    string opc = m.OpModeKey;
                    string frc = m.FreqTypeKey;
                    if (l1 != null)
                        l1 = RemoveDistAmplKeys(l1, opc, frc, opmodes);
                    if (l2 != null)
                        l2 = RemoveDistAmplVarKeys(l2, opc, frc, opmodes);
                }
            // The ZENDENIX group object is kept and its two arrays are replaced. A side that had
            // no list is passed to MergeArr as null.
            mrkr.CDistAmpl = MergeArr<CDistAmplType>.Merge(l1, mrk.CDistAmpl);
            mrkr.CDistAmplVar = MergeArr<CDistAmplVarType>.Merge(l2, mrk.CDistAmplVar);
            return mrkr;
        }

        /// <summary>
        /// Same narrowing as the marker version. A split copy carries ACorrStep and Text from the
        /// original.
        /// </summary>
        private static CDistAmplType[] RemoveDistAmplKeys(CDistAmplType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CDistAmplType[0];
            ArrayList arr = new ArrayList();
            foreach (CDistAmplType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CDistAmplType m1 = new CDistAmplType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.ACorrStep = m.ACorrStep;
                        m1.Text = m.Text;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CDistAmplType[])arr.ToArray(typeof(CDistAmplType));
        }

        /// <summary>
        /// Used for the variant lists of both the amplitude and the distance groups, since they
        /// share CDistAmplVarType. A split copy carries only Text.
        /// </summary>
        private static CDistAmplVarType[] RemoveDistAmplVarKeys(CDistAmplVarType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CDistAmplVarType[0];
            ArrayList arr = new ArrayList();
            foreach (CDistAmplVarType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CDistAmplVarType m1 = new CDistAmplVarType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.Text = m.Text;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CDistAmplVarType[])arr.ToArray(typeof(CDistAmplVarType));
        }

        /// <summary>
        /// Same two-list merge as UpdateDistAmpl, applied to the distance group and its variant
        /// list.
        /// </summary>
        private static DistDistGroupType UpdateDistDist(DistDistGroupType mrkr, DistDistGroupType mrk, Hashtable opmodes)
        {
            if (mrk == null) return mrkr;
            if (mrk.CDistDist == null || mrk.CDistDist.Length == 0)
                if (mrk.CDistDistVar == null || mrk.CDistDistVar.Length == 0)
                    return mrkr;
            if (mrkr == null) return mrk;
            CDistDistType[] l1 = mrkr.CDistDist;
            CDistAmplVarType[] l2 = mrkr.CDistDistVar;

            if (mrk.CDistDist != null)
                foreach (CDistDistType m in mrk.CDistDist)
                {
                    string opc = m.OpModeKey;
                    string frc = m.FreqTypeKey;
                    if (l1 != null)
                        l1 = RemoveDistDistKeys(l1, opc, frc, opmodes);
                    if (l2 != null)
                        l2 = RemoveDistAmplVarKeys(l2, opc, frc, opmodes);
                }
            if (mrk.CDistDistVar != null)
                foreach (CDistAmplVarType m in mrk.CDistDistVar)
                {
                    string opc = m.OpModeKey;
                    string frc = m.FreqTypeKey;
                    if (l1 != null)
                        l1 = RemoveDistDistKeys(l1, opc, frc, opmodes);
                    if (l2 != null)
                        l2 = RemoveDistAmplVarKeys(l2, opc, frc, opmodes);
                }
            mrkr.CDistDist = MergeArr<CDistDistType>.Merge(l1, mrk.CDistDist);
            mrkr.CDistDistVar = MergeArr<CDistAmplVarType>.Merge(l2, mrk.CDistDistVar);
            return mrkr;
        }

        /// <summary>
        /// A split copy carries DCorrStart, DCorrStep and Text from the original.
        /// </summary>
        private static CDistDistType[] RemoveDistDistKeys(CDistDistType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CDistDistType[0];
            ArrayList arr = new ArrayList();
            foreach (CDistDistType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CDistDistType m1 = new CDistDistType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.DCorrStart = m.DCorrStart;
                        m1.DCorrStep = m.DCorrStep;
                        m1.Text = m.Text;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CDistDistType[])arr.ToArray(typeof(CDistDistType));
        }

        // 3. Оптическая перспектива
        private static COptXTalkType[] UpdateOptXTalk(COptXTalkType[] mrkr, COptXTalkType[] mrk, Hashtable opmodes)
        {
            // Optical crosstalk entries follow the marker scheme: overlapping keys are removed
            // from the ZENDENIX entries, then both sides are combined.
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;
            foreach (COptXTalkType m in mrk)
            {
                string opc = m.OpModeKey;
                string frc = m.FreqTypeKey;

                mrkr = RemoveOptXTKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<COptXTalkType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// A split copy carries the four crosstalk values, BackXTX, BackXTY, OptXTX and OptXTY.
        /// </summary>
        private static COptXTalkType[] RemoveOptXTKeys(COptXTalkType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new COptXTalkType[0];
            ArrayList arr = new ArrayList();
            foreach (COptXTalkType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        COptXTalkType m1 = new COptXTalkType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.BackXTX = m.BackXTX;
                        m1.BackXTY = m.BackXTY;
                        m1.OptXTX = m.OptXTX;
                        m1.OptXTY = m.OptXTY;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (COptXTalkType[])arr.ToArray(typeof(COptXTalkType));
        }

        //6. Система отклонения
        private static SphericalDeflectionSystemType[] UpdateSphDeflection(SphericalDeflectionSystemType[] rdefl, SphericalDeflectionSystemType[] cdefl)
        {
            // Only the first element of each array is looked at. Correction fields that are set
            // overwrite the ZENDENIX's first element in place, and any further correction elements
            // are ignored.
            if (cdefl == null || cdefl.Length == 0) return rdefl;
            if (rdefl == null || rdefl.Length == 0) return cdefl;

            SphericalDeflectionSystemType r = rdefl[0];
            SphericalDeflectionSystemType c = cdefl[0];

            if (c.CMirror != null)
                r.CMirror = c.CMirror;

            if (c.AngleThermoCorr != null)
                r.AngleThermoCorr = c.AngleThermoCorr;

            // The two Fourier strings count as unset when they are empty as well as when they are
            // null.
            if (!string.IsNullOrEmpty(c.Fourier))
                r.Fourier = c.Fourier;

            if (!string.IsNullOrEmpty(c.FourierPan))
                r.FourierPan = c.FourierPan;

            if (c.MirrorEncoderCorrTable != null)
                r.MirrorEncoderCorrTable = c.MirrorEncoderCorrTable;

            if (c.PanEncoderCorrTable != null)
                r.PanEncoderCorrTable = c.PanEncoderCorrTable;

            if (c.ReflectiveMarker != null)
                r.ReflectiveMarker = c.ReflectiveMarker;
            // The ZENDENIX array itself is returned, with its first element changed.
            return rdefl;
        }

        //8. Температура лазера
        private static CLTempLaserType[] UpdateTempLaser(CLTempLaserType[] mrkr, CLTempLaserType[] mrk, Hashtable opmodes)
        {
            // Laser, board and receiver temperatures use the same remove-then-merge scheme as
            // markers, each with its own element type.
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;
            foreach (CLTempLaserType m in mrk)
            {
                string opc = m.OpModeKey;
                string frc = m.FreqTypeKey;

                mrkr = RemoveTempLaserKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempLaserType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// A split copy carries LTempLaser from the original.
        /// </summary>
        private static CLTempLaserType[] RemoveTempLaserKeys(CLTempLaserType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CLTempLaserType[0];
            ArrayList arr = new ArrayList();
            foreach (CLTempLaserType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CLTempLaserType m1 = new CLTempLaserType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.LTempLaser = m.LTempLaser;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CLTempLaserType[])arr.ToArray(typeof(CLTempLaserType));
        }

        //7. Температура платы
        private static CLTempBoardType[] UpdateTempBoard(CLTempBoardType[] mrkr, CLTempBoardType[] mrk, Hashtable opmodes)
        {
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;
            foreach (CLTempBoardType m in mrk)
            {
                string opc = m.OpModeKey;
                string frc = m.FreqTypeKey;

                mrkr = RemoveTempBoardKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempBoardType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// A split copy carries LTempBoard from the original.
        /// </summary>
        private static CLTempBoardType[] RemoveTempBoardKeys(CLTempBoardType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CLTempBoardType[0];
            ArrayList arr = new ArrayList();
            foreach (CLTempBoardType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CLTempBoardType m1 = new CLTempBoardType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.LTempBoard = m.LTempBoard;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CLTempBoardType[])arr.ToArray(typeof(CLTempBoardType));
        }

        //9. Температура приемника
        private static CLTempReceiverType[] UpdateTempReceiver(CLTempReceiverType[] mrkr, CLTempReceiverType[] mrk, Hashtable opmodes)
        {
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;
            foreach (CLTempReceiverType m in mrk)
            {
                string opc = m.OpModeKey;
                string frc = m.FreqTypeKey;

                mrkr = RemoveTempReceiverKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempReceiverType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// A split copy carries LTempReceiver from the original.
        /// </summary>
        private static CLTempReceiverType[] RemoveTempReceiverKeys(CLTempReceiverType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null) return new CLTempReceiverType[0];
            ArrayList arr = new ArrayList();
            foreach (CLTempReceiverType m in mrkr)
            {
                string[] r = RemoveKeys(m.OpModeKey, m.FreqTypeKey, opc, frc, opmodes);
                if (r.Length > 0)
                {

                    for (int i = 2; i < r.Length; i += 2)
                    {
                        CLTempReceiverType m1 = new CLTempReceiverType();
                        m1.FreqTypeKey = r[i + 1];
                        m1.OpModeKey = r[i];
                        m1.LTempReceiver = m.LTempReceiver;
                        arr.Add(m1);
                    }
                    m.OpModeKey = r[0];
                    m.FreqTypeKey = r[1];
                    arr.Add(m);
                }
            }
            return (CLTempReceiverType[])arr.ToArray(typeof(CLTempReceiverType));
        }

        /// <summary>
        /// Глобальный метод, обрабатывающий заголовок HardwareConfiguration
        /// первого ZENDENIX, содержащий серийники блоков, их тип и версию прошивки процессоров.
        /// </summary>
        /// <param name="Zendenix"></param>
        /// <param name="Cor"></param>
        public static void UpdateSN(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // Nothing is done when the correction has no hardware configuration or its module list
            // is empty.
            if (Cor.HardwareConfiguration == null || Cor.HardwareConfiguration.CBUS_Configuration.Length == 0)
                return;

            // A ZENDENIX without this section takes the correction's section object whole.
            if (Zendenix.HardwareConfiguration == null)
            {
                Zendenix.HardwareConfiguration = Cor.HardwareConfiguration;
                return;
            }

            // An empty ZENDENIX module list is replaced by the correction's list.
            if (Zendenix.HardwareConfiguration.CBUS_Configuration.Length == 0)
            {
                Zendenix.HardwareConfiguration.CBUS_Configuration = Cor.HardwareConfiguration.CBUS_Configuration;
                return;
            }

            // Modules are matched by MODULE_ID. A correction module without a counterpart throws,
            // and modules handled before it stay updated.
            foreach (CBUSModuleType m1_cor in Cor.HardwareConfiguration.CBUS_Configuration)
            {
                //Поиск модуля в новом ZENDENIX-е с тем же MODULE_ID
                CBUSModuleType m1_dest = Zendenix.HardwareConfiguration.CBUS_Configuration.Where(m => m.MODULE_ID == m1_cor.MODULE_ID).FirstOrDefault();

                if (m1_dest == null)
                {
                    throw new Exception("Missing module in ZENDENIX, module_id: " + m1_cor.MODULE_ID);
                }

                //У модуля перепишем серийник, если новый задан в операции SN.
                if (m1_cor.MODULE_SNSpecified)
                {
                    m1_dest.MODULE_SN = m1_cor.MODULE_SN;
                    m1_dest.MODULE_SNSpecified = true;
                }

                //Найдем все CBUSStationType свойства при помощи reflection
                PropertyInfo[] cor_props = m1_dest.Processors.GetType().GetProperties(
                    BindingFlags.Public | BindingFlags.GetProperty |
                    BindingFlags.SetProperty | BindingFlags.Instance)
                    .Where(pi => typeof(CBUSStationType).IsAssignableFrom(pi.PropertyType))
                    .ToArray();
                
                //Обновим информацию по каждому процессору
                foreach (PropertyInfo pi in cor_props)
                {
                    //Данные из zendenix из файла поправок
                    CBUSStationType stat_cor = pi.GetValue(m1_cor.Processors, null) as CBUSStationType;
                    // The processor properties are found by reflection on the ZENDENIX module's
                    // Processors type: every public instance property whose type is, or derives
                    // from, CBUSStationType. The same PropertyInfo is read from the correction
                    // module, so both Processors objects must be of a type that has it. Processors
                    // absent from the correction are skipped; a processor present there but absent
                    // from the ZENDENIX throws.
                    if (stat_cor != null)
                    {
                        //Данные из файла scanner.zendenix, обновим их данными из поправок
                        CBUSStationType stat_dest = pi.GetValue(m1_dest.Processors, null) as CBUSStationType;

                        if (stat_dest == null)
                        {
                            throw new Exception("Missing processor in ZENDENIX, name: " + pi.Name);
                        }

                        // Only fields flagged as specified are copied. Unspecified ones keep the
                        // ZENDENIX's values.
                        if (stat_cor.CBUS_IDSpecified)
                        {
                            stat_dest.CBUS_IDSpecified = true;
                            stat_dest.CBUS_ID = stat_cor.CBUS_ID;
                        }

                        if (stat_cor.FIRMWARE_VERSpecified)
                        {
                            stat_dest.FIRMWARE_VERSpecified = true;
                            stat_dest.FIRMWARE_VER = stat_cor.FIRMWARE_VER;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits each named parameter whose opmode key lists several opmodes into one clone per
        /// opmode. Other parameters are passed through as the same objects. Example: with "X" in
        /// pars, an entry X keyed "HQ;MQ" becomes two clones keyed "HQ" and "MQ", and the original
        /// entry is not kept.
        /// </summary>
        private static CBUS_ParameterType[] ExplodeCBUS(CBUS_ParameterType[] s, string[] pars)
        {
            System.Collections.Generic.List<CBUS_ParameterType> rsl = new List<CBUS_ParameterType>();

            foreach (CBUS_ParameterType r in s)
            {
                // unexplode just these params
                if (Array.IndexOf(pars, r.Name) >= 0 && r.OpModeKey.IndexOf(';') >= 0)
                {
                    foreach (string t in r.OpModeKey.Split(new char[] { ';' }))
                    {
                        CBUS_ParameterType par = CloneCBUS(r);
                        par.OpModeKey = t;
                        rsl.Add(par);
                    }
                }
                else
                {
                    rsl.Add(r);
                }
            }
            return rsl.ToArray();
        }

        /// <summary>
        /// Only the listed properties are copied onto the new object. Any other property of the
        /// type keeps whatever a newly constructed object starts with.
        /// </summary>
        private static CBUS_ParameterType CloneCBUS(CBUS_ParameterType p)
        {
            CBUS_ParameterType cp = new CBUS_ParameterType()
            {
                A = p.A,
                ASpecified = p.ASpecified,
                Auto = p.Auto,
                B = p.B,
                BSpecified = p.BSpecified,
                HasAutoMode = p.HasAutoMode,
                Name = p.Name,
                OpModeKey = p.OpModeKey,
                T0 = p.T0,
                T0Specified = p.T0Specified,
                TCorrEnabled = p.TCorrEnabled,
                TCorrEnabledSpecified = p.TCorrEnabledSpecified,
                V0 = p.V0,
                V0Specified = p.V0Specified,
                Value = p.Value
            };
            return cp;
        }

        // ------------------------------------------
        public static void UpdateCBUS(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            // With no correction settings, nothing changes. With no ZENDENIX settings, the
            // correction's array is taken as it is.
            if (Cor.CBUS_Settings == null || Cor.CBUS_Settings.Length == 0) return;
            if (Zendenix.CBUS_Settings == null || Zendenix.CBUS_Settings.Length == 0)
            {
                Zendenix.CBUS_Settings = Cor.CBUS_Settings;
                return;
            }

            // names of params to denormalize
            string[] parnames = Cor.CBUS_Settings.Select(x => x.Name).Distinct().ToArray();

            // denormalize them
            CBUS_ParameterType[] r = ExplodeCBUS(Zendenix.CBUS_Settings, parnames);

            // renormalize updated - rewrite
            foreach (CBUS_ParameterType rr in r)
            {
                // Example: a ZENDENIX entry X keyed "HQ;MQ" with A=1, and a correction X keyed
                // "MQ" with A=2 flagged as specified. Exploding gives X/HQ and X/MQ; only X/MQ
                // matches and gets A=2. Both entries stay split in the result and are not joined
                // back.
                foreach (CBUS_ParameterType cc in Cor.CBUS_Settings)
                {
                    // Matching is by exact opmode string, or by any single opmode listed in a
                    // correction keyed "HQ;MQ", since the ZENDENIX side has been split per opmode.
                    if (rr.Name == cc.Name && (rr.OpModeKey == cc.OpModeKey ||
                        (cc.OpModeKey != null && Array.IndexOf(cc.OpModeKey.Split(new char[] { ';' }), rr.OpModeKey) >= 0)))
                    {
                        // Coefficients are copied only when flagged as specified, but Value is
                        // always overwritten by a matching correction. When several corrections
                        // match one entry, the last one in the array wins for each field it sets.
                        if (cc.ASpecified)
                        {
                            rr.A = cc.A;
                            rr.ASpecified = true;
                        }
                        if (cc.BSpecified)
                        {
                            rr.B = cc.B;
                            rr.BSpecified = true;
                        }
                        if (cc.T0Specified)
                        {
                            rr.T0 = cc.T0;
                            rr.T0Specified = true;
                        }
                        if (cc.TCorrEnabledSpecified)
                        {
                            rr.TCorrEnabled = cc.TCorrEnabled;
                            rr.TCorrEnabledSpecified = true;
                        }
                        if (cc.V0Specified)
                        {
                            rr.V0 = cc.V0;
                            rr.V0Specified = true;
                        }
                        rr.Value = cc.Value;
                    }
                }
            }
            // The exploded array replaces the original, so parameters named in the correction end
            // up with single-opmode keys.
            Zendenix.CBUS_Settings = r;
        }

        // ------------------------------------------
        public static void UpdateHV(FunctionalConfiguration Zendenix, FunctionalConfiguration Cor)
        {
            // Missing or empty correction parameters leave the ZENDENIX unchanged. A missing
            // ZENDENIX section or parameter list takes the correction's object as it is.
            if ((Cor.HVCorrectionPC == null) || (Cor.HVCorrectionPC.Parameters == null) || (Cor.HVCorrectionPC.Parameters.Length == 0)) return;
            if (Zendenix.HVCorrectionPC == null) { Zendenix.HVCorrectionPC = Cor.HVCorrectionPC; return; }
            if (Zendenix.HVCorrectionPC.Parameters == null || Zendenix.HVCorrectionPC.Parameters.Length == 0) { Zendenix.HVCorrectionPC.Parameters = Cor.HVCorrectionPC.Parameters; return; }

            foreach (HVParametersType rr in Zendenix.HVCorrectionPC.Parameters)
            {
                foreach (HVParametersType cc in Cor.HVCorrectionPC.Parameters)
                {
                    // Only identical opmode key strings match, so "HQ;MQ" does not match "HQ".
                    if (rr.OpModeKey == cc.OpModeKey)
                    {
                        // A zero in the correction means the ZENDENIX value is kept, so this loop
                        // cannot change a coefficient to zero.
                        if (cc.HV_A != 0) rr.HV_A = cc.HV_A;
                        if (cc.HV_B != 0) rr.HV_B = cc.HV_B;
                        if (cc.HV_T0 != 0) rr.HV_T0 = cc.HV_T0;
                        if (cc.HV_V0 != 0) rr.HV_V0 = cc.HV_V0;
                    }
                }
            }
        }

        /// <summary>
        /// Updates A and B of the channel 8 entry in the LSFTY processor of the first ZENDENIX
        /// module whose NAME matches the correction module. The values come from the correction's
        /// first ADC10 entry, whatever its channel. Only the first channel 8 entry is changed.
        /// </summary>
        public static void UpdateLSFTY(CBUSModuleType[] Zendenix, CBUSModuleType Cor)
        {
            foreach (CBUSModuleType module in Zendenix)
            {
                if (module.NAME == Cor.NAME)
                {
                    LSFTYType lsfty = module.Processors.LSFTY;
                    foreach (ADC10_ParametersType adc10 in lsfty.ADC10_Parameters)
                    {
                        if (adc10.Channel == 8)
                        {
                            adc10.A = Cor.Processors.LSFTY.ADC10_Parameters[0].A;
                            adc10.B = Cor.Processors.LSFTY.ADC10_Parameters[0].B;
                            return;
                        }
                    }

                    // The break stops at the first name match even when that module has no channel
                    // 8 entry, so later modules with the same name are not looked at.
                    break;
                }
            }
        }


        /// <summary>
        /// Runs MergeCBUS on two files at fixed paths and saves the result under a new name. The
        /// first file is loaded through the qrpr path and the second as plain XML.
        /// </summary>
        public static void Test()
        {
            PARAMETERS zendenix = LoadFromFile(@"d:\RalvivikFactory\RalvivikFactory\OP_CBUS_Q_P_Tuning\Scanner.zendenix", true);
            PARAMETERS cor = LoadFromFile(@"d:\RalvivikFactory\RalvivikFactory\OP_CBUS_Q_P_Tuning\CBUS_Q_P.cor", false);
            MergeCBUS(zendenix, cor, "operator", "Q_P", "1.1");
            SaveToFile(@"d:\RalvivikFactory\RalvivikFactory\OP_CBUS_Q_P_Tuning\ScannerCBUS.zendenix", zendenix);
        }

        // ------------------------------------------
        /// <summary>
        /// Изменение значений нескольких Модуляции
        /// </summary>
        /// <param name="Zendenix">Основной ZENDENIX</param>
        /// <param name="Cor">ZENDENIX с поправками</param>
        public static void MergeFrequencyGroup(FrequencyGroupType Zendenix, FrequencyGroupType Cor)
        {
            // An empty correction leaves the frequencies unchanged. An empty ZENDENIX list takes
            // the correction's array.
            if (Cor.Frequency == null || Cor.Frequency.Length == 0) return;
            if (Zendenix.Frequency == null || Zendenix.Frequency.Length == 0)
            {
                Zendenix.Frequency = Cor.Frequency;
                return;
            }
            foreach (FrequencyType cc in Cor.Frequency)
            {
                foreach (FrequencyType rr in Zendenix.Frequency)
                {
                    // Both keys must match as identical strings. Every matching ZENDENIX entry is
                    // updated, and when several corrections match, the last one wins.
                    if ((rr.OpModeKey == cc.OpModeKey) && (rr.FreqTypeKey == cc.FreqTypeKey))
                    {
                        rr.Value = cc.Value;
                    }
                }
            }
        }
        public static void MergeCommonParameters(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            // If the ZENDENIX section is missing, the correction's section is taken over whole, even if
            // that is null.
            if (Zendenix.CommonParameters == null)
            {
                Zendenix.CommonParameters = Cor.CommonParameters;
                return;
            }

            // Entries are matched by identical opmode key. RefDividerA, FSyntDivider and
            // WindowLength are all overwritten, with no check for a specified flag.
            if (Cor.CommonParameters != null)
                foreach (CommonParametersType rr in Zendenix.CommonParameters)
                {
                    foreach (CommonParametersType cc in Cor.CommonParameters)
                    {
                        if (rr.OpModeKey == cc.OpModeKey)
                        {
                            rr.RefDividerA = cc.RefDividerA;
                            rr.FSyntDivider = cc.FSyntDivider;
                            rr.WindowLength = cc.WindowLength;
                            // Only the first matching correction entry is applied to each ZENDENIX
                            // entry.
                            break;
                        }
                    }
                }
        }

        /// <summary>
        /// Devices are matched by ID, and inside a matched pair the parameter entries are matched
        /// by identical opmode key. All five values, FreqTypeKey included, are overwritten from the
        /// first matching correction entry.
        /// </summary>
        public static void MergeConvDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            // As in MergeCommonParameters, a missing ZENDENIX section takes the correction's
            // section, even when that is null.
            if (Zendenix.ConvDevice == null)
            {
                Zendenix.ConvDevice = Cor.ConvDevice;
                return;
            }

            if (Cor.ConvDevice != null)
                foreach (ConvDeviceType r in Zendenix.ConvDevice)
                {
                    foreach (ConvDeviceType coor in Cor.ConvDevice)
                    {
                        if (r.ID == coor.ID)
                        {
                            foreach (ConvDevice_ParametersType rr in r.ConvDevice_Parameters)
                            {
                                foreach (ConvDevice_ParametersType cc in coor.ConvDevice_Parameters)
                                {
                                    if (rr.OpModeKey == cc.OpModeKey)
                                    {
                                        rr.Active = cc.Active;
                                        rr.ADC0 = cc.ADC0;
                                        rr.ADC1 = cc.ADC1;
                                        rr.FreqTypeKey = cc.FreqTypeKey;
                                        rr.NPeriods = cc.NPeriods;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Devices are matched only when both RoleH and RoleS agree. Parameter entries are then
        /// matched by opmode key, as in MergeConvDevice.
        /// </summary>
        public static void MergeHFDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.HFDevice == null)
            {
                Zendenix.HFDevice = Cor.HFDevice;
                return;
            }

            if (Cor.HFDevice != null)
                foreach (HFDeviceType r in Zendenix.HFDevice)
                {
                    foreach (HFDeviceType coor in Cor.HFDevice)
                    {
                        if ((r.RoleH == coor.RoleH) && (r.RoleS == coor.RoleS))
                        {
                            foreach (HFDevice_ParametersType rr in r.HFDevice_Parameters)
                            {
                                foreach (HFDevice_ParametersType cc in coor.HFDevice_Parameters)
                                {
                                    if (rr.OpModeKey == cc.OpModeKey)
                                    {
                                        rr.Active = cc.Active;
                                        rr.DivK = cc.DivK;
                                        rr.FreqTypeKey = cc.FreqTypeKey;
                                        rr.MultiplierH = cc.MultiplierH;
                                        rr.MultiplierS = cc.MultiplierS;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// For low-frequency devices, only RefDividerB and FreqTypeKey are merged.
        /// </summary>
        public static void MergeLFDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.LFDevice == null)
            {
                Zendenix.LFDevice = Cor.LFDevice;
                return;
            }

            if (Cor.LFDevice != null)
                foreach (LFDeviceType r in Zendenix.LFDevice)
                {
                    foreach (LFDeviceType coor in Cor.LFDevice)
                    {
                        // coor.LFDevice_Parameters is not checked for null, and devices are not
                        // matched by any id. Every correction device is applied to every ZENDENIX
                        // device.
                        if (r.LFDevice_Parameters != null)
                        {
                            foreach (LFDevice_ParametersType rr in r.LFDevice_Parameters)
                            {
                                foreach (LFDevice_ParametersType cc in coor.LFDevice_Parameters)
                                {
                                    if (rr.OpModeKey == cc.OpModeKey)
                                    {
                                        // Both values are overwritten from the first correction
                                        // entry with the same opmode key. The break moves on to
                                        // the next ZENDENIX parameter.
                                        rr.RefDividerB = cc.RefDividerB;
                                        rr.FreqTypeKey = cc.FreqTypeKey;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Six generator values are copied for each matching opmode; Coeffs and Sequence are taken
        /// over as whole values.
        /// </summary>
        public static void MergeBitGenDeviceBR18(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.BitGenDeviceBR18 == null)
            {
                Zendenix.BitGenDeviceBR18 = Cor.BitGenDeviceBR18;
                return;
            }

            if (Cor.BitGenDeviceBR18 != null)
                foreach (BitGenDeviceBR18Type r in Zendenix.BitGenDeviceBR18)
                {
                    foreach (BitGenDeviceBR18Type coor in Cor.BitGenDeviceBR18)
                    {
                        // No device matching is done here either: every correction device's
                        // parameters are applied to every ZENDENIX device by opmode.
                        foreach (BitGenDeviceBR18_ParametersType rr in r.BitGenDeviceBR18_Parameters)
                        {
                            foreach (BitGenDeviceBR18_ParametersType cc in coor.BitGenDeviceBR18_Parameters)
                            {
                                if (rr.OpModeKey == cc.OpModeKey)
                                {
                                    rr.Coeffs = cc.Coeffs;
                                    rr.GenType = cc.GenType;
                                    rr.LSequence = cc.LSequence;
                                    rr.NPeriods = cc.NPeriods;
                                    rr.RateCoeff = cc.RateCoeff;
                                    rr.Sequence = cc.Sequence;
                                    break;
                                }
                            }
                        }
                    }
                }
        }


        /// <summary>
        /// Изменение значений настроек оборудования
        /// </summary>
        /// <param name="Zendenix">Основной ZENDENIX</param>
        /// <param name="Cor">ZENDENIX с поправками</param>
        public static void MergeHardwareSettings(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            // The helpers each touch a separate section (common parameters, conversion, HF, LF and
            // BR18 generator devices), so their order does not change the result.
            if (Cor == null || Zendenix == null)
                return;

            MergeCommonParameters(Zendenix, Cor);
            MergeConvDevice(Zendenix, Cor);
            MergeHFDevice(Zendenix, Cor);
            MergeLFDevice(Zendenix, Cor);
            MergeBitGenDeviceBR18(Zendenix, Cor);
        }

        /// <summary>
        /// Builds the table that RemoveKeys and TestNotEmpty rely on. Each opmode key maps to an
        /// ArrayList of the frequency keys whose Frequency entry lists that mode among its
        /// ';'-separated opmodes. Example: OpModes HQ and MQ, with frequencies F1 for "HQ;MQ" and
        /// F2 for "HQ", give HQ to [F1, F2] and MQ to [F1]. A mode key that appears twice in
        /// OpModes makes Hashtable.Add throw.
        /// </summary>
        private static Hashtable GetOpmodes(OperationModesType Zendenix)
        {
            Hashtable h = new Hashtable();
            foreach (OpModeType m in Zendenix.OpModes)
            {
                string om = m.OpModeKey;

                ArrayList a = new ArrayList();

                foreach (FrequencyType f in Zendenix.FrequencyGroup.Frequency)
                {
                    string[] opkeys = f.OpModeKey.Split(new char[] { ';' });
                    if (Array.IndexOf(opkeys, om) >= 0)
                        a.Add(f.FreqTypeKey);
                }
                h.Add(om, a);
            }
            return h;
        }

        /// <summary>
        /// Splits one existing entry's keys against one correction entry's keys and returns key
        /// pairs as a flat array. The first pair holds the existing opmodes that the correction
        /// does not name, with the original frequency key. The second holds the opmodes both name,
        /// with the existing frequencies the correction does not name. A pair is left out when
        /// TestNotEmpty rejects it, so the result has 0, 2 or 4 strings.
        /// </summary>
        private static string[] RemoveKeys(string opkey, string frkey, string opc, string frc, Hashtable opmodes)
        {
            ArrayList a = new ArrayList(); // две строки c "opkey frkey" и с "rest opc frc"
            string[] _frkeys;
            // A null frequency key on the existing entry stands for every frequency known to any
            // opmode. These are collected without duplicates in the Hashtable's enumeration order.
            if (frkey == null)
            {
                ArrayList t1 = new ArrayList();
                foreach (ArrayList t2 in opmodes.Values)
                {
                    foreach (string r in t2)
                    {

                        if (!t1.Contains(r)) t1.Add(r);
                    }
                }
                _frkeys = (string[])t1.ToArray(typeof(string));
            }
            else
            {
                _frkeys = frkey.Split(new char[] { ';' });
            }
            // fr gets the existing frequencies outside the correction's list and frc_int those
            // inside it. A null frc puts every frequency into frc_int.
            string fr = SubtractArr(_frkeys, frc, out string frc_int);
            string[] _opkeys;
            // A null opmode key on the existing entry stands for every opmode in the table.
            if (opkey == null)
            {
                ArrayList t2 = new ArrayList();
                foreach (string o in opmodes.Keys)
                {
                    t2.Add(o);
                }
                _opkeys = (string[])t2.ToArray(typeof(string));
            }
            else
            {
                _opkeys = opkey.Split(new char[] { ';' });

            }
            string op = SubtractArr(_opkeys, opc, out string opc_int);

            // The first pair keeps frkey as it was, even when it was null, because only the opmode
            // part of the entry changed.
            if (TestNotEmpty(opmodes, op, frkey))
            {
                a.Add(op);
                a.Add(frkey);
            }
            // Example, with HQ and MQ both mapped to [F1, F2]: an existing "HQ;MQ"/"F1;F2" against
            // a correction "MQ"/"F1" gives op "HQ", opc_int "MQ" and fr "F2". The result is HQ
            // with "F1;F2" plus MQ with "F2". If MQ mapped only to [F1], the second pair would
            // fail TestNotEmpty and only HQ would remain.
            if (TestNotEmpty(opmodes, opc_int, fr))
            {
                a.Add(opc_int);
                a.Add(fr);
            }
            return (string[])a.ToArray(typeof(string));
        }

        /// <summary>
        /// An empty string on either side means nothing is left, so the result is false; a null
        /// side counts as unrestricted, so true. Otherwise the result is true only when some opmode
        /// in opc has at least one frequency of frc in its table entry. An opmode absent from the
        /// table is skipped, because the Hashtable indexer returns null for it.
        /// </summary>
        private static bool TestNotEmpty(Hashtable opmodes, string opc, string frc)
        {
            if (opc == "" || frc == "") return false;
            if (opc == null || frc == null) return true;

            string[] opkeys = opc.Split(new char[] { ';' });
            string[] frkeys = frc.Split(new char[] { ';' });
            foreach (string op in opkeys)
            {
                ArrayList ff = opmodes[op] as ArrayList;
                if (ff != null)
                {
                    string[] fk = (string[])ff.ToArray(typeof(string));
                    if (fk != null)
                        foreach (string f in frkeys)
                        {
                            if (Array.IndexOf(fk, f) >= 0) { return true; }
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits frkeys by membership in the ';'-separated list frc. Keys outside frc are joined
        /// into the return value and keys inside it into frint, both in frkeys order. Example: [F1,
        /// F2, F3] with "F2" returns "F1;F3" and sets frint to "F2". A null frc counts as covering
        /// everything, so "" is returned and frint gets all keys joined.
        /// </summary>
        private static string SubtractArr(string[] frkeys, string frc, out string frint)
        {
            string[] frc_arr = frc == null ? null : frc.Split(new char[] { ';' });
            string s = "";
            frint = "";
            foreach (string f in frkeys)
            {
                if (frc != null)
                {
                    if (Array.IndexOf(frc_arr, f) < 0)
                    {
                        if (s == "") s = f;
                        else s += ";" + f;
                    }
                    else
                    {
                        if (frint == "") frint = f;
                        else frint += ";" + f;
                    }
                }
                else if (frint == "") frint = f;
                else frint += ";" + f;
            }
            return s;
        }

        /// <summary>
        /// Reads a ZENDENIX or correction file into PARAMETERS. With qrpr set, the text comes from
        /// RelPrvContent.File2XmlString; otherwise the file is read as plain text. Any exception is
        /// logged and turned into a null result, so callers must check for null.
        /// </summary>
        public static PARAMETERS LoadFromFile(string fn, bool qrpr)
        {
            try
            {
                string txt = null;
                // load the scanner.zendenix
                if (qrpr)
                {
                    txt = RelPrvContent.File2XmlString(fn);
                }
                else
                {
                    StreamReader r = File.OpenText(fn); txt = r.ReadToEnd(); r.Close();
                    // The check is an exact, case-sensitive prefix test, so text with anything
                    // before "<?xml", such as leading whitespace, also gets a declaration put in
                    // front.
                    if (!txt.StartsWith("<?xml")) txt = "<?xml version=\"1.0\"?>" + txt;
                }
                // unserialize it from xml
                PARAMETERS _prfDefault = RelPrvContent.ContentFromString(txt);
                return _prfDefault;

            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                return null;
            }
        }
        /// <summary>
        /// Serializes PARAMETERS as XML into filename, declaring the prefixes hwc and corr bound to
        /// namespaces of the same names. FileMode.Create creates the file, or empties an existing
        /// one, before serialization starts. A serialization error is logged and returns false; an
        /// error while opening the file is not caught here.
        /// </summary>
        public static bool SaveToFile(string filename, PARAMETERS content)
        {
            XmlSerializerNamespaces nss = new XmlSerializerNamespaces();
            nss.Add("hwc", "hwc");
            nss.Add("corr", "corr");
            XmlSerializer s = new XmlSerializer(typeof(PARAMETERS));
            Stream fs = new FileStream(filename, FileMode.Create);
            try
            {
                s.Serialize(fs, content, nss);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                fs.Close();
                return false;
            }
            fs.Close();
            return true;
        }
    }

}
