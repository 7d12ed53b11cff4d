/*
 * Merges correction data and hardware settings from a correction file into a scanner parameter
 * record of type PARAMETERS, and adds history entries to that record for the merge operations.
 * Public entry points first build or pass history items to UpdateHistory, then hand the payload to
 * an updater for each group. Correction groups keyed by ";"-separated operation-mode and frequency
 * lists are merged in two steps: the incoming entries' key coverage is cut out of the existing
 * entries (RemoveKeys, using the mode-to-frequency table from GetOpmodes), and what remains is
 * combined with the incoming entries through MergeArr. Other groups and settings are replaced
 * outright or copied field by field between entries with equal keys. Both records are changed in
 * place, and the target record often ends up referencing arrays or objects from the correction
 * side.
 */
using ART_COLLECTIONS;
using melvania.lib.Gen;
using melvania.lib.RelPRVClasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;

namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Every member shown is static and no fields are declared, so each method works only on the
    /// objects passed to it.
    /// </summary>
    public class ZENDENIXMerge
    {

        /// <summary>
        /// Adds the correction file's own Operations to the history, stamped with oper, and then
        /// merges its correction groups. The history is written first, so if the group merge
        /// throws, the history change is already on the record.
        /// </summary>
        public static void Merge(PARAMETERS Zendenix, ZENDENIX_CORRECTIONS CorFile, string oper)
        {
            // UpdateHistory returns the record's history unchanged when CorFile.Operations is null
            // or empty. ScannerId is used only when the record has no history object yet.
            Zendenix.History = UpdateHistory(Zendenix.History, CorFile.Operations, oper, Zendenix.ScannerIdentification.ScannerId);
            Merge(Zendenix, CorFile);
        }

        /// <summary>
        /// Merges every correction group of CorFile into the record's Corrections without touching
        /// the history. CorFile.Corrections and Zendenix.OperationModes are dereferenced without
        /// checks, so both must be non-null.
        /// </summary>
        public static void Merge(PARAMETERS Zendenix, ZENDENIX_CORRECTIONS CorFile)
        {
            // A missing correction block in the record is started fresh. Zendenix.Corrections is
            // assigned at the end so that the result is stored in either case.
            Corrections R = Zendenix.Corrections;
            if (R == null) R = new Corrections();
            Corrections C = CorFile.Corrections;
            // The mode table is built once from the record's own modes and frequencies and is
            // shared by every keyed update below. Keys naming a mode the record does not define
            // therefore count as covering no frequencies.
            Hashtable opmodes = GetOpmodes(Zendenix.OperationModes);
            // Each keyed updater returns the record's array unchanged when the correction has
            // nothing for that group, so groups absent from the correction leave the record
            // untouched.
            R.CMarkerDataGroup = UpdateMarkers(R.CMarkerDataGroup, C.CMarkerDataGroup, opmodes);
            R.CPhaseInfoGroup = UpdateZPhases(R.CPhaseInfoGroup, C.CPhaseInfoGroup, opmodes);
            R.COptXTalkGroup = UpdateOptXTalk(R.COptXTalkGroup, C.COptXTalkGroup, opmodes);
            R.CDistAmplGroup = UpdateDistAmpl(R.CDistAmplGroup, C.CDistAmplGroup, opmodes);
            R.CDistDistGroup = UpdateDistDist(R.CDistDistGroup, C.CDistDistGroup, opmodes);
            // Spherical deflection is not keyed by mode: a non-empty correction array replaces the
            // record's array as a whole.
            R.SphericalDeflectionSystemGroup = UpdateSphDeflection(R.SphericalDeflectionSystemGroup, C.SphericalDeflectionSystemGroup);
            R.CLTempBoardGroup = UpdateTempBoard(R.CLTempBoardGroup, C.CLTempBoardGroup, opmodes);
            R.CLTempLaserGroup = UpdateTempLaser(R.CLTempLaserGroup, C.CLTempLaserGroup, opmodes);
            R.CLTempReceiverGroup = UpdateTempReceiver(R.CLTempReceiverGroup, C.CLTempReceiverGroup, opmodes);
            // These four groups are taken from the correction by reference when present. No
            // per-key merge is done, and a null in the correction keeps the record's value.
            if (C.AmpCorrectionGroup != null) R.AmpCorrectionGroup = C.AmpCorrectionGroup;
            if (C.TiltSensor != null) R.TiltSensor = C.TiltSensor;
            if (C.DelayInfo != null) R.DelayInfo = C.DelayInfo;
            if (C.CameraSet != null) R.CameraSet = C.CameraSet;
            Zendenix.Corrections = R;
        }

        /// <summary>
        /// Adds one history item for the operator, operation and version, stamped with this
        /// machine's name, and then merges only the correction groups of CorFile.
        /// </summary>
        public static void MergeCorr(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string ver)
        {
            Zendenix.History = UpdateHistory(Zendenix, operatorID, operation, ver);
            MergeCorr(Zendenix, CorFile);
        }

        /// <summary>
        /// Records the history item and then copies module serial numbers and processor IDs and
        /// firmware versions. UpdateSN can throw on a module or processor missing from the record,
        /// and by then the history item has already been added.
        /// </summary>
        public static void MergeSN(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string ver)
        {
            Zendenix.History = UpdateHistory(Zendenix, operatorID, operation, ver);
            UpdateSN(Zendenix, CorFile);
        }


        /// <summary>
        /// Wraps the correction groups of a full parameter file in a ZENDENIX_CORRECTIONS so that
        /// the group merge can be reused. No history is written, because the two-argument Merge
        /// does not touch it.
        /// </summary>
        public static void MergeCorr(PARAMETERS Zendenix, PARAMETERS CorFile)
        {
            ZENDENIX_CORRECTIONS C = new ZENDENIX_CORRECTIONS();
            C.Corrections = CorFile.Corrections;
            Merge(Zendenix, C);
        }

        /// <summary>
        /// Applies each of three parts of a full parameter file: correction groups, frequency
        /// values and hardware settings. Each part is skipped on its own when the correction file
        /// lacks it, so a file that carries only hardware settings still updates them.
        /// </summary>
        public static void MergeAll(PARAMETERS Zendenix, PARAMETERS CorFile, string oper)
        {
            if (CorFile != null && CorFile.Corrections != null)
            {
                ZENDENIX_CORRECTIONS C = new ZENDENIX_CORRECTIONS();
                C.Corrections = CorFile.Corrections;
                Merge(Zendenix, C, oper);
            }

            // The record's OperationModes must be non-null whenever the correction has them.
            // Frequency values are copied only for mode and frequency pairs the record already
            // lists.
            if (CorFile != null && CorFile.OperationModes != null)
                MergeFrequencyGroup(Zendenix.OperationModes.FrequencyGroup, CorFile.OperationModes.FrequencyGroup);
            // MergeHardwareSettings returns without changes when either side's HardwareSettings is
            // null.
            if (CorFile != null)
                MergeHardwareSettings(Zendenix.HardwareSettings, CorFile.HardwareSettings);
        }

        /// <summary>
        /// Replaces the record's distance-amplitude arrays by a fixed rule instead of the
        /// key-cutting merge. The correction's entries lose every item keyed "_HH", the record
        /// keeps only its own items keyed exactly "MQ", and the two sets are united. Cor is changed
        /// as well: its arrays are overwritten with the filtered copies. Both
        /// Corrections.CDistAmplGroup objects must exist.
        /// </summary>
        public static void ApplyCDistAmplGroup(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            CDistAmplType[] l1 = Cor.Corrections.CDistAmplGroup.CDistAmpl;
            if (l1 != null)
            {
                CDistAmplType[] l = l1;
                // The comparison is on the whole key string, so an entry keyed "_HH;MQ" is kept.
                l1 = (from x in l where x.OpModeKey != "_HH" select x).ToArray();
                Cor.Corrections.CDistAmplGroup.CDistAmpl = l1;
            }

            CDistAmplVarType[] varArr = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
            if (varArr != null)
            {
                CDistAmplVarType[] var = varArr;
                varArr = (from x in var where x.OpModeKey != "_HH" select x).ToArray();
                Cor.Corrections.CDistAmplGroup.CDistAmplVar = varArr;
            }

            // Zendenix
            l1 = Zendenix.Corrections.CDistAmplGroup.CDistAmpl;
            if (l1 != null)
            {
                CDistAmplType[] l = l1;
                // Only items whose OpModeKey is exactly "MQ" survive, so an item keyed "HQ;MQ" is
                // dropped. Union removes duplicates by the element type's default equality and
                // puts the record's MQ items first. For example, record items keyed "HQ" and "MQ",
                // with correction items keyed "_HH" and "HQ", become [record MQ item, correction
                // HQ item].
                l1 = (from x in l where x.OpModeKey == "MQ" select x).ToArray();
                if (l1 != null)
                {
                    if (Cor.Corrections.CDistAmplGroup.CDistAmpl != null)
                        Zendenix.Corrections.CDistAmplGroup.CDistAmpl = l1.Union(Cor.Corrections.CDistAmplGroup.CDistAmpl).ToArray();
                    else
                        Zendenix.Corrections.CDistAmplGroup.CDistAmpl = l1;
                }
                else
                    Zendenix.Corrections.CDistAmplGroup.CDistAmpl = Cor.Corrections.CDistAmplGroup.CDistAmpl;
            }
            else
                Zendenix.Corrections.CDistAmplGroup.CDistAmpl = Cor.Corrections.CDistAmplGroup.CDistAmpl;

            // The variance array follows the same rule: the correction's items without "_HH",
            // joined after the record's own items keyed exactly "MQ".
            varArr = Zendenix.Corrections.CDistAmplGroup.CDistAmplVar;
            if (varArr != null)
            {
                CDistAmplVarType[] var = varArr;
                varArr = (from x in var where x.OpModeKey == "MQ" select x).ToArray();
                if (varArr != null)
                {
                    if (Cor.Corrections.CDistAmplGroup.CDistAmplVar != null)
                        Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = varArr.Union(Cor.Corrections.CDistAmplGroup.CDistAmplVar).ToArray();
                    else
                        Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = varArr;
                }
                else
                    Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
            }
            else
                Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
        }

        /// <summary>
        /// Applies the same fixed rule as ApplyCDistAmplGroup to the distance-distance group. Its
        /// variance array also uses CDistAmplVarType. Cor's arrays are overwritten with their
        /// "_HH"-free copies.
        /// </summary>
        public static void ApplyCDistDistGroup(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            CDistDistType[] l1 = Cor.Corrections.CDistDistGroup.CDistDist;
            if (l1 != null)
            {
                CDistDistType[] l = l1;
                l1 = (from x in l where x.OpModeKey != "_HH" select x).ToArray();
                Cor.Corrections.CDistDistGroup.CDistDist = l1;
            }

            CDistAmplVarType[] varArr = Cor.Corrections.CDistDistGroup.CDistDistVar;
            if (varArr != null)
            {
                CDistAmplVarType[] var = varArr;
                varArr = (from x in var where x.OpModeKey != "_HH" select x).ToArray();
                Cor.Corrections.CDistDistGroup.CDistDistVar = varArr;
            }

            // Zendenix
            l1 = Zendenix.Corrections.CDistDistGroup.CDistDist;
            if (l1 != null)
            {
                CDistDistType[] l = l1;
                l1 = (from x in l where x.OpModeKey == "MQ" select x).ToArray();
                if (l1 != null)
                {
                    if (Cor.Corrections.CDistDistGroup.CDistDist != null)
                        Zendenix.Corrections.CDistDistGroup.CDistDist = l1.Union(Cor.Corrections.CDistDistGroup.CDistDist).ToArray();
                    else
                        Zendenix.Corrections.CDistDistGroup.CDistDist = l1;
                }
                else
                    Zendenix.Corrections.CDistDistGroup.CDistDist = Cor.Corrections.CDistDistGroup.CDistDist;
            }
            else
                Zendenix.Corrections.CDistDistGroup.CDistDist = Cor.Corrections.CDistDistGroup.CDistDist;

            varArr = Zendenix.Corrections.CDistDistGroup.CDistDistVar;
            if (varArr != null)
            {
                CDistAmplVarType[] var = varArr;
                varArr = (from x in var where x.OpModeKey == "MQ" select x).ToArray();
                if (varArr != null)
                {
                    if (Cor.Corrections.CDistDistGroup.CDistDistVar != null)
                        Zendenix.Corrections.CDistDistGroup.CDistDistVar = varArr.Union(Cor.Corrections.CDistDistGroup.CDistDistVar).ToArray();
                    else
                        Zendenix.Corrections.CDistDistGroup.CDistDistVar = varArr;
                }
                else
                    Zendenix.Corrections.CDistDistGroup.CDistDistVar = Cor.Corrections.CDistDistGroup.CDistDistVar;
            }
            else
                Zendenix.Corrections.CDistDistGroup.CDistDistVar = Cor.Corrections.CDistDistGroup.CDistDistVar;
        }

        /// <summary>
        /// Gives the record the correction's CBUS settings without the "_HH" entries, after
        /// widening every entry keyed exactly "HQ" to "HQ;MQ". Where only builds a new array, so
        /// the renamed objects are the same ones the correction's original array still holds. When
        /// the correction has no CBUS settings, the record's settings become null.
        /// </summary>
        public static void ApplyCBUS(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            CBUS_ParameterType[] l = Cor.HardwareSettings.CBUS_Settings;
            if (l != null)
            {
                l = (from x in l where x.OpModeKey != "_HH" select x).ToArray();
                // For example, entries keyed "_HH", "HQ" and "MQ" become two entries, keyed
                // "HQ;MQ" and "MQ".
                foreach (CBUS_ParameterType cp in l)
                    if (cp.OpModeKey == "HQ")
                        cp.OpModeKey = "HQ;MQ";
            }
            Zendenix.HardwareSettings.CBUS_Settings = l;
        }

        /// <summary>
        /// Widens "HQ" keys to "HQ;MQ" directly on the correction's HV parameter objects, without
        /// any filtering. The record's parameter array is then replaced by the correction's array
        /// itself, null included. HVCorrectionPC must exist on both sides.
        /// </summary>
        public static void ApplyHVCorrectionPC(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            HVParametersType[] l = Cor.FunctionalConfiguration.HVCorrectionPC.Parameters;
            if (l != null)
            {
                foreach (HVParametersType cp in l)
                    if (cp.OpModeKey == "HQ")
                        cp.OpModeKey = "HQ;MQ";
            }
            Zendenix.FunctionalConfiguration.HVCorrectionPC.Parameters = l;
        }


        /// <summary>
        /// Applies a fixed set of groups from Cor. ruZalneto alone decides whether the amplitude
        /// correction group is copied. CLTempLaserGroup is replaced unconditionally, even with
        /// null.
        /// </summary>
        public static void Merge(PARAMETERS Zendenix, PARAMETERS Cor, bool ruZalneto)
        {
            // Each Apply step leaves Cor changed in place, with filtered arrays and widened keys.
            // A second call with the same Cor therefore sees the already rewritten data.
            ApplyCDistAmplGroup(Zendenix, Cor);
            if (ruZalneto)
                Zendenix.Corrections.AmpCorrectionGroup = Cor.Corrections.AmpCorrectionGroup;
            ApplyCDistDistGroup(Zendenix, Cor);
            Zendenix.Corrections.CLTempLaserGroup = Cor.Corrections.CLTempLaserGroup;
            ApplyHVCorrectionPC(Zendenix, Cor);
            ApplyCBUS(Zendenix, Cor);
        }

        public static void MergeDeflection(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string workplace, string ver)
        {
            // Unlike UpdateHistory(PARAMETERS, ...), which records the machine name, this item
            // records the caller's workplace.
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            // OperationDateTime is local time in the current culture's default format, while
            // UpdateHistory stamps IncludingDateTime in UTC.
            hi.OperationDateTime = DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = workplace;
            hi.SoftwareVersion = ver;
            // The item is passed through UpdateHistory, and the merge below, with operation as the
            // operator, adds no second item because ZENDENIX_CORRECTIONS has no Operations set.
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { hi }, operatorID, Zendenix.ScannerIdentification.ScannerId);
            ZENDENIX_CORRECTIONS C = new ZENDENIX_CORRECTIONS();
            C.Corrections = CorFile.Corrections;
            // This call merges the correction groups. Its oper argument is operation, whereas the
            // history item above was stamped with operatorID.
            Merge(Zendenix, C, operation);
        }

        /// <summary>
        /// Adds a history item and then updates CBUS settings per name and mode through UpdateCBUS.
        /// HardwareSettings must be non-null on both records.
        /// </summary>
        public static void MergeCBUS(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            hi.OperationDateTime = DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            // WorkPlace receives the operation string here, not a workplace or a machine name.
            // MergeHV and MergeLSFTY do the same.
            hi.WorkPlace = operation;
            hi.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { hi }, operatorID, Zendenix.ScannerIdentification.ScannerId);
            UpdateCBUS(Zendenix.HardwareSettings, Cor.HardwareSettings);
        }
        /// <summary>
        /// Adds a history item and then copies nonzero HV coefficients per mode through UpdateHV.
        /// FunctionalConfiguration must be non-null on both records.
        /// </summary>
        public static void MergeHV(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            hi.OperationDateTime = DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = operation;
            hi.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { hi }, operatorID, Zendenix.ScannerIdentification.ScannerId);
            UpdateHV(Zendenix.FunctionalConfiguration, Cor.FunctionalConfiguration);
        }

        /// <summary>
        /// The history item is added before the checks below, so a correction without CBUS
        /// configuration still leaves a history entry but changes nothing else.
        /// </summary>
        public static void MergeLSFTY(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            hi.OperationDateTime = DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = operation;
            hi.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { hi }, operatorID, Zendenix.ScannerIdentification.ScannerId);
            if (Cor.HardwareConfiguration == null) return;
            if (Cor.HardwareConfiguration.CBUS_Configuration == null || Cor.HardwareConfiguration.CBUS_Configuration.Length < 1) return;
            // Only the first correction module is passed on, and any further modules are ignored.
            UpdateLSFTY(Zendenix.HardwareConfiguration.CBUS_Configuration, Cor.HardwareConfiguration.CBUS_Configuration[0]);
        }

        /// <summary>
        /// Builds a single history item that records the local machine name as the workplace. The
        /// new history is returned and not assigned, so callers must store it in Zendenix.History
        /// themselves.
        /// </summary>
        public static HistoryType UpdateHistory(PARAMETERS Zendenix, string operatorID, string operation, string ver)
        {
            HistoryItemType hi = new HistoryItemType();
            hi.OperationEpisodeID = operation;
            hi.OperationDateTime = DateTime.Now.ToString();
            hi.OperatorID = operatorID;
            hi.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            hi.WorkPlace = System.Environment.MachineName;
            hi.SoftwareVersion = ver;
            return UpdateHistory(Zendenix.History, new HistoryItemType[] { hi }, operatorID, Zendenix.ScannerIdentification.ScannerId);
        }

        /// <summary>
        /// Stamps the incoming items, adds them to the history and advances the history's sequence
        /// number. The items in chist are changed in place.
        /// </summary>
        protected static HistoryType UpdateHistory(HistoryType rhist, HistoryItemType[] chist, string oper, string scid)
        {
            // A null or empty item list returns rhist as it is, which can be null.
            if (chist == null || chist.Length == 0) return rhist;
            if (rhist == null)
            {
                rhist = new HistoryType();
                rhist.ZENDENIXDeviceID = scid;
                // A history created here starts at sequence number 1 and records the given scanner
                // id.
                rhist.ZENDENIXSeqNumber = 1;
            }
            DateTime dtn = DateTime.Now;
            DateTime dt = dtn.ToUniversalTime();
            // Every item of this call gets the same UTC timestamp, formatted by the current
            // culture's short date and long time patterns.
            String rzl = dt.ToShortDateString() + " " + dt.ToLongTimeString();

            // The current sequence number counts only when its Specified flag is set; otherwise
            // counting starts from 1.
            int ii = (rhist.ZENDENIXSeqNumberSpecified) ? rhist.ZENDENIXSeqNumber : 1;
            foreach (HistoryItemType hi in chist)
            {
                hi.IncludingDateTime = rzl;
                hi.IncludingOperatorID = oper;
                // The highest sequence number seen among the items wins, so an item carrying a
                // number higher than the history's pushes the history forward.
                ii = Math.Max(ii, hi.ZENDENIXSeqNumber);
            }
            // The new items are passed to MergeArr ahead of the existing ones.
            rhist.Item = MergeArr<HistoryItemType>.Merge(chist, rhist.Item);
            // For example, a Specified number of 5 with items numbered 3 and 7 gives 8, and the
            // same 5 with items numbered 0 gives 6.
            rhist.ZENDENIXSeqNumber = ii + 1;
            rhist.ZENDENIXSeqNumberSpecified = true;
            return rhist;
        }

        /// <summary>
        /// Добавляем в заголовок файла комментарий, считанный из файла _zendenixFile. 
        /// </summary>
        /// <param name="_zendenixFile">Имя файла из которого берется заголовок</param>
        /// <param name="_zendenixFileNew">Имя обновляемого файла</param>
        public static void AddComments(string _zendenixFile, string _zendenixFileNew, string _com)
        {
            // This marker starts the root element in both files. The first file contributes
            // everything before it, and the second everything from it on.
            string tdel = "<PARA";
            List<string> lres = new List<string>();
            // Splitting on both '\r' and '\n' leaves an empty string between the two characters of
            // each CRLF pair. The check below skips those.
            string[] lns = RelPrvContent.File2XmlString(_zendenixFile).Split('\r', '\n');
            foreach (string sl in lns)
            {
                if (sl == "") continue;
                string tmp = sl;
                bool fnd = false;
                // Cuts each line into chunks that end at '>', so a single line holding a
                // declaration, a comment and the root tag yields separate pieces. For example,
                // '<?xml version="1.0"?><!-- a --><PARAMETERS>' gives two header chunks before the
                // marker chunk.
                while (tmp != null && tmp != "")
                {
                    int pos = tmp.IndexOf(">");
                    string s;
                    if (pos < 0)
                    {
                        s = tmp;
                        tmp = null;
                    }
                    else
                    {
                        s = tmp.Substring(0, pos + 1);
                        tmp = tmp.Substring(pos + 1);
                    }
                    // Collection stops at the first chunk that contains the marker, so the marker
                    // chunk and everything after it in the first file are left out.
                    if (s.IndexOf(tdel) >= 0)
                    {
                        fnd = true;
                        break;
                    }
                    lres.Add(s);
                }
                if (fnd)
                    break;
            }
            StreamReader sr = File.OpenText(_zendenixFileNew);
            String cnt = sr.ReadToEnd();
            sr.Close();
            // The second file must contain the marker; with no match i0 is -1 and Substring below
            // throws ArgumentOutOfRangeException.
            int i0 = cnt.IndexOf(tdel);
            // The writer replaces the second file's content with the old header, the new comment
            // and the second file's text from the marker on.
            StreamWriter sw = new StreamWriter(_zendenixFileNew);
            foreach (string sls in lres)
                sw.WriteLine(sls);
            // The new comment sits after the copied header lines and right before the root
            // element.
            sw.WriteLine("<!--" + _com + "  -->");
            // Anything before the marker in the second file, such as its own declaration or
            // comments, is dropped in favour of the first file's header.
            sw.Write(cnt.Substring(i0));
            sw.Close();
        }

        //===========================================================

        private static CMarkerDataType[] UpdateMarkers(CMarkerDataType[] mrkr, CMarkerDataType[] mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null || mrk.Length == 0) return mrkr;
            // With no existing array the correction array is used as it is, without any key
            // cutting.
            if (mrkr == null) return mrk;

            // Each correction entry cuts its own coverage out of what the previous entries left,
            // so the removals add up over the whole correction array.
            foreach (CMarkerDataType mds in mrk)
            {
                string opc = mds.OpModeKey;
                string frc = mds.FreqTypeKey;
                mrkr = RemoveMarkerKeys(mrkr, opc, frc, opmodes);
            }
            // The remaining existing entries are passed to MergeArr first and the correction
            // entries second.
            return MergeArr<CMarkerDataType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CMarkerDataType[] RemoveMarkerKeys(CMarkerDataType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // When both the mode key and the frequency key are null, the correction entry covers
            // all modes and frequencies, so the whole existing array is discarded.
            if (opc == null && frc == null) return new CMarkerDataType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CMarkerDataType cmdt in mrkr)
            {
                // spkeys holds up to two pairs of mode list and frequency list that the existing
                // entry still covers. An empty result means the entry is fully covered and is
                // dropped.
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Every pair after the first becomes a new entry with the same MarkerData.
                        CMarkerDataType cmt = new CMarkerDataType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.MarkerData = cmdt.MarkerData;
                        ret.Add(cmt);
                    }
                    // The original object is reused for the first pair, and its keys are rewritten
                    // in place.
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CMarkerDataType)) as CMarkerDataType[];
        }

        /// <summary>
        /// Merges phase corrections with the same cut-then-combine steps as UpdateMarkers.
        /// </summary>
        private static CPhaseInfoType[] UpdateZPhases(CPhaseInfoType[] mrkr, CPhaseInfoType[] mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;

            foreach (CPhaseInfoType mds in mrk)
            {
                string opc = mds.OpModeKey;
                string frc = mds.FreqTypeKey;
                mrkr = RemoveZPhaseKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CPhaseInfoType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CPhaseInfoType[] RemoveZPhaseKeys(CPhaseInfoType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // Null mode and frequency keys mean the correction covers everything, so no existing
            // phase entry is kept.
            if (opc == null && frc == null) return new CPhaseInfoType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CPhaseInfoType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Split-off pairs get a new entry carrying the same PhZ value.
                        CPhaseInfoType cmt = new CPhaseInfoType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.PhZ = cmdt.PhZ;
                        ret.Add(cmt);
                    }
                    // The existing object keeps the first remaining pair of keys.
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CPhaseInfoType)) as CPhaseInfoType[];
        }

        //============

        private static DistAmplGroupType UpdateDistAmpl(DistAmplGroupType mrkr, DistAmplGroupType mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null) return mrkr;
            // The correction is ignored only when both its base array and its variance array are
            // null or empty.
            if (mrk.CDistAmpl == null || mrk.CDistAmpl.Length == 0)
                if (mrk.CDistAmplVar == null || mrk.CDistAmplVar.Length == 0) return mrkr;
            // With no existing group the correction's group object is taken whole.
            if (mrkr == null) return mrk;

            CDistAmplType[] ct = mrkr.CDistAmpl;
            CDistAmplVarType[] cv = mrkr.CDistAmplVar;
            // Keys from either correction array are cut out of both existing arrays. A base entry
            // therefore also removes matching variance entries, and a variance entry also removes
            // matching base entries.
            if (mrk.CDistAmpl != null)
                foreach (CDistAmplType mds in mrk.CDistAmpl)
                {
                    string opc = mds.OpModeKey;
                    string frc = mds.FreqTypeKey;
                    if (ct != null) ct = RemoveDistAmplKeys(ct, opc, frc, opmodes);
                    if (cv != null) cv = RemoveDistAmplVarKeys(cv, opc, frc, opmodes);
                }
            if (mrk.CDistAmplVar != null)
                foreach (CDistAmplVarType mds in mrk.CDistAmplVar)
                {
                    string opc = mds.OpModeKey;
                    string frc = mds.FreqTypeKey;
                    if (ct != null) ct = RemoveDistAmplKeys(ct, opc, frc, opmodes);
                    if (cv != null) cv = RemoveDistAmplVarKeys(cv, opc, frc, opmodes);
                }
            // The cut arrays and the correction arrays are combined separately, and the record's
            // existing group object receives the results.
            mrkr.CDistAmpl = MergeArr<CDistAmplType>.Merge(ct, mrk.CDistAmpl);
            mrkr.CDistAmplVar = MergeArr<CDistAmplVarType>.Merge(cv, mrk.CDistAmplVar);
            return mrkr;
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CDistAmplType[] RemoveDistAmplKeys(CDistAmplType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // Null keys on both sides mean full coverage and return an empty array.
            if (opc == null && frc == null) return new CDistAmplType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CDistAmplType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Split-off pairs copy ACorrStep and Text from the entry they came from.
                        CDistAmplType cmt = new CDistAmplType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.ACorrStep = cmdt.ACorrStep;
                        cmt.Text = cmdt.Text;
                        ret.Add(cmt);
                    }
                    // The existing object is reused with the first remaining pair of keys.
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CDistAmplType)) as CDistAmplType[];
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CDistAmplVarType[] RemoveDistAmplVarKeys(CDistAmplVarType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // Serves the variance arrays of both the distance-amplitude and the distance-distance
            // groups, which share this element type.
            if (opc == null && frc == null) return new CDistAmplVarType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CDistAmplVarType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Only Text is carried over to split-off entries.
                        CDistAmplVarType cmt = new CDistAmplVarType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.Text = cmdt.Text;
                        ret.Add(cmt);
                    }
                    // The existing variance object keeps the first remaining pair of keys.
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CDistAmplVarType)) as CDistAmplVarType[];
        }

        //=============

        private static DistDistGroupType UpdateDistDist(DistDistGroupType mrkr, DistDistGroupType mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null) return mrkr;
            // As in UpdateDistAmpl, the correction is ignored only when both of its arrays are
            // null or empty.
            if (mrk.CDistDist == null || mrk.CDistDist.Length == 0)
                if (mrk.CDistDistVar == null || mrk.CDistDistVar.Length == 0) return mrkr;
            if (mrkr == null) return mrk;

            // The variance array here is of CDistAmplVarType, so RemoveDistAmplVarKeys is reused
            // for it.
            CDistDistType[] ct = mrkr.CDistDist;
            CDistAmplVarType[] cv = mrkr.CDistDistVar;
            if (mrk.CDistDist != null)
                foreach (CDistDistType mds in mrk.CDistDist)
                {
                    string opc = mds.OpModeKey;
                    string frc = mds.FreqTypeKey;
                    if (ct != null) ct = RemoveDistDistKeys(ct, opc, frc, opmodes);
                    if (cv != null) cv = RemoveDistAmplVarKeys(cv, opc, frc, opmodes);
                }
            if (mrk.CDistDistVar != null)
                foreach (CDistAmplVarType mds in mrk.CDistDistVar)
                {
                    string opc = mds.OpModeKey;
                    string frc = mds.FreqTypeKey;
                    if (ct != null) ct = RemoveDistDistKeys(ct, opc, frc, opmodes);
                    if (cv != null) cv = RemoveDistAmplVarKeys(cv, opc, frc, opmodes);
                }
            // Each array is combined separately, and the record's group object receives the
            // results.
            mrkr.CDistDist = MergeArr<CDistDistType>.Merge(ct, mrk.CDistDist);
            mrkr.CDistDistVar = MergeArr<CDistAmplVarType>.Merge(cv, mrk.CDistDistVar);
            return mrkr;
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CDistDistType[] RemoveDistDistKeys(CDistDistType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // A fully unkeyed correction entry removes every existing distance-distance entry.
            if (opc == null && frc == null) return new CDistDistType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CDistDistType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Split-off pairs copy DCorrStart, DCorrStep and Text.
                        CDistDistType cmt = new CDistDistType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.DCorrStart = cmdt.DCorrStart;
                        cmt.DCorrStep = cmdt.DCorrStep;
                        cmt.Text = cmdt.Text;
                        ret.Add(cmt);
                    }
                    // The existing object keeps the first remaining pair.
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CDistDistType)) as CDistDistType[];
        }

        //===============================================================

        private static COptXTalkType[] UpdateOptXTalk(COptXTalkType[] mrkr, COptXTalkType[] mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null || mrk.Length == 0) return mrkr;
            // Merges optical crosstalk corrections with the same cut-then-combine steps.
            if (mrkr == null) return mrk;

            foreach (COptXTalkType mds in mrk)
            {
                string opc = mds.OpModeKey;
                string frc = mds.FreqTypeKey;
                mrkr = RemoveOptXTKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<COptXTalkType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static COptXTalkType[] RemoveOptXTKeys(COptXTalkType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // Null keys on both sides clear the existing crosstalk array.
            if (opc == null && frc == null) return new COptXTalkType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (COptXTalkType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Split-off pairs copy all four crosstalk values.
                        COptXTalkType cmt = new COptXTalkType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.BackXTX = cmdt.BackXTX;
                        cmt.BackXTY = cmdt.BackXTY;
                        cmt.OptXTX = cmdt.OptXTX;
                        cmt.OptXTY = cmdt.OptXTY;
                        ret.Add(cmt);
                    }
                    // The original crosstalk object keeps the first remaining pair.
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(COptXTalkType)) as COptXTalkType[];
        }

        //========================================================

        private static SphericalDeflectionSystemType[] UpdateSphDeflection(SphericalDeflectionSystemType[] rdefl, SphericalDeflectionSystemType[] cdefl)
        {
            // No key matching is done: any non-empty correction array replaces the record's
            // deflection array completely.
            if (cdefl == null || cdefl.Length == 0) return rdefl;
            return cdefl;
        }

        //=========================================================

        private static CLTempLaserType[] UpdateTempLaser(CLTempLaserType[] mrkr, CLTempLaserType[] mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null || mrk.Length == 0) return mrkr;
            // Laser temperature corrections use the same cut-then-combine steps.
            if (mrkr == null) return mrk;

            foreach (CLTempLaserType mds in mrk)
            {
                string opc = mds.OpModeKey;
                string frc = mds.FreqTypeKey;
                mrkr = RemoveTempLaserKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempLaserType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CLTempLaserType[] RemoveTempLaserKeys(CLTempLaserType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // Null keys on both sides remove all existing laser temperature entries.
            if (opc == null && frc == null) return new CLTempLaserType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CLTempLaserType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Split-off pairs copy LTempLaser.
                        CLTempLaserType cmt = new CLTempLaserType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.LTempLaser = cmdt.LTempLaser;
                        ret.Add(cmt);
                    }
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CLTempLaserType)) as CLTempLaserType[];
        }

        /// <summary>
        /// Board temperature corrections use the same cut-then-combine steps.
        /// </summary>
        private static CLTempBoardType[] UpdateTempBoard(CLTempBoardType[] mrkr, CLTempBoardType[] mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;

            foreach (CLTempBoardType mds in mrk)
            {
                string opc = mds.OpModeKey;
                string frc = mds.FreqTypeKey;
                mrkr = RemoveTempBoardKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempBoardType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CLTempBoardType[] RemoveTempBoardKeys(CLTempBoardType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // Null keys on both sides remove all existing board temperature entries.
            if (opc == null && frc == null) return new CLTempBoardType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CLTempBoardType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Split-off pairs copy LTempBoard.
                        CLTempBoardType cmt = new CLTempBoardType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.LTempBoard = cmdt.LTempBoard;
                        ret.Add(cmt);
                    }
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CLTempBoardType)) as CLTempBoardType[];
        }

        /// <summary>
        /// Receiver temperature corrections use the same cut-then-combine steps.
        /// </summary>
        private static CLTempReceiverType[] UpdateTempReceiver(CLTempReceiverType[] mrkr, CLTempReceiverType[] mrk, Hashtable opmodes)
        {
            // mrk - части CMarkerDataGroup
            if (mrk == null || mrk.Length == 0) return mrkr;
            if (mrkr == null) return mrk;

            foreach (CLTempReceiverType mds in mrk)
            {
                string opc = mds.OpModeKey;
                string frc = mds.FreqTypeKey;
                mrkr = RemoveTempReceiverKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempReceiverType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Удаляет из массива mrkr описание из mrk (CMarkerDataGroup) по совпадению ключей режима
        /// </summary>
        /// <param name="mrkr"></param>
        /// <param name="mrk"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static CLTempReceiverType[] RemoveTempReceiverKeys(CLTempReceiverType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // Null keys on both sides remove all existing receiver temperature entries.
            if (opc == null && frc == null) return new CLTempReceiverType[0];
            ArrayList ret = new ArrayList();
            // Цикл по существующим режимам файла ZENDENIX
            foreach (CLTempReceiverType cmdt in mrkr)
            {
                string[] spkeys = RemoveKeys(cmdt.OpModeKey, cmdt.FreqTypeKey, opc, frc, opmodes);
                if (spkeys.Length > 0)
                {
                    // Есть компоненты... Перебор
                    for (int i = 2; i < spkeys.Length; i += 2)
                    {
                        // Split-off pairs copy LTempReceiver.
                        CLTempReceiverType cmt = new CLTempReceiverType();
                        cmt.FreqTypeKey = spkeys[i + 1];
                        cmt.OpModeKey = spkeys[i];
                        cmt.LTempReceiver = cmdt.LTempReceiver;
                        ret.Add(cmt);
                    }
                    cmdt.OpModeKey = spkeys[0];
                    cmdt.FreqTypeKey = spkeys[1];
                    ret.Add(cmdt);
                }
            }
            return ret.ToArray(typeof(CLTempReceiverType)) as CLTempReceiverType[];
        }


        //=============================================
        public static void UpdateSN(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // Прошивки
            if (Cor.HardwareConfiguration == null || Cor.HardwareConfiguration.CBUS_Configuration.Length == 0) return;

            // A record without hardware configuration takes the correction's configuration object
            // as a whole.
            if (Zendenix.HardwareConfiguration == null)
            {
                Zendenix.HardwareConfiguration = Cor.HardwareConfiguration;
                return;
            }

            // A record with an empty module array takes the correction's module array.
            if (Zendenix.HardwareConfiguration.CBUS_Configuration.Length == 0)
            {
                Zendenix.HardwareConfiguration.CBUS_Configuration = Cor.HardwareConfiguration.CBUS_Configuration;
                return;
            }

            foreach (CBUSModuleType cbm in Cor.HardwareConfiguration.CBUS_Configuration)
            {
                // Modules are paired by MODULE_ID. The first match in the record is updated.
                CBUSModuleType mod = Zendenix.HardwareConfiguration.CBUS_Configuration.Where(m => m.MODULE_ID == cbm.MODULE_ID).FirstOrDefault();

                // Throws on the first correction module the record does not have. Modules handled
                // earlier in the loop are already updated by then.
                if (mod == null) throw new Exception("Missing module in ZENDENIX, module_id: " + cbm.MODULE_ID);
                // Only values marked as specified are copied, so an unspecified serial number
                // keeps the record's value.
                if (cbm.MODULE_SNSpecified)
                {
                    mod.MODULE_SN = cbm.MODULE_SN;
                    mod.MODULE_SNSpecified = true;
                }


                // Reflection lists the public instance properties of the record module's processor
                // container. Those of a CBUSStationType kind are then read from both modules, so
                // both Processors objects must be of that same type.
                PropertyInfo[] pProc = mod.Processors.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty);
                PropertyInfo[] pProc1 = pProc.Where(pi => typeof(CBUSStationType).IsAssignableFrom(pi.PropertyType)).ToArray();
                foreach (PropertyInfo pi in pProc1)
                {
                    CBUSStationType csource = pi.GetValue(cbm.Processors, null) as CBUSStationType;
                    // A processor that is absent in the correction is skipped.
                    if (csource == null) continue;

                    CBUSStationType dest = pi.GetValue(mod.Processors, null) as CBUSStationType;
                    // A processor present in the correction but absent in the record throws,
                    // naming the property.
                    if (dest == null) throw new Exception("Missing processor in ZENDENIX, name: " + pi.Name);

                    // CBUS_ID and FIRMWARE_VER are each copied only when the correction marks them
                    // as specified.
                    if (csource.CBUS_IDSpecified)
                    {
                        dest.CBUS_IDSpecified = true;
                        dest.CBUS_ID = csource.CBUS_ID;
                    }

                    if (csource.FIRMWARE_VERSpecified)
                    {
                        dest.FIRMWARE_VERSpecified = true;
                        dest.FIRMWARE_VER = csource.FIRMWARE_VER;
                    }
                }
            }

        }

        //---------------------  CBUS Update

        static bool EqOpMode(string _inZendenix, string _inCor)
        {
            // True when _inCor is one of the ";"-separated modes in _inZendenix.
            string[] rkeys = _inZendenix.Split(';');
            // Elements are compared whole, so "HQ;MQ" contains "MQ" but not "M".
            return (Array.IndexOf(rkeys, _inCor) >= 0);
        }

        /// <summary>
        /// Splits record entries whose name appears in pars and whose key lists several modes,
        /// making one clone per mode. For example, {Name "P1", OpModeKey "HQ;MQ"} becomes two
        /// entries keyed "HQ" and "MQ". All other entries are kept as the same objects.
        /// </summary>
        static CBUS_ParameterType[] ExplodeCBUS(CBUS_ParameterType[] s, string[] pars)
        {
            List<CBUS_ParameterType> ret = new List<CBUS_ParameterType>();
            foreach (CBUS_ParameterType cbp in s)
            {
                if (Array.IndexOf(pars, cbp.Name) >= 0 && cbp.OpModeKey.IndexOf(';') >= 0)
                {
                    foreach (string opc in cbp.OpModeKey.Split(';'))
                    {
                        CBUS_ParameterType cb = CloneCBUS(cbp);
                        cb.OpModeKey = opc;
                        ret.Add(cb);
                    }
                }
                else
                    ret.Add(cbp);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Builds a new object and copies only the fields assigned below into it.
        /// </summary>
        static CBUS_ParameterType CloneCBUS(CBUS_ParameterType p)
        {
            CBUS_ParameterType ret = new CBUS_ParameterType();
            ret.A = p.A;
            ret.ASpecified = p.ASpecified;
            ret.Auto = p.Auto;
            ret.B = p.B;
            ret.BSpecified = p.BSpecified;
            ret.HasAutoMode = p.HasAutoMode;
            ret.Name = p.Name;
            ret.OpModeKey = p.OpModeKey;
            ret.T0 = p.T0;
            ret.T0Specified = p.T0Specified;
            ret.TCorrEnabled = p.TCorrEnabled;
            ret.TCorrEnabledSpecified = p.TCorrEnabledSpecified;
            ret.V0 = p.V0;
            ret.V0Specified = p.V0Specified;
            ret.Value = p.Value;
            return ret;
        }

        public static void UpdateCBUS(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            // Без этой проверки очищаются установки при повторном применении pao файла
            if (Cor.CBUS_Settings == null || Cor.CBUS_Settings.Length == 0)
                return;
            // A record without CBUS settings takes the correction's array as it is.
            if (Zendenix.CBUS_Settings == null || Zendenix.CBUS_Settings.Length == 0)
            {
                Zendenix.CBUS_Settings = Cor.CBUS_Settings;
                return;
            }
            // Only names that occur in the correction are split per mode. Entries with other names
            // keep their combined keys.
            string[] daram = Cor.CBUS_Settings.Select(x => x.Name).Distinct().ToArray();
            CBUS_ParameterType[] rcbus = ExplodeCBUS(Zendenix.CBUS_Settings, daram);

            // Цикл по корректирующему файлу
            foreach (CBUS_ParameterType rcb in rcbus)
                foreach (CBUS_ParameterType ccb in Cor.CBUS_Settings)
                {
                    // Keys are compared as whole strings. After the split step, record entries
                    // with a correction's names hold single modes, so only single-mode correction
                    // entries can match them.
                    if (rcb.Name == ccb.Name && rcb.OpModeKey == ccb.OpModeKey)
                    {
                        // Each coefficient is copied only when the correction marks it as
                        // specified. For example, a correction entry {Name "P1", OpModeKey "MQ", A
                        // specified} changes only A on the MQ clone and leaves the HQ clone as it
                        // was.
                        if (ccb.ASpecified)
                        {
                            rcb.A = ccb.A;
                            rcb.ASpecified = true;
                        }
                        if (ccb.BSpecified)
                        {
                            rcb.B = ccb.B;
                            rcb.BSpecified = true;
                        }
                        if (ccb.T0Specified)
                        {
                            rcb.T0 = ccb.T0;
                            rcb.T0Specified = true;
                        }
                        if (ccb.TCorrEnabledSpecified)
                        {
                            rcb.TCorrEnabled = ccb.TCorrEnabled;
                            rcb.TCorrEnabledSpecified = true;
                        }
                        if (ccb.V0Specified)
                        {
                            rcb.V0 = ccb.V0;
                            rcb.V0Specified = true;
                        }
                        // Value is copied on every match, whether or not it is marked.
                        rcb.Value = ccb.Value;
                    }
                }
            // The split array replaces the record's settings. Correction entries with no matching
            // name and mode are not added.
            Zendenix.CBUS_Settings = rcbus;
        }

        //----------------------  HV Update

        public static void UpdateHV(FunctionalConfiguration Zendenix, FunctionalConfiguration Cor)
        {
            // Без этой проверки очищаются установки при повторном применении pao файла
            if (Cor.HVCorrectionPC == null || Cor.HVCorrectionPC.Parameters == null || Cor.HVCorrectionPC.Parameters.Length == 0)
                return;
            // A record without HVCorrectionPC takes the correction's object as a whole.
            if (Zendenix.HVCorrectionPC == null)
            {
                Zendenix.HVCorrectionPC = Cor.HVCorrectionPC;
                return;
            }
            // A record with no HV parameters takes the correction's parameter array.
            if (Zendenix.HVCorrectionPC.Parameters == null || Zendenix.HVCorrectionPC.Parameters.Length == 0)
            {
                Zendenix.HVCorrectionPC.Parameters = Cor.HVCorrectionPC.Parameters; return;
            }
            // Цикл по корректирующему файлу
            foreach (HVParametersType rcb in Zendenix.HVCorrectionPC.Parameters)
                foreach (HVParametersType ccb in Cor.HVCorrectionPC.Parameters)
                {
                    // Every record entry with the same OpModeKey as a correction entry is updated,
                    // and keys are compared as whole strings.
                    if (rcb.OpModeKey == ccb.OpModeKey)
                    {
                        // A coefficient of exactly 0.0 in the correction leaves the record's
                        // value, so this path cannot write a zero.
                        if (ccb.HV_A != 0.0)
                            rcb.HV_A = ccb.HV_A;
                        if (ccb.HV_B != 0.0)
                            rcb.HV_B = ccb.HV_B;
                        if (ccb.HV_T0 != 0.0)
                            rcb.HV_T0 = ccb.HV_T0;
                        if (ccb.HV_V0 != 0.0)
                            rcb.HV_V0 = ccb.HV_V0;
                    }
                }
        }

        //----------------------  LSFTY Update

        public static void UpdateLSFTY(CBUSModuleType[] Zendenix, CBUSModuleType Cor)
        {
            // Only the first record module whose NAME equals the correction module's NAME is
            // considered.
            foreach (CBUSModuleType mt in Zendenix)
                if (mt.NAME == Cor.NAME)
                {
                    LSFTYType lt = mt.Processors.LSFTY;
                    // Within that module, only the first ADC10 parameter on channel 8 is changed.
                    foreach (ADC10_ParametersType ap in lt.ADC10_Parameters)
                        if (ap.Channel == 8)
                        {
                            // A and B come from the correction's first ADC10 parameter, whatever
                            // its channel.
                            ap.A = Cor.Processors.LSFTY.ADC10_Parameters[0].A;
                            ap.B = Cor.Processors.LSFTY.ADC10_Parameters[0].B;
                            return;
                        }
                    // When the named module has no channel 8 entry, the method ends without any
                    // change.
                    break;
                }

        }

        // ========================= TestMergeCBUS =================================

        public static void Test()
        {
            // Loads a record through the first loading path and a correction file as plain text
            // from fixed paths. It then applies MergeCBUS with a fixed operator, operation and
            // version and saves the result to a third fixed path.
            PARAMETERS Zendenix = LoadFromFile("d:\\RalvivikFactory\\RalvivikFactory\\OP_CBUS_Q_P_Tuning\\Scanner.zendenix", true);
            PARAMETERS Cor = LoadFromFile("d:\\RalvivikFactory\\RalvivikFactory\\OP_CBUS_Q_P_Tuning\\CBUS_Q_P.cor", false);
            MergeCBUS(Zendenix, Cor, "operator1", "Q_P", "1.1");
            SaveToFile("d:\\RalvivikFactory\\RalvivikFactory\\OP_CBUS_Q_P_Tuning\\ScannerCBUS.zendenix", Zendenix);
        }

        //---------------------- MergeFrequencyGroup

        public static void MergeFrequencyGroup(FrequencyGroupType Zendenix, FrequencyGroupType Cor)
        {
            // Без этой проверки очищаются установки при повторном применении pao файла
            if (Cor.Frequency == null || Cor.Frequency.Length == 0)
                return;
            // A record without frequencies takes the correction's array as it is.
            if (Zendenix.Frequency == null || Zendenix.Frequency.Length == 0)
            {
                Zendenix.Frequency = Cor.Frequency; 
                return;
            }
            // Цикл по корректирующему файлу
            foreach (FrequencyType rcb in Cor.Frequency)
                foreach (FrequencyType ccb in Zendenix.Frequency)
                {
                    // For each correction frequency, Value is copied into every record frequency
                    // with the same mode and frequency keys, compared as whole strings. Correction
                    // frequencies with no match are not added.
                    if (ccb.OpModeKey == rcb.OpModeKey && ccb.FreqTypeKey == rcb.FreqTypeKey)
                        ccb.Value = rcb.Value;
                }
        }

        //------------------

        public static void MergeCommonParameters(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            // A record without common parameters takes the correction's array, which may be null.
            if (Zendenix.CommonParameters == null)
            {
                Zendenix.CommonParameters = Cor.CommonParameters; return;
            }
            if (Cor.CommonParameters != null)
            {
                foreach (CommonParametersType zendenix in Zendenix.CommonParameters)
                {
                    foreach (CommonParametersType cor in Cor.CommonParameters)
                    {
                        // Each record entry takes RefDividerA, FSyntDivider and WindowLength from
                        // the first correction entry with the same OpModeKey.
                        if (zendenix.OpModeKey == cor.OpModeKey)
                        {
                            zendenix.RefDividerA = cor.RefDividerA;
                            zendenix.FSyntDivider = cor.FSyntDivider;
                            zendenix.WindowLength = cor.WindowLength;
                            break;
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Pairs converter devices by ID and then their parameters by OpModeKey, copying Active,
        /// ADC0, ADC1, FreqTypeKey and NPeriods. A record without converter devices takes the
        /// correction's array as it is.
        /// </summary>
        public static void MergeConvDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.ConvDevice == null)
            {
                Zendenix.ConvDevice = Cor.ConvDevice; return;
            }
            if (Cor.ConvDevice != null)
            {
                foreach (ConvDeviceType zendenix in Zendenix.ConvDevice)
                {
                    foreach (ConvDeviceType cor in Cor.ConvDevice)
                    {
                        if (zendenix.ID == cor.ID)
                        {
                            foreach (ConvDevice_ParametersType rpp in zendenix.ConvDevice_Parameters)
                            {
                                foreach (ConvDevice_ParametersType cop in cor.ConvDevice_Parameters)
                                {
                                    // The first correction parameter with the same OpModeKey wins,
                                    // and FreqTypeKey is overwritten along with the values.
                                    if (rpp.OpModeKey == cop.OpModeKey)
                                    {
                                        rpp.Active = cop.Active;
                                        rpp.ADC0 = cop.ADC0;
                                        rpp.ADC1 = cop.ADC1;
                                        rpp.FreqTypeKey = cop.FreqTypeKey;
                                        rpp.NPeriods = cop.NPeriods;
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Pairs HF devices by both RoleH and RoleS and then their parameters by OpModeKey. A
        /// record without HF devices takes the correction's array as it is.
        /// </summary>
        public static void MergeHFDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.HFDevice == null)
            {
                Zendenix.HFDevice = Cor.HFDevice; return;
            }
            if (Cor.HFDevice != null)
            {
                foreach (HFDeviceType zendenix in Zendenix.HFDevice)
                {
                    foreach (HFDeviceType cor in Cor.HFDevice)
                    {
                        if (zendenix.RoleH == cor.RoleH && zendenix.RoleS == cor.RoleS)
                        {
                            foreach (HFDevice_ParametersType rpp in zendenix.HFDevice_Parameters)
                            {
                                foreach (HFDevice_ParametersType cop in cor.HFDevice_Parameters)
                                {
                                    // The first matching correction parameter sets Active, DivK,
                                    // FreqTypeKey and both multipliers.
                                    if (rpp.OpModeKey == cop.OpModeKey)
                                    {
                                        rpp.Active = cop.Active;
                                        rpp.DivK = cop.DivK;
                                        rpp.FreqTypeKey = cop.FreqTypeKey;
                                        rpp.MultiplierH = cop.MultiplierH;
                                        rpp.MultiplierS = cop.MultiplierS;
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// LF devices are not paired by any key. The parameters of each record device are compared
        /// with those of every correction device in turn, so with several correction devices the
        /// last one holding a matching OpModeKey sets the values.
        /// </summary>
        public static void MergeLFDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {          
            if (Zendenix.LFDevice == null)
            {
                Zendenix.LFDevice = Cor.LFDevice; 
                return;
            }
            if (Cor.LFDevice != null)
            {
                foreach (LFDeviceType zendenix in Zendenix.LFDevice)
                {
                    foreach (LFDeviceType cor in Cor.LFDevice)
                    {                       
                        // Record devices without LF parameters are skipped.
                        if (zendenix.LFDevice_Parameters != null)
                        {
                            foreach (LFDevice_ParametersType rpp in zendenix.LFDevice_Parameters)
                            {
                                foreach (LFDevice_ParametersType cop in cor.LFDevice_Parameters)
                                {
                                    if (rpp.OpModeKey == cop.OpModeKey)
                                    {
                                        // Only RefDividerB and FreqTypeKey are taken from the
                                        // matching parameter.
                                        rpp.RefDividerB = cop.RefDividerB;
                                        rpp.FreqTypeKey = cop.FreqTypeKey;
                                        break;
                                    }
                                }

                            }
                        }
                    }             
                }
            }
        }

        /// <summary>
        /// As with LF devices, no device-level key is checked. Each record device's parameters are
        /// compared with every correction device's parameters by OpModeKey, and the last correction
        /// device with a match sets the values.
        /// </summary>
        public static void MergeBitGenDeviceBR18(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.BitGenDeviceBR18 == null)
            {
                Zendenix.BitGenDeviceBR18 = Cor.BitGenDeviceBR18; return;
            }
            if (Cor.BitGenDeviceBR18 != null)
            {
                foreach (BitGenDeviceBR18Type zendenix in Zendenix.BitGenDeviceBR18)
                {
                    foreach (BitGenDeviceBR18Type cor in Cor.BitGenDeviceBR18)
                    {                        
                        foreach (BitGenDeviceBR18_ParametersType rpp in zendenix.BitGenDeviceBR18_Parameters)
                        {
                            foreach (BitGenDeviceBR18_ParametersType cop in cor.BitGenDeviceBR18_Parameters)
                            {
                                if (rpp.OpModeKey == cop.OpModeKey)
                                {
                                    // Copies all six generator fields from the matching correction
                                    // parameter.
                                    rpp.Coeffs = cop.Coeffs;                                  
                                    rpp.GenType = cop.GenType;
                                    rpp.LSequence = cop.LSequence;
                                    rpp.NPeriods = cop.NPeriods;
                                    rpp.RateCoeff = cop.RateCoeff;
                                    rpp.Sequence = cop.Sequence;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the five device-group merges in a fixed order. CBUS settings are not touched here;
        /// UpdateCBUS handles them.
        /// </summary>
        public static void MergeHardwareSettings(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Cor == null || Zendenix==null)
                return;
            MergeCommonParameters(Zendenix, Cor);
            MergeConvDevice(Zendenix, Cor);
            MergeHFDevice(Zendenix, Cor);
            MergeLFDevice(Zendenix, Cor);
            MergeBitGenDeviceBR18(Zendenix, Cor);
        }

        // ------------ Вспомогательные методы

        /// <summary>
        /// Формирует хэш-таблицу режимов, вход: имя режима - содержит список кодов частот
        /// </summary>
        /// <param name="Zendenix"></param>
        /// <returns></returns>
        private static Hashtable GetOpmodes(OperationModesType Zendenix)
        {
            // Maps each operation mode to the list of frequency keys whose ";"-separated OpModeKey
            // names that mode. For example, frequencies {"HQ;MQ", "F1"} and {"HQ", "F2"} give HQ →
            // [F1, F2] and MQ → [F1].
            Hashtable ret = new Hashtable();
            foreach (OpModeType cdp in Zendenix.OpModes)
            {
                string rzm = cdp.OpModeKey;
                ArrayList al = new ArrayList();
                foreach (FrequencyType ft in Zendenix.FrequencyGroup.Frequency)
                {
                    string[] keys = ft.OpModeKey.Split(';');
                    if (Array.IndexOf(keys, rzm) >= 0)
                        al.Add(ft.FreqTypeKey);
                }
                // Hashtable.Add throws ArgumentException when the same mode key appears twice in
                // OpModes.
                ret.Add(rzm, al);
            }
            return ret;
        }

        /// <summary>
        /// Определяет какие режимы и частоты удалять
        /// </summary>
        /// <param name="opkey"></param>
        /// <param name="frkey"></param>
        /// <param name="opc"></param>
        /// <param name="frc"></param>
        /// <param name="opmodes"></param>
        /// <returns></returns>
        private static string[] RemoveKeys(string opkey, string frkey, string opc, string frc, Hashtable opmodes)
        {
            // Returns up to two pairs of mode list and frequency list that an existing entry
            // (opkey, frkey) still covers after the correction keys (opc, frc) are taken out. The
            // pairs are laid out flat as [modes, freqs, modes, freqs].
            ArrayList ret = new ArrayList();
            string[] frkeys;
            // Формирование кодов удаляемых частот из кодов режимов
            if (frkey == null)
            {
                // A null frequency key on the existing entry stands for all frequencies known to
                // the mode table.
                ArrayList al = new ArrayList();
                foreach (ArrayList item in opmodes.Values)
                    foreach (string fi in item)
                        if (!al.Contains(fi))
                            al.Add(fi);
                frkeys = (string[])al.ToArray(typeof(string));
            }
            else
                frkeys = frkey.Split(';');
            string rem;
            // frint receives the existing frequencies not named by the correction. A null frc
            // counts as naming all of them, which makes frint empty.
            string frint = SubtractArr(frkeys, frc, out rem);
            string[] opkeys;
            // A null mode key on the existing entry is expanded to every mode in the table, so an
            // entry kept afterwards carries an explicit mode list.
            if (opkey == null)
            {
                ArrayList al = new ArrayList();
                foreach (string item in opmodes.Keys)
                    al.Add(item);
                opkeys = (string[])al.ToArray(typeof(string));
            }
            else
                opkeys = opkey.Split(';');          
            // opint receives the existing modes the correction does not name, and rem receives
            // those it does name.
            string opint = SubtractArr(opkeys, opc, out rem);
            // First pair: modes the correction does not touch keep the entry's original frequency
            // key, null included.
            if (TestNotEmpty(opmodes, opint, frkey))
            {
                ret.Add(opint);
                ret.Add(frkey);
            }
            // Second pair: modes the correction shares keep only the frequencies it does not name.
            // For example, with HQ and MQ each on F1 and F2, an entry "HQ;MQ"/"F1;F2" cut by
            // "HQ"/"F1" yields ["MQ", "F1;F2", "HQ", "F2"].
            if (TestNotEmpty(opmodes, rem, frint))
            {
                ret.Add(rem);
                ret.Add(frint);
            }            
            return (string[])ret.ToArray(typeof(string));
        }

        
        /// <summary>
        /// Decides whether a mode list and frequency list together still cover any real combination
        /// according to the mode table.
        /// </summary>
        private static bool TestNotEmpty(Hashtable opmodes, string opc, string frc)
        {
            // True если итоговый список оперативных режимов и частот не пуст
            if (opc == "" || frc == "") return false;
            // A null list means all modes or frequencies and counts as covering something. The
            // empty-string check above runs first, so an empty list always means nothing is
            // covered.
            if (opc == null || frc == null) return true;
            string[] opcs = opc.Split(';');
            string[] frcs = frc.Split(';');
            // Returns true as soon as one mode in the list has one of the listed frequencies in
            // the table; modes absent from the table contribute nothing.
            foreach (string op in opcs)
            {
                ArrayList frs = opmodes[op] as ArrayList;
                if (frs != null)
                {
                    string[] frn = (string[])frs.ToArray(typeof(string));
                    if (frn != null)
                    {
                        foreach (string fr in frcs)
                            if (Array.IndexOf(frn, fr) >= 0)
                                return true;
                    }                    
                }
            }
            return false;
        }

        /// <summary>
        /// Splits frkeys against the ";"-separated list frc. The return value joins the keys not in
        /// frc, and frint joins the keys in frc, each with ";" and in their original order. For
        /// example, ["F1", "F2"] against "F1" returns "F2" with frint "F1".
        /// </summary>
        private static string SubtractArr(string[] frkeys, string frc, out string frint)
        {
            // A null frc names no keys to keep apart, so every key goes to frint and the return
            // value is empty.
            string[] frcs = (frc == null) ? null : frc.Split(';');
            string ret = "";
            frint = "";
            foreach (string fr in frkeys)
            {
                if (frc != null && Array.IndexOf(frcs, fr) < 0) // т.е. перед арифметикой данный режим был пуст
                    if (ret == "") ret = fr;
                    else ret = ret + ";" + fr;
                else
                    if (frint == "") frint = fr;
                else frint = frint + ";" + fr;
            }
            return ret;
        }

        /// <summary>
        /// Читает из файла zendenix или cor
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public static PARAMETERS LoadFromFile(string fn, bool qrpr)
        {
            try
            {
                string xml = null;
                // With qrpr set, the file text comes from RelPrvContent.File2XmlString, the same
                // reader AddComments uses.
                if (qrpr) xml = RelPrvContent.File2XmlString(fn);
                else
                {
                    StreamReader sr = File.OpenText(fn);
                    xml = sr.ReadToEnd();
                    sr.Close();
                    // Plain text without an XML declaration gets one prepended before parsing.
                    if (!xml.StartsWith("<?xml"))
                        xml = "<?xml version=\"1.0\"?>" + xml;
                }
                PARAMETERS parameters = RelPrvContent.ContentFromString(xml);
                return parameters;
            }
            catch (Exception e)
            {
                // Any failure in reading or parsing is logged and null is returned, so callers
                // have to check the result.
                LogWin.TraceError(e);
                return null;
            }


        }

        /// <summary>
        /// Пишет файл zendenix или cor
        /// </summary>
        /// <param name="filename">Имя файла понанию</param>
        /// <param name="content">Содержимое</param>
        /// <returns></returns>
        public static bool SaveToFile(string filename, PARAMETERS content)
        {
            // Создаем сериализованную структуру PARAMETERS
            XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
            // Maps the prefixes "hwc" and "corr" to namespaces of the same names for the
            // serialized output.
            xsn.Add("hwc", "hwc");
            xsn.Add("corr", "corr");
            XmlSerializer serializer =
                new XmlSerializer(typeof(PARAMETERS));
            // FileMode.Create makes a new file or empties an existing one. Errors while opening
            // the file are not caught and reach the caller.
            Stream ws = new FileStream(filename, FileMode.Create);
            try
            {
                serializer.Serialize(ws, content, xsn);
            }
            catch (Exception e)
            {
                // A serialization error is logged, the stream is closed and false is returned.
                LogWin.TraceError(e);
                ws.Close();
                return false;
            }
            ws.Close();
            return true;
        }


    }
}
