/*
 * Merges scanner correction data into a loaded PARAMETERS tree in place and records merges in its
 * History. Keyed correction groups go through a per-group Update method. That method first calls a
 * Remove method, which uses RemoveKeys and the mode-to-frequency table from GetOpmodes to cut each
 * covered (mode, frequency) cell out of the stored entries by splitting or rekeying them. It then
 * combines what is left with the corrections through MergeArr. Hardware, CBUS, HV, serial-number
 * and frequency merges instead match entries by key and copy fields onto the stored objects, while
 * LoadFromFile, SaveToFile and AddComments move trees to and from files. Correction arrays and
 * objects are often handed to the stored tree or changed in place, so after a merge the two trees
 * can share and alter each other's data.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Holds only static methods and no fields, so every result lands in the trees passed in rather
    /// than in class state.
    /// </summary>
    public class ZENDENIXMerge
    {
        /// <summary>
        /// History is updated before the merge, using the correction file's own Operations items,
        /// which UpdateHistory stamps with the inclusion time and oper. A null or empty Operations
        /// list leaves the history unchanged, but the merge still runs.
        /// </summary>
        public static void Merge(PARAMETERS Zendenix, ZENDENIX_CORRECTIONS CorFile, string oper)
        {
            Zendenix.History = ZENDENIXMerge.UpdateHistory(Zendenix.History, CorFile.Operations, oper, Zendenix.ScannerIdentification.ScannerId);
            ZENDENIXMerge.Merge(Zendenix, CorFile);
        }
        /// <summary>
        /// Overlays every correction group of CorFile onto Zendenix's Corrections. Keyed groups are
        /// merged by mode and frequency against the mode table built from Zendenix's own OperationModes.
        /// The trailing whole-object groups are replaced only when the correction file supplies
        /// them. The history is not touched here.
        /// </summary>
        public static void Merge(PARAMETERS Zendenix, ZENDENIX_CORRECTIONS CorFile)
        {
            Corrections ZendenixCor = Zendenix.Corrections;
            // A tree without corrections gets a fresh node, so each Update call below sees a null
            // stored group and adopts the correction group as is.
            if (ZendenixCor == null)
                ZendenixCor = new Corrections();
            // CorCor is read without a null check, so the correction file must carry a Corrections
            // node; MergeAll checks this before calling.
            Corrections CorCor = CorFile.Corrections;
            // Built from Zendenix, not from the correction file, so the modes and frequencies that null
            // keys expand to are the target device's own.
            Hashtable opmodes = GetOpmodes(Zendenix.OperationModes);

            // Each Update method returns the stored array unchanged when the correction array is
            // null or empty, and returns the correction array itself when nothing is stored.
            // Otherwise it removes the covered cells and combines the rest with the corrections.
            ZendenixCor.CMarkerDataGroup = UpdateMarkers(ZendenixCor.CMarkerDataGroup, CorCor.CMarkerDataGroup, opmodes);
            ZendenixCor.CPhaseInfoGroup = UpdateZPhases(ZendenixCor.CPhaseInfoGroup, CorCor.CPhaseInfoGroup, opmodes);
            ZendenixCor.COptXTalkGroup = UpdateOptXTalk(ZendenixCor.COptXTalkGroup, CorCor.COptXTalkGroup, opmodes);
            ZendenixCor.CDistAmplGroup = UpdateDistAmpl(ZendenixCor.CDistAmplGroup, CorCor.CDistAmplGroup, opmodes);
            ZendenixCor.CDistDistGroup = UpdateDistDist(ZendenixCor.CDistDistGroup, CorCor.CDistDistGroup, opmodes);
            // The spherical deflection group is merged field by field on its first element and
            // needs no mode table.
            ZendenixCor.SphericalDeflectionSystemGroup = UpdateSphDeflection(ZendenixCor.SphericalDeflectionSystemGroup, CorCor.SphericalDeflectionSystemGroup);
            ZendenixCor.CLTempBoardGroup = UpdateTempBoard(ZendenixCor.CLTempBoardGroup, CorCor.CLTempBoardGroup, opmodes);
            ZendenixCor.CLTempLaserGroup = UpdateTempLaser(ZendenixCor.CLTempLaserGroup, CorCor.CLTempLaserGroup, opmodes);
            ZendenixCor.CLTempReceiverGroup = UpdateTempReceiver(ZendenixCor.CLTempReceiverGroup, CorCor.CLTempReceiverGroup, opmodes);
            // These four groups carry no mode keys: a non-null correction replaces the stored
            // object, and a null one leaves it alone.
            if (CorCor.AmpCorrectionGroup != null)
                ZendenixCor.AmpCorrectionGroup = CorCor.AmpCorrectionGroup;
            if (CorCor.TiltSensor != null)
                ZendenixCor.TiltSensor = CorCor.TiltSensor;
            if (CorCor.DelayInfo != null)
                ZendenixCor.DelayInfo = CorCor.DelayInfo;
            if (CorCor.CameraSet != null)
                ZendenixCor.CameraSet = CorCor.CameraSet;
            // Needed when Corrections was null and ZendenixCor was freshly created.
            Zendenix.Corrections = ZendenixCor;
            return;
        }

        /// <summary>
        /// Adds one history item with this machine's name as WorkPlace, then merges the corrections
        /// through the overload that writes no history.
        /// </summary>
        public static void MergeCorr(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string ver)
        {
            Zendenix.History = ZENDENIXMerge.UpdateHistory(Zendenix, operatorID, operation, ver);
            ZENDENIXMerge.MergeCorr(Zendenix, CorFile);
        }
        /// <summary>
        /// Uses the same history step as MergeCorr, then copies only serial numbers, CBUS IDs and
        /// firmware versions through UpdateSN.
        /// </summary>
        public static void MergeSN(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string ver)
        {
            Zendenix.History = ZENDENIXMerge.UpdateHistory(Zendenix, operatorID, operation, ver);
            ZENDENIXMerge.UpdateSN(Zendenix, CorFile);
        }

        /// <summary>
        /// Wraps the PARAMETERS' Corrections in an ZENDENIX_CORRECTIONS so the keyed merge can be
        /// reused. No Operations are set, so this overload writes no history.
        /// </summary>
        public static void MergeCorr(PARAMETERS Zendenix, PARAMETERS CorFile)
        {
            // fake carries only the Corrections reference, so stored groups can end up referring
            // to CorFile's own arrays and objects.
            ZENDENIX_CORRECTIONS fake = new ZENDENIX_CORRECTIONS();
            fake.Corrections = CorFile.Corrections;

            Merge(Zendenix, fake);
        }

        /// <summary>
        /// Runs up to three independent merges: keyed corrections with history under oper,
        /// exact-key frequency values, and hardware settings. A section missing from CorFile skips
        /// its step.
        /// </summary>
        public static void MergeAll(PARAMETERS Zendenix, PARAMETERS CorFile, string oper)
        {
            if (CorFile.Corrections != null)
            {
                ZENDENIX_CORRECTIONS fake = new ZENDENIX_CORRECTIONS();
                fake.Corrections = CorFile.Corrections;

                // This overload writes history from fake.Operations, which is not assigned here.
                ZENDENIXMerge.Merge(Zendenix, fake, oper);
            }
            if (CorFile.OperationModes != null)
            {
                // Zendenix.OperationModes is dereferenced without a check, so the target must have
                // operation modes whenever CorFile does.
                ZENDENIXMerge.MergeFrequencyGroup(Zendenix.OperationModes.FrequencyGroup, CorFile.OperationModes.FrequencyGroup);
            }
            MergeHardwareSettings(Zendenix.HardwareSettings, CorFile.HardwareSettings);
        }

        /// <summary>
        /// Drops "_HH" entries from Cor, mutating Cor, then rebuilds Zendenix's CDistAmpl and
        /// CDistAmplVar as Zendenix's "MQ" entries plus all remaining Cor entries. Every other Zendenix entry
        /// is discarded. Union compares by reference, so equal-looking entries are not collapsed.
        /// </summary>
        public static void ApplyCDistAmplGroup(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // Cor.Corrections and its CDistAmplGroup must be non-null, and the same holds for
            // Zendenix's group below.
            CDistAmplType[] corres = Cor.Corrections.CDistAmplGroup.CDistAmpl;
            if (corres != null)
            {
                // выбираем все, кроме OpModeKey == "_HH"
                corres = (from x in corres where (x.OpModeKey != "_HH") select x).ToArray();

                // Storing the filtered array back into Cor matters, because the rebuild below
                // reads Cor's group again and so no "_HH" entry reaches Zendenix. Cor stays
                // altered afterwards.
                Cor.Corrections.CDistAmplGroup.CDistAmpl = corres;
            }
            CDistAmplVarType[] vcorres = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
            if (vcorres != null)
            {
                // выбираем все, кроме OpModeKey == "_HH"
                vcorres = (from x in vcorres where (x.OpModeKey != "_HH") select x).ToArray();

                Cor.Corrections.CDistAmplGroup.CDistAmplVar = vcorres;
            }
            
            // Example: stored keys MQ, HQ and _HH with correction keys HQ and _HH leave the
            // correction holding HQ. Zendenix then ends up with its own MQ entry followed by the
            // correction's HQ entry, and its stored HQ and _HH entries are dropped.
            CDistAmplType[] corresr = Zendenix.Corrections.CDistAmplGroup.CDistAmpl;
            if (corresr != null)
            {
                CDistAmplType[] corresMQ = (from x in corresr where (x.OpModeKey == "MQ") select x).ToArray();
                if (corresMQ != null)
                {
                    if (Cor.Corrections.CDistAmplGroup.CDistAmpl != null)
                    {
                        Zendenix.Corrections.CDistAmplGroup.CDistAmpl = corresMQ.Union(Cor.Corrections.CDistAmplGroup.CDistAmpl).ToArray();
                    }
                    else
                    {
                        Zendenix.Corrections.CDistAmplGroup.CDistAmpl = corresMQ;
                    }
                }
                else
                {
                    Zendenix.Corrections.CDistAmplGroup.CDistAmpl = Cor.Corrections.CDistAmplGroup.CDistAmpl;
                }
            }
            else
            {
                Zendenix.Corrections.CDistAmplGroup.CDistAmpl = Cor.Corrections.CDistAmplGroup.CDistAmpl;
            }
            // The Var array is rebuilt on its own, so keeping an "MQ" entry in one array keeps
            // nothing in the other.
            CDistAmplVarType[] vcorresr = Zendenix.Corrections.CDistAmplGroup.CDistAmplVar;
            if (vcorresr != null)
            {
                CDistAmplVarType[] vcorresMQ = (from x in vcorresr where (x.OpModeKey == "MQ") select x).ToArray();
                if (vcorresMQ != null)
                {
                    if (Cor.Corrections.CDistAmplGroup.CDistAmplVar != null)
                    {
                        Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = vcorresMQ.Union(Cor.Corrections.CDistAmplGroup.CDistAmplVar).ToArray();
                    }
                    else
                    {
                        Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = vcorresMQ;
                    }
                }
                else
                {
                    Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
                }
            }
            else
            {
                Zendenix.Corrections.CDistAmplGroup.CDistAmplVar = Cor.Corrections.CDistAmplGroup.CDistAmplVar;
            }
        }

        /// <summary>
        /// Same rebuild as ApplyCDistAmplGroup for the distance-distance group: Zendenix keeps only its
        /// "MQ" entries, and Cor's non-"_HH" entries are added.
        /// </summary>
        public static void ApplyCDistDistGroup(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            CDistDistType[] corres = Cor.Corrections.CDistDistGroup.CDistDist;
            if (corres != null)
            {
                // выбираем все, кроме OpModeKey == "_HH"
                corres = (from x in corres where (x.OpModeKey != "_HH") select x).ToArray();

                Cor.Corrections.CDistDistGroup.CDistDist = corres;
            }

            // CDistDistVar holds CDistAmplVarType items, the same element type as the amplitude
            // Var array.
            CDistAmplVarType[] vcorres = Cor.Corrections.CDistDistGroup.CDistDistVar;
            if (vcorres != null)
            {
                // выбираем все, кроме OpModeKey == "_HH"
                vcorres = (from x in vcorres where (x.OpModeKey != "_HH") select x).ToArray();

                Cor.Corrections.CDistDistGroup.CDistDistVar = vcorres;
            }

            // Zendenix's own non-"MQ" entries, "_HH" ones included, are discarded here, while
            // Cor's were already filtered above.
            CDistDistType[] corresr = Zendenix.Corrections.CDistDistGroup.CDistDist;
            if (corresr != null)
            {
                CDistDistType[] corresMQ = (from x in corresr where (x.OpModeKey == "MQ") select x).ToArray();
                if (corresMQ != null)
                {
                    if (Cor.Corrections.CDistDistGroup.CDistDist != null)
                    {
                        Zendenix.Corrections.CDistDistGroup.CDistDist = corresMQ.Union(Cor.Corrections.CDistDistGroup.CDistDist).ToArray();
                    }
                    else
                    {
                        Zendenix.Corrections.CDistDistGroup.CDistDist = corresMQ;
                    }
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
            CDistAmplVarType[] vcorresr = Zendenix.Corrections.CDistDistGroup.CDistDistVar;
            if (vcorresr != null)
            {
                CDistAmplVarType[] vcorresMQ = (from x in vcorresr where (x.OpModeKey == "MQ") select x).ToArray();
                if (vcorresMQ != null)
                {
                    if (Cor.Corrections.CDistDistGroup.CDistDistVar != null)
                    {
                        Zendenix.Corrections.CDistDistGroup.CDistDistVar = vcorresMQ.Union(Cor.Corrections.CDistDistGroup.CDistDistVar).ToArray();
                    }
                    else
                    {
                        Zendenix.Corrections.CDistDistGroup.CDistDistVar = vcorresMQ;
                    }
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

        /// <summary>
        /// Replaces Zendenix's CBUS settings wholesale with Cor's, minus "_HH" entries. Any "HQ" entry
        /// is widened to "HQ;MQ". The rewrite mutates Cor's objects, which Zendenix then shares. A null
        /// Cor list sets Zendenix's list to null.
        /// </summary>
        public static void ApplyCBUS(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // HardwareSettings must be non-null on both sides.
            CBUS_ParameterType[] cbuscor = Cor.HardwareSettings.CBUS_Settings;
            if (cbuscor != null)
            {
                cbuscor = (from x in cbuscor where x.OpModeKey != "_HH" select x).ToArray();
                // Widening runs after filtering, so a "_HH" entry is never widened. Only a key
                // exactly equal to "HQ" changes, and a key that already lists several modes stays
                // as it is.
                foreach (CBUS_ParameterType cbusparam in cbuscor)
                {
                    if (cbusparam.OpModeKey == "HQ")
                    {
                        cbusparam.OpModeKey = "HQ;MQ";
                    }
                }
            }
            Zendenix.HardwareSettings.CBUS_Settings = cbuscor;
        }

        /// <summary>
        /// Rewrites "HQ" to "HQ;MQ" on Cor's HV parameters and hands the same array to Zendenix, so Zendenix
        /// and Cor end up sharing it.
        /// </summary>
        public static void ApplyHVCorrectionPC(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // Unlike ApplyCBUS there is no "_HH" filter, so every Cor parameter is kept, and a
            // null array clears Zendenix's parameters.
            var corhv = Cor.FunctionalConfiguration.HVCorrectionPC.Parameters;
            if (corhv != null)
            {
                foreach (HVParametersType cbusparam in corhv)
                {
                    if (cbusparam.OpModeKey == "HQ")
                    {
                        cbusparam.OpModeKey = "HQ;MQ";
                    }
                }
            }
            Zendenix.FunctionalConfiguration.HVCorrectionPC.Parameters = corhv;
        }

        /// <summary>
        /// Overwrites selected groups of Zendenix with Cor's in a fixed order: distance-amplitude
        /// rebuild, then the amplitude group only when ruFriazino is true, then distance-distance
        /// rebuild. The laser temperature group is then copied as is (null included), followed by
        /// HV parameters and CBUS settings. The Apply helpers change Cor along the way by filtering
        /// arrays and rewriting "HQ" keys, and no history item is written.
        /// </summary>
        public static void Merge(PARAMETERS Zendenix, PARAMETERS Cor, bool ruFriazino)
        {
            ApplyCDistAmplGroup(Zendenix, Cor);

            if (ruFriazino)
            {
                Zendenix.Corrections.AmpCorrectionGroup = Cor.Corrections.AmpCorrectionGroup;
            }
            ApplyCDistDistGroup(Zendenix, Cor);
            Zendenix.Corrections.CLTempLaserGroup = Cor.Corrections.CLTempLaserGroup;
            ApplyHVCorrectionPC(Zendenix, Cor);
            ApplyCBUS(Zendenix, Cor);            
        }

        public static void MergeDeflection(PARAMETERS Zendenix, PARAMETERS CorFile, string operatorID, string operation, string workplace, string ver)
        {
            // Builds its own history item with the given workplace before the keyed merge. The
            // three-argument Merge below may add further items from fake.Operations, which is left
            // unassigned here.
            HistoryItemType item = new HistoryItemType();
            item.OperationEpisodeID = operation;
            item.OperationDateTime = DateTime.Now.ToString();
            item.OperatorID = operatorID;
            item.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            item.WorkPlace = workplace;
            item.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { item }, operatorID, Zendenix.ScannerIdentification.ScannerId);

            ZENDENIX_CORRECTIONS fake = new ZENDENIX_CORRECTIONS();
            fake.Corrections = CorFile.Corrections;

            Merge(Zendenix, fake, operation);
        }
        /// <summary>
        /// History comes first, then CBUS settings are matched by name and mode through UpdateCBUS,
        /// so both HardwareSettings nodes must be non-null.
        /// </summary>
        public static void MergeCBUS(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            HistoryItemType item = new HistoryItemType();
            item.OperationEpisodeID = operation;
            item.OperationDateTime = DateTime.Now.ToString();
            item.OperatorID = operatorID;
            item.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            item.WorkPlace = operation;
            item.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { item }, operatorID, Zendenix.ScannerIdentification.ScannerId);
            ZENDENIXMerge.UpdateCBUS(Zendenix.HardwareSettings, Cor.HardwareSettings);
        }
        /// <summary>
        /// Uses the same history step as MergeCBUS, then updates HV coefficients through UpdateHV,
        /// so both FunctionalConfiguration nodes must be non-null.
        /// </summary>
        public static void MergeHV(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            HistoryItemType item = new HistoryItemType();
            item.OperationEpisodeID = operation;
            item.OperationDateTime = DateTime.Now.ToString();
            item.OperatorID = operatorID;
            item.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            item.WorkPlace = operation;
            item.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { item }, operatorID, Zendenix.ScannerIdentification.ScannerId);
            ZENDENIXMerge.UpdateHV(Zendenix.FunctionalConfiguration, Cor.FunctionalConfiguration);
        }
        public static void MergeLSFTY(PARAMETERS Zendenix, PARAMETERS Cor, string operatorID, string operation, string ver)
        {
            
            HistoryItemType item = new HistoryItemType();
            item.OperationEpisodeID = operation;
            item.OperationDateTime = DateTime.Now.ToString();
            item.OperatorID = operatorID;
            item.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            item.WorkPlace = operation;
            item.SoftwareVersion = ver;
            Zendenix.History = UpdateHistory(Zendenix.History, new HistoryItemType[] { item }, operatorID, Zendenix.ScannerIdentification.ScannerId);
            // The history item is already recorded when these checks return early, so a correction
            // without CBUS modules still leaves a history entry.
            if (Cor.HardwareConfiguration == null) return;
            if (Cor.HardwareConfiguration.CBUS_Configuration == null || Cor.HardwareConfiguration.CBUS_Configuration.Length < 1) return;
            // Only the first correction module is used, and UpdateLSFTY finds its stored
            // counterpart by NAME.
            UpdateLSFTY(Zendenix.HardwareConfiguration.CBUS_Configuration, Cor.HardwareConfiguration.CBUS_Configuration[0]);
        }

        /// <summary>
        /// Builds one history item stamped with local time from DateTime.Now and the machine name,
        /// then hands it to the overload below, which adds the inclusion stamp and advances the
        /// counter.
        /// </summary>
        public static HistoryType UpdateHistory(PARAMETERS Zendenix, string operatorID, string operation, string ver)
        {
            HistoryItemType item = new HistoryItemType();
            item.OperationEpisodeID = operation;
            item.OperationDateTime = DateTime.Now.ToString();
            item.OperatorID = operatorID;
            item.ZENDENIXDeviceID = Zendenix.ScannerIdentification.ScannerId;
            item.WorkPlace = System.Environment.MachineName;
            item.SoftwareVersion = ver;
            return UpdateHistory(Zendenix.History, new HistoryItemType[] { item }, operatorID, Zendenix.ScannerIdentification.ScannerId);
        }
        /// <summary>
        /// Stamps each incoming item with one shared time string and the operator, and merges the
        /// items into the stored ones. It then sets the stored counter to one past the highest of
        /// the stored counter and the items' own numbers.
        /// </summary>
        protected static HistoryType UpdateHistory(HistoryType rhist, HistoryItemType[] chist, string oper, string scid)
        {
            // Null or empty input returns rhist as is, even when rhist is null, so the counter
            // does not move.
            if (chist == null || chist.Length == 0)
                return rhist;
            // A missing history starts for scid with a counter of 1.
            if (rhist == null)
            {
                rhist = new HistoryType();
                rhist.ZENDENIXDeviceID = scid;
                rhist.ZENDENIXSeqNumber = 1;
            }
            DateTime tn = DateTime.Now;
            DateTime tnU = tn.ToUniversalTime();
            // The inclusion time is UTC, formatted with the current culture's short date and long
            // time patterns.
            string snow = tnU.ToShortDateString() + " " + tnU.ToLongTimeString();
            // A counter not marked specified counts as 1. Example: a stored 5 that is specified,
            // with items numbered 3 and 7, gives rsn 7 and a new counter of 8.
            int rsn = rhist.ZENDENIXSeqNumberSpecified ? rhist.ZENDENIXSeqNumber : 1;
            foreach (HistoryItemType his in chist)
            {
                // The incoming items are changed in place, so the caller's item objects carry the
                // stamps too.
                his.IncludingDateTime = snow;
                his.IncludingOperatorID = oper;
                rsn = Math.Max(rsn, his.ZENDENIXSeqNumber);
            }
            // Incoming items are passed first and the stored ones second.
            rhist.Item = MergeArr<HistoryItemType>.Merge(chist, rhist.Item);
            rhist.ZENDENIXSeqNumber = rsn + 1;
            rhist.ZENDENIXSeqNumberSpecified = true;
            return rhist;
        }

        /// <summary>
        /// Rebuilds _zendenixFileNew with the prologue of _zendenixFile, meaning everything before the first
        /// tag containing "&lt;PARA", then the comment, then _zendenixFileNew from its own "&lt;PARA"
        /// onward. The prologue is collected tag by tag, split after each '&gt;'. The comment text
        /// is inserted as is.
        /// </summary>
        public static void AddComments(string _zendenixFile, string _zendenixFileNew, string _com)
        {
            // otrezaem xml header 
            string szParaStr = @"<PARA";
            List<string> lstBefore = new List<string>();
            // Splitting on both '\r' and '\n' leaves empty pieces between CR LF pairs, and the
            // check below skips them.
            string[] paraPrefixes = RelPrvContent.File2XmlString(_zendenixFile).Split(new char[] { '\r', '\n' });

            foreach (string s in paraPrefixes)
            {
                if (s=="")
                    continue;
                string s1 = s;
                bool bEnd = false;
                // Cuts the line after each '>'. For example, `<?xml version="1.0"?><PARAMETERS
                // ...>` yields the declaration, which is kept, and then the PARAMETERS tag, which
                // contains "<PARA" and stops the scan.
                while (s1 != null && s1 != "")
                {
                    int i = s1.IndexOf(@">");
                    string s2;
                    if (i < 0)
                    {
                        // Text after the last '>' on a line is kept as one piece.
                        s2 = s1;
                        s1 = null;
                    }
                    else
                    {
                        s2 = s1.Substring(0, i + 1);
                        s1 = s1.Substring(i + 1);
                    }

                    if (s2.IndexOf(szParaStr) >= 0)
                    {
                        // bEnd carries the stop out of the inner loop so that the outer loop ends
                        // too.
                        bEnd = true;
                        break;
                    }
                    else
                    {
                        lstBefore.Add(s2);
                    }
                }
                if (bEnd)
                    break;
            }

            // The new file is read completely and closed before the writer opens it, because this
            // StreamWriter constructor overwrites the file.
            System.IO.StreamReader w = System.IO.File.OpenText(_zendenixFileNew);

            string szBeforeNow = w.ReadToEnd();
            w.Close();

            // Everything in the new file before its first "<PARA" is dropped and replaced by the
            // old file's prologue.
            int szParaStart = szBeforeNow.IndexOf(szParaStr);
            System.IO.StreamWriter f = new System.IO.StreamWriter(_zendenixFileNew);

            foreach (string s in lstBefore)
                f.WriteLine(s);

            f.WriteLine(@"<!--" + _com + @"  -->");

            f.Write(szBeforeNow.Substring(szParaStart));
            f.Close();
        }

        /// <summary>
        /// Cuts each correction key out of the stored array in turn, with each pass working on the
        /// previous result, and then merges the corrections in.
        /// </summary>
        private static CMarkerDataType[] UpdateMarkers(CMarkerDataType[] mrkr, CMarkerDataType[] mrk, Hashtable opmodes)
        {
            // With no corrections the stored array is returned. With no stored array the
            // correction array itself is adopted, unsplit and shared.
            if (mrk == null || mrk.Length == 0)
                return mrkr;
            if (mrkr == null)
                return mrk;
            foreach (CMarkerDataType d in mrk)
            {
                string opc = d.OpModeKey;
                string frc = d.FreqTypeKey;
                mrkr = RemoveMarkerKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CMarkerDataType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Returns the stored entries with the cells of (opc, frc) removed. RemoveKeys yields zero,
        /// one or two key pairs per entry: no pair drops the entry, the first pair rekeys the entry
        /// itself, and a second pair becomes a new entry sharing the same MarkerData reference.
        /// </summary>
        private static CMarkerDataType[] RemoveMarkerKeys(CMarkerDataType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            // A correction with neither a mode key nor a frequency key covers everything, so every
            // stored entry goes.
            if (opc == null && frc == null)
                return new CMarkerDataType[0];
            ArrayList al = new ArrayList();
            foreach (CMarkerDataType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CMarkerDataType t = new CMarkerDataType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.MarkerData = d.MarkerData;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CMarkerDataType[])al.ToArray(typeof(CMarkerDataType));
        }

        /// <summary>
        /// Follows the same flow as UpdateMarkers for phase entries.
        /// </summary>
        private static CPhaseInfoType[] UpdateZPhases(CPhaseInfoType[] mrkr, CPhaseInfoType[] mrk, Hashtable opmodes)
        {
            if (mrk == null || mrk.Length == 0)
                return mrkr;
            if (mrkr == null)
                return mrk;
            foreach (CPhaseInfoType d in mrk)
            {
                string opc = d.OpModeKey;
                string frc = d.FreqTypeKey;
                mrkr = RemoveZPhaseKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CPhaseInfoType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Splits entries as RemoveMarkerKeys does, and a split copy shares PhZ with its source
        /// entry.
        /// </summary>
        private static CPhaseInfoType[] RemoveZPhaseKeys(CPhaseInfoType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new CPhaseInfoType[0];
            ArrayList al = new ArrayList();
            foreach (CPhaseInfoType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CPhaseInfoType t = new CPhaseInfoType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.PhZ = d.PhZ;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CPhaseInfoType[])al.ToArray(typeof(CPhaseInfoType));
        }


        /// <summary>
        /// Keys from both correction arrays cut cells out of both stored arrays. So a CDistAmpl
        /// correction for a mode and frequency also removes the stored CDistAmplVar entry for it,
        /// and the reverse. The stored group object is kept and its two arrays are replaced.
        /// </summary>
        private static DistAmplGroupType UpdateDistAmpl(DistAmplGroupType mrkr, DistAmplGroupType mrk, Hashtable opmodes)
        {
            if (mrk == null)
                return mrkr;
            // A group whose arrays are both null or empty counts as no correction, even though the
            // group object exists.
            if ((mrk.CDistAmpl == null || mrk.CDistAmpl.Length == 0) && 
                (mrk.CDistAmplVar == null || mrk.CDistAmplVar.Length == 0))
                return mrkr;
            // With no stored group, the correction group object itself is adopted.
            if (mrkr == null)
                return mrk;

            CDistAmplType[] markersdat = mrkr.CDistAmpl;
            CDistAmplVarType[] varsdat = mrkr.CDistAmplVar;
            if (mrk.CDistAmpl != null)
            {
                foreach (CDistAmplType d in mrk.CDistAmpl)
                {
                    string opc = d.OpModeKey;
                    string frc = d.FreqTypeKey;
                    // A null stored array skips the cut and reaches MergeArr as null.
                    if (markersdat != null)
                        markersdat = RemoveDistAmplKeys(markersdat, opc, frc, opmodes);
                    if (varsdat != null)
                        varsdat = RemoveDistAmplVarKeys(varsdat, opc, frc, opmodes);
                }
            }
            if (mrk.CDistAmplVar != null)
            {
                foreach (CDistAmplVarType d in mrk.CDistAmplVar)
                {
                    string opc = d.OpModeKey;
                    string frc = d.FreqTypeKey;
                    if (markersdat != null)
                        markersdat = RemoveDistAmplKeys(markersdat, opc, frc, opmodes);
                    if (varsdat != null)
                        varsdat = RemoveDistAmplVarKeys(varsdat, opc, frc, opmodes);
                }
            }
            mrkr.CDistAmpl = MergeArr<CDistAmplType>.Merge(markersdat, mrk.CDistAmpl);
            mrkr.CDistAmplVar = MergeArr<CDistAmplVarType>.Merge(varsdat, mrk.CDistAmplVar);
            return mrkr;
        }

        /// <summary>
        /// Splits entries as RemoveMarkerKeys does, and a split copy carries ACorrStep and Text.
        /// </summary>
        private static CDistAmplType[] RemoveDistAmplKeys(CDistAmplType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new CDistAmplType[0];
            ArrayList al = new ArrayList();
            foreach (CDistAmplType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CDistAmplType t = new CDistAmplType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.ACorrStep = d.ACorrStep;
                        t.Text = d.Text;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CDistAmplType[])al.ToArray(typeof(CDistAmplType));
        }
        /// <summary>
        /// Serves both the amplitude and the distance Var arrays, which share CDistAmplVarType, and
        /// a split copy carries only Text.
        /// </summary>
        private static CDistAmplVarType[] RemoveDistAmplVarKeys(CDistAmplVarType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new CDistAmplVarType[0];
            ArrayList al = new ArrayList();
            foreach (CDistAmplVarType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CDistAmplVarType t = new CDistAmplVarType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.Text = d.Text;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CDistAmplVarType[])al.ToArray(typeof(CDistAmplVarType));
        }

        /// <summary>
        /// Performs the same two-array cut as UpdateDistAmpl for the distance group, whose Var
        /// array reuses RemoveDistAmplVarKeys.
        /// </summary>
        private static DistDistGroupType UpdateDistDist(DistDistGroupType mrkr, DistDistGroupType mrk, Hashtable opmodes)
        {
            if (mrk == null)
                return mrkr;
            if ((mrk.CDistDist == null || mrk.CDistDist.Length == 0) &&
                (mrk.CDistDistVar == null || mrk.CDistDistVar.Length == 0))
                return mrkr;
            if (mrkr == null)
                return mrk;

            CDistDistType[] markersdat = mrkr.CDistDist;
            CDistAmplVarType[] varsdat = mrkr.CDistDistVar;
            if (mrk.CDistDist != null)
            {
                foreach (CDistDistType d in mrk.CDistDist)
                {
                    string opc = d.OpModeKey;
                    string frc = d.FreqTypeKey;
                    if (markersdat != null)
                        markersdat = RemoveDistDistKeys(markersdat, opc, frc, opmodes);
                    if (varsdat != null)
                        varsdat = RemoveDistAmplVarKeys(varsdat, opc, frc, opmodes);
                }
            }
            if (mrk.CDistDistVar != null)
            {
                foreach (CDistAmplVarType d in mrk.CDistDistVar)
                {
                    string opc = d.OpModeKey;
                    string frc = d.FreqTypeKey;
                    if (markersdat != null)
                        markersdat = RemoveDistDistKeys(markersdat, opc, frc, opmodes);
                    if (varsdat != null)
                        varsdat = RemoveDistAmplVarKeys(varsdat, opc, frc, opmodes);
                }
            }
            mrkr.CDistDist = MergeArr<CDistDistType>.Merge(markersdat, mrk.CDistDist);
            mrkr.CDistDistVar = MergeArr<CDistAmplVarType>.Merge(varsdat, mrk.CDistDistVar);
            return mrkr;
        }

        /// <summary>
        /// Splits entries as RemoveMarkerKeys does, and a split copy carries DCorrStart, DCorrStep
        /// and Text.
        /// </summary>
        private static CDistDistType[] RemoveDistDistKeys(CDistDistType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new CDistDistType[0];
            ArrayList al = new ArrayList();
            foreach (CDistDistType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CDistDistType t = new CDistDistType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.DCorrStart = d.DCorrStart;
                        t.DCorrStep = d.DCorrStep;
                        t.Text = d.Text;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CDistDistType[])al.ToArray(typeof(CDistDistType));
        }

        /// <summary>
        /// Follows the same flow as UpdateMarkers for crosstalk entries.
        /// </summary>
        private static COptXTalkType[] UpdateOptXTalk(COptXTalkType[] mrkr, COptXTalkType[] mrk, Hashtable opmodes)
        {
            if (mrk == null || mrk.Length == 0)
                return mrkr;
            if (mrkr == null)
                return mrk;
            foreach (COptXTalkType d in mrk)
            {
                string opc = d.OpModeKey;
                string frc = d.FreqTypeKey;
                mrkr = RemoveOptXTKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<COptXTalkType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Splits entries as RemoveMarkerKeys does, and a split copy carries the two back and the
        /// two optical crosstalk values.
        /// </summary>
        private static COptXTalkType[] RemoveOptXTKeys(COptXTalkType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new COptXTalkType[0];
            ArrayList al = new ArrayList();
            foreach (COptXTalkType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        COptXTalkType t = new COptXTalkType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.BackXTX = d.BackXTX;
                        t.BackXTY = d.BackXTY;
                        t.OptXTX = d.OptXTX;
                        t.OptXTY = d.OptXTY;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (COptXTalkType[])al.ToArray(typeof(COptXTalkType));
        }

        /// <summary>
        /// Only the first element of each array takes part: non-null fields of the first correction
        /// overwrite those of the first stored entry, and its strings do so only when not empty.
        /// Other elements of either array are left out, and the stored array is returned with its
        /// first element changed in place.
        /// </summary>
        private static SphericalDeflectionSystemType[] UpdateSphDeflection(SphericalDeflectionSystemType[] rdefl, SphericalDeflectionSystemType[] cdefl)
        {
            if (cdefl == null || cdefl.Length == 0)
                return rdefl;
            // A null or empty stored array adopts the whole correction array.
            if (rdefl == null || rdefl.Length == 0)
                return cdefl;
            SphericalDeflectionSystemType rr = rdefl[0];
            SphericalDeflectionSystemType cc = cdefl[0];
            if (cc.CMirror != null)
                rr.CMirror = cc.CMirror;
            if (cc.AngleThermoCorr != null)
                rr.AngleThermoCorr = cc.AngleThermoCorr;
            if (!String.IsNullOrEmpty(cc.Fourier))
                rr.Fourier = cc.Fourier;
            if (!String.IsNullOrEmpty(cc.FourierPan))
                rr.FourierPan = cc.FourierPan;
            if (cc.MirrorEncoderCorrTable != null)
                rr.MirrorEncoderCorrTable = cc.MirrorEncoderCorrTable;
            if (cc.PanEncoderCorrTable != null)
                rr.PanEncoderCorrTable = cc.PanEncoderCorrTable;
            if (cc.ReflectiveMarker != null)
                rr.ReflectiveMarker = cc.ReflectiveMarker;
            return rdefl;
        }

        /// <summary>
        /// Follows the same flow as UpdateMarkers for laser temperature entries.
        /// </summary>
        private static CLTempLaserType[] UpdateTempLaser(CLTempLaserType[] mrkr, CLTempLaserType[] mrk, Hashtable opmodes)
        {
            if (mrk == null || mrk.Length == 0)
                return mrkr;
            if (mrkr == null)
                return mrk;
            foreach (CLTempLaserType d in mrk)
            {
                string opc = d.OpModeKey;
                string frc = d.FreqTypeKey;
                mrkr = RemoveTempLaserKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempLaserType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Splits entries as RemoveMarkerKeys does, and a split copy carries LTempLaser.
        /// </summary>
        private static CLTempLaserType[] RemoveTempLaserKeys(CLTempLaserType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new CLTempLaserType[0];
            ArrayList al = new ArrayList();
            foreach (CLTempLaserType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CLTempLaserType t = new CLTempLaserType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.LTempLaser = d.LTempLaser;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CLTempLaserType[])al.ToArray(typeof(CLTempLaserType));
        }

        /// <summary>
        /// Follows the same flow as UpdateMarkers for board temperature entries.
        /// </summary>
        private static CLTempBoardType[] UpdateTempBoard(CLTempBoardType[] mrkr, CLTempBoardType[] mrk, Hashtable opmodes)
        {
            if (mrk == null || mrk.Length == 0)
                return mrkr;
            if (mrkr == null)
                return mrk;
            foreach (CLTempBoardType d in mrk)
            {
                string opc = d.OpModeKey;
                string frc = d.FreqTypeKey;
                mrkr = RemoveTempBoardKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempBoardType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Splits entries as RemoveMarkerKeys does, and a split copy carries LTempBoard.
        /// </summary>
        private static CLTempBoardType[] RemoveTempBoardKeys(CLTempBoardType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new CLTempBoardType[0];
            ArrayList al = new ArrayList();
            foreach (CLTempBoardType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CLTempBoardType t = new CLTempBoardType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.LTempBoard = d.LTempBoard;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CLTempBoardType[])al.ToArray(typeof(CLTempBoardType));
        }

        /// <summary>
        /// Follows the same flow as UpdateMarkers for receiver temperature entries.
        /// </summary>
        private static CLTempReceiverType[] UpdateTempReceiver(CLTempReceiverType[] mrkr, CLTempReceiverType[] mrk, Hashtable opmodes)
        {
            if (mrk == null || mrk.Length == 0)
                return mrkr;
            if (mrkr == null)
                return mrk;
            foreach (CLTempReceiverType d in mrk)
            {
                string opc = d.OpModeKey;
                string frc = d.FreqTypeKey;
                mrkr = RemoveTempReceiverKeys(mrkr, opc, frc, opmodes);
            }
            return MergeArr<CLTempReceiverType>.Merge(mrkr, mrk);
        }

        /// <summary>
        /// Splits entries as RemoveMarkerKeys does, and a split copy carries LTempReceiver.
        /// </summary>
        private static CLTempReceiverType[] RemoveTempReceiverKeys(CLTempReceiverType[] mrkr, string opc, string frc, Hashtable opmodes)
        {
            if (opc == null && frc == null)
                return new CLTempReceiverType[0];
            ArrayList al = new ArrayList();
            foreach (CLTempReceiverType d in mrkr)
            {
                string[] newkeys = RemoveKeys(d.OpModeKey, d.FreqTypeKey, opc, frc, opmodes);
                if (newkeys.Length > 0)
                {
                    for (int i = 2; i < newkeys.Length; i += 2)
                    {
                        CLTempReceiverType t = new CLTempReceiverType();
                        t.FreqTypeKey = newkeys[i + 1];
                        t.OpModeKey = newkeys[i];
                        t.LTempReceiver = d.LTempReceiver;
                        al.Add(t);
                    }
                    d.OpModeKey = newkeys[0];
                    d.FreqTypeKey = newkeys[1];
                    al.Add(d);
                }
            }
            return (CLTempReceiverType[])al.ToArray(typeof(CLTempReceiverType));
        }

        public static void UpdateSN(PARAMETERS Zendenix, PARAMETERS Cor)
        {
            // A correction without modules changes nothing. A target without hardware
            // configuration, or without modules, adopts the correction's configuration or module
            // array as is.
            if (Cor.HardwareConfiguration==null ||
                Cor.HardwareConfiguration.CBUS_Configuration.Length==0)
                return;
            if (Zendenix.HardwareConfiguration == null)
            {
                Zendenix.HardwareConfiguration = Cor.HardwareConfiguration;
                return;
            }
            if (Zendenix.HardwareConfiguration.CBUS_Configuration == null || Zendenix.HardwareConfiguration.CBUS_Configuration.Length == 0)
            {
                Zendenix.HardwareConfiguration.CBUS_Configuration = Cor.HardwareConfiguration.CBUS_Configuration;
                return;
            }
            foreach (CBUSModuleType cbm in Cor.HardwareConfiguration.CBUS_Configuration)
            {
                // Modules pair by MODULE_ID. A correction module with no stored counterpart throws
                // and stops the merge partway, leaving earlier modules already updated.
                CBUSModuleType cbmr = Zendenix.HardwareConfiguration.CBUS_Configuration.Where(m => m.MODULE_ID == cbm.MODULE_ID).FirstOrDefault();
                if (cbmr == null)
                    throw new Exception("Missing module in ZENDENIX, module_id: " + cbm.MODULE_ID);
                if (cbm.MODULE_SNSpecified)
                {
                    cbmr.MODULE_SN = cbm.MODULE_SN;
                    cbmr.MODULE_SNSpecified = true;
                }

                // Reflection picks each public instance property of the Processors type whose type
                // is CBUSStationType or derives from it, so any such processor is handled without
                // naming it.
                var properties = cbmr.Processors.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty).Where(pi=>typeof(CBUSStationType).IsAssignableFrom(pi.PropertyType)).ToArray();
                foreach (var prop in properties)
                {
                    // The property list comes from the stored module's Processors type and is also
                    // read on the correction's Processors, so both must be of that type.
                    CBUSStationType corProp = prop.GetValue(cbm.Processors, null) as CBUSStationType;
                    // A processor absent from the correction is skipped, while one present in the
                    // correction but missing from the target throws.
                    if (corProp != null)
                    {
                        CBUSStationType zendenixProp = prop.GetValue(cbmr.Processors, null) as CBUSStationType;
                        if (zendenixProp == null)
                            throw new Exception("Missing processor in ZENDENIX, name: " + prop.Name);
                        // Only fields marked specified are copied, and the target keeps its other
                        // values.
                        if (corProp.CBUS_IDSpecified)
                        {
                            zendenixProp.CBUS_IDSpecified = true;
                            zendenixProp.CBUS_ID = corProp.CBUS_ID;
                        }
                        if (corProp.FIRMWARE_VERSpecified)
                        {
                            zendenixProp.FIRMWARE_VERSpecified = true;
                            zendenixProp.FIRMWARE_VER = corProp.FIRMWARE_VER;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when _inCor is one of the ';'-separated keys in _inZendenix, compared exactly.
        /// </summary>
        private static bool EqOpMode(string _inZendenix, string _inCor)
        {
            string[] tks = _inZendenix.Split(new char[] { ';' });
            return Array.IndexOf(tks, _inCor) >= 0;
        }

        /// <summary>
        /// Splits only entries whose Name is in pars and whose OpModeKey lists several modes, so a
        /// "HQ;MQ" entry becomes one clone keyed "HQ" and one keyed "MQ". Other entries pass
        /// through as the same objects, so later updates change them in place.
        /// </summary>
        private static CBUS_ParameterType[] ExplodeCBUS(CBUS_ParameterType[] s, string[] pars)
        {
            List<CBUS_ParameterType> lstRes = new List<CBUS_ParameterType>();
            foreach (CBUS_ParameterType p in s)
            {
                if (Array.IndexOf(pars, p.Name) >= 0 && p.OpModeKey.IndexOf(';') >= 0)
                {
                    string[] tks = p.OpModeKey.Split(new char[] { ';' });
                    foreach (string d in tks)
                    {
                        CBUS_ParameterType p1 = CloneCBUS(p);
                        p1.OpModeKey = d;
                        lstRes.Add(p1);
                    }
                }
                else
                {
                    lstRes.Add(p);
                }
            }
            return lstRes.ToArray();
        }

        /// <summary>
        /// Copies the listed properties into a new object, so the clone's OpModeKey can be set
        /// without touching the source.
        /// </summary>
        private static CBUS_ParameterType CloneCBUS(CBUS_ParameterType p)
        {
            return new CBUS_ParameterType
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
        }

        /// <summary>
        /// Match requires equal Name and the exact OpModeKey after explosion, or one of the modes of a
        /// correction keyed "HQ;MQ". Coefficients are copied
        /// only when Specified, but Value is always overwritten on a match. Corrections whose key
        /// matches nothing are ignored, and the exploded list replaces the stored one.
        /// </summary>
        public static void UpdateCBUS(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Cor.CBUS_Settings == null || Cor.CBUS_Settings.Length == 0)
                return;
            // A target without CBUS settings adopts the correction array, with any multi-mode keys
            // left unsplit.
            if (Zendenix.CBUS_Settings == null || Zendenix.CBUS_Settings.Length == 0)
            {
                Zendenix.CBUS_Settings = Cor.CBUS_Settings;
                return;
            }

            // Names that occur in the correction decide which stored entries are exploded, and
            // entries with other names keep their combined keys.
            string[] pars=Cor.CBUS_Settings.Select(x=>x.Name).Distinct().ToArray();

            CBUS_ParameterType[] scbr = ExplodeCBUS(Zendenix.CBUS_Settings, pars);
            // Every stored entry is checked against every correction, so when two corrections
            // match the same entry the later one's values win.
            foreach (CBUS_ParameterType zendenixCbusType in scbr)
            {
                foreach (CBUS_ParameterType corCbusType in Cor.CBUS_Settings)
                {
                    // Example: a stored "HQ;MQ" entry named P is exploded into P/HQ and P/MQ. A
                    // correction P keyed "HQ" then updates only P/HQ, while one keyed "HQ;MQ"
                    // updates both through the split test.
                    if (zendenixCbusType.Name == corCbusType.Name && (zendenixCbusType.OpModeKey == corCbusType.OpModeKey ||
                        (corCbusType.OpModeKey != null && Array.IndexOf(corCbusType.OpModeKey.Split(new char[] { ';' }), zendenixCbusType.OpModeKey) >= 0)))
                    {
                         if (corCbusType.ASpecified)
                         {
                            zendenixCbusType.A = corCbusType.A;
                            zendenixCbusType.ASpecified = true;
                         }
                         if (corCbusType.BSpecified)
                         {
                            zendenixCbusType.B = corCbusType.B;
                            zendenixCbusType.BSpecified = true;
                         }
                         if (corCbusType.T0Specified)
                         {
                            zendenixCbusType.T0 = corCbusType.T0;
                            zendenixCbusType.T0Specified = true;
                         }
                         if (corCbusType.TCorrEnabledSpecified)
                         {
                            zendenixCbusType.TCorrEnabled = corCbusType.TCorrEnabled;
                            zendenixCbusType.TCorrEnabledSpecified = true;
                         }
                         if (corCbusType.V0Specified)
                         {
                            zendenixCbusType.V0 = corCbusType.V0;
                            zendenixCbusType.V0Specified = true;
                         }
                         zendenixCbusType.Value = corCbusType.Value;
                    }
                }
            }
            // The exploded list is stored even when nothing matched, so the target's multi-mode
            // entries for corrected names stay split.
            Zendenix.CBUS_Settings = scbr;
        }

        public static void UpdateHV(FunctionalConfiguration Zendenix, FunctionalConfiguration Cor)
        {
            // A correction without HV parameters changes nothing. A target without an HV node, or
            // without parameters, adopts the correction's node or array as is.
            if (Cor.HVCorrectionPC == null ||
                Cor.HVCorrectionPC.Parameters == null ||
                Cor.HVCorrectionPC.Parameters.Length == 0)
                return;
            if (Zendenix.HVCorrectionPC == null)
            {
                Zendenix.HVCorrectionPC = Cor.HVCorrectionPC;
                return;
            }
            if (Zendenix.HVCorrectionPC.Parameters == null || Zendenix.HVCorrectionPC.Parameters.Length == 0)
            {
                Zendenix.HVCorrectionPC.Parameters = Cor.HVCorrectionPC.Parameters;
                return;
            }
            // Entries match on the exact OpModeKey with no ';' splitting, and unmatched
            // corrections are ignored.
            foreach (HVParametersType hvRec in Zendenix.HVCorrectionPC.Parameters)
            {
                foreach (HVParametersType corHv in Cor.HVCorrectionPC.Parameters)
                {
                    if (hvRec.OpModeKey == corHv.OpModeKey)
                    {
                        // A zero coefficient in the correction counts as not given and leaves the
                        // stored value unchanged.
                        if (corHv.HV_A!=0)
                        {
                            hvRec.HV_A = corHv.HV_A;
                        }
                        if (corHv.HV_B != 0)
                        {
                            hvRec.HV_B = corHv.HV_B;
                        }
                        if (corHv.HV_T0 != 0)
                        {
                            hvRec.HV_T0 = corHv.HV_T0;
                        }
                        if (corHv.HV_V0 != 0)
                        {
                            hvRec.HV_V0 = corHv.HV_V0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first stored module whose NAME equals the correction's, and in its LSFTY ADC10
        /// parameters sets A and B of the channel-8 entry from the correction's first ADC10 entry.
        /// The search ends at that module whether or not a channel-8 entry is found, and the
        /// correction's own channel numbers are not consulted.
        /// </summary>
        public static void UpdateLSFTY(CBUSModuleType[] Zendenix, CBUSModuleType Cor)
        {
            foreach (CBUSModuleType cbm in Zendenix)
            {
                if (cbm.NAME == Cor.NAME) {
                    LSFTYType lsfty = cbm.Processors.LSFTY;
                    foreach(ADC10_ParametersType adcp in lsfty.ADC10_Parameters)
                    {
                        if (adcp.Channel == 8) {
                            adcp.A = Cor.Processors.LSFTY.ADC10_Parameters[0].A;
                            adcp.B = Cor.Processors.LSFTY.ADC10_Parameters[0].B;
                            return;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Loads a stored scanner file through the stored-file reader and a correction file through
        /// the plain reader. It then merges the CBUS settings with fixed operator, operation and
        /// version strings and saves the result under a new name.
        /// </summary>
        public static void Test()
        {
            PARAMETERS zendenix1=LoadFromFile(@"d:\RalvivikFactory\RalvivikFactory\OP_CBUS_Q_P_Tuning\Scanner.zendenix",true);
            PARAMETERS cor1=LoadFromFile(@"d:\RalvivikFactory\RalvivikFactory\OP_CBUS_Q_P_Tuning\CBUS_Q_P.cor",false);
            ZENDENIXMerge.MergeCBUS(zendenix1, cor1, "testop", "Q_P", "1.1");
            ZENDENIXMerge.SaveToFile(@"d:\RalvivikFactory\RalvivikFactory\OP_CBUS_Q_P_Tuning\ScannerCBUS.zendenix",zendenix1);
        }

        /// <summary>
        /// Splits one stored key pair (opkey, frkey) around a correction pair (opc, frc) and
        /// returns the surviving pairs flat, each as mode then frequency. Null stored keys expand
        /// through opmodes. The first pair keeps the stored frequency key for the modes the
        /// correction does not name. The second pair joins the named modes with the frequencies it
        /// does not name. TestNotEmpty drops any pair that covers no real cell.
        /// </summary>
        private static string[] RemoveKeys(string opkey, string frkey, string opc, string frc, Hashtable opmodes)
        {
            ArrayList al = new ArrayList();
            string[] frkeys;
            if (frkey == null)
            {
                ArrayList ato = new ArrayList();
                // Collects the distinct frequencies over all modes, in Hashtable enumeration
                // order.
                foreach (ArrayList frset in opmodes.Values)
                    foreach (string s in frset)
                        if (!ato.Contains(s))
                            ato.Add(s);
                frkeys = (string[])ato.ToArray(typeof(string));
            }
            else
            {
                frkeys = frkey.Split(new char[] { ';' });
            }
            string frint;
            // frfr2 gets the stored frequencies outside frc and frint gets those inside it, and a
            // null frc puts every frequency in frint.
            string frfr2 = SubtractArr(frkeys, frc, out frint);
            string[] opkeys;
            if (opkey == null)
            {
                ArrayList ao = new ArrayList();
                foreach (string ss in opmodes.Keys)
                    ao.Add(ss);
                opkeys = (string[])ao.ToArray(typeof(string));
            }
            else
            {
                opkeys = opkey.Split(new char[] { ';' });
            }
            string altint;
            string altalt2 = SubtractArr(opkeys, opc, out altint);
            // Example: stored "HQ;MQ"/"F1;F2" with correction "HQ"/"F1" gives altalt2 "MQ", altint
            // "HQ" and frfr2 "F2". That yields ("MQ","F1;F2") and ("HQ","F2") when the table lists
            // those frequencies, so only the HQ/F1 cell is removed.
            if (TestNotEmpty(opmodes, altalt2, frkey))
            {
                // frkey may be null here, in which case the pair still stands for all frequencies
                // and TestNotEmpty accepts it.
                al.Add(altalt2);
                al.Add(frkey);
            }
            // With a null opc, altalt2 is empty, so only this pair can survive, carrying every
            // stored mode and the frequencies outside frc.
            if (TestNotEmpty(opmodes, altint, frfr2))
            {
                al.Add(altint);
                al.Add(frfr2);
            }
            return (string[])al.ToArray(typeof(string));
        }

        /// <summary>
        /// Tells whether a mode list and a frequency list share at least one cell in opmodes. An
        /// empty string on either side means nothing is left, while null means unrestricted and
        /// passes. Modes absent from the table are skipped, so a pair naming only unknown modes
        /// fails.
        /// </summary>
        private static bool TestNotEmpty(Hashtable opmodes, string opc, string frc)
        {
            if (opc == "" || frc == "") return false;
            if (opc == null || frc == null) return true;
            string[] opkeys = opc.Split(new char[] { ';' });
            string[] frkeys = frc.Split(new char[] { ';' });
            foreach (string opkey in opkeys) {
                ArrayList alt = opmodes[opkey] as ArrayList;
                if (alt != null) {
                    string[] frset = (string[])alt.ToArray(typeof(string));
                    if (frset != null)
                        foreach (string frkey in frkeys)
                            if (Array.IndexOf(frset, frkey)>=0)
                                return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Partitions frkeys against the ';'-separated frc, keeping order and any repeats: keys not
        /// in frc are joined into the return value and keys in it go into frint. Example: F1, F2,
        /// F3 with frc "F2" give "F1;F3" and frint "F2". A null frc sends every key to frint and
        /// returns "".
        /// </summary>
        private static string SubtractArr(string[] frkeys, string frc, out string frint)
        {
            string[] frc1 = frc == null ? null : frc.Split(new char[] { ';' });
            string frfr2 = "";
            frint = "";
            foreach (string fr in frkeys)
                if (frc != null && Array.IndexOf(frc1, fr) < 0)
                {
                    if (frfr2 == "")
                        frfr2 = fr;
                    else
                        frfr2 = frfr2 + ";" + fr;
                }
                else
                {
                    if (frint == "")
                        frint = fr;
                    else
                        frint = frint + ";" + fr;
                }
            return frfr2;
        }


        /// <summary>
        /// With qrpr true the file is read through RelPrvContent.File2XmlString, the same reader
        /// AddComments uses. With qrpr false it is read as text, and an XML declaration is
        /// prepended when the text lacks one. Any failure in reading or parsing is logged and turns
        /// into null, so callers must check the result.
        /// </summary>
        public static PARAMETERS LoadFromFile(string fn, bool qrpr)
        {
            try
            {
                string cont=null;
                if (qrpr)
                {
                    cont = RelPrvContent.File2XmlString(fn);
                }
                else
                {
                    System.IO.StreamReader w = System.IO.File.OpenText(fn);
                    cont = w.ReadToEnd();
                    w.Close();
                    if (!cont.StartsWith("<?xml"))
                        cont = "<?xml version=\"1.0\"?>" + cont;
                }
                PARAMETERS Corw = RelPrvContent.ContentFromString(cont);
                return Corw;
            }
            catch (Exception ex)
            {
                melvania.lib.Gen.LogWin.TraceError(ex);
                return null;
            }
        }

        /// <summary>
        /// Serializes with the fixed "hwc" and "corr" namespace prefixes. FileMode.Create creates
        /// or empties the file before serializing, so a failure that returns false leaves an empty
        /// or partial file. Errors while building the serializer or opening the stream are not
        /// caught here.
        /// </summary>
        public static bool SaveToFile(string filename, PARAMETERS content)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("hwc", "hwc");
            ns.Add("corr", "corr");

            XmlSerializer xser = new XmlSerializer(typeof(PARAMETERS));

            System.IO.Stream sout = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            try
            {
                xser.Serialize(sout, content, ns);
            }
            catch (System.Exception ex)
            {
                melvania.lib.Gen.LogWin.TraceError(ex);
                sout.Close();
                return false;
            }
            sout.Close();
            return true;
        }
        /// <summary>
        /// Matches on the exact OpModeKey and FreqTypeKey strings without ';' splitting, so a
        /// correction keyed "HQ" does not reach a stored "HQ;MQ" entry. Each stored match gets
        /// Value, unmatched corrections are dropped, and an empty target adopts the correction
        /// array.
        /// </summary>
        public static void MergeFrequencyGroup(FrequencyGroupType Zendenix, FrequencyGroupType Cor)
        {
            if (Cor.Frequency == null || Cor.Frequency.Length == 0)
                return;
            if (Zendenix.Frequency == null || Zendenix.Frequency.Length == 0)
            {
                Zendenix.Frequency = Cor.Frequency;
                return;
            }
            foreach (FrequencyType CorFreq in Cor.Frequency)
            {
                foreach (FrequencyType ZendenixFreq in Zendenix.Frequency)
                {
                    if (ZendenixFreq.OpModeKey == CorFreq.OpModeKey && ZendenixFreq.FreqTypeKey == CorFreq.FreqTypeKey)
                    {
                        ZendenixFreq.Value = CorFreq.Value;
                    }
                }
            }
        }
        /// <summary>
        /// A missing target list adopts the correction list, null included. Otherwise each stored
        /// entry takes RefDividerA, FSyntDivider and WindowLength from the first correction with
        /// the same OpModeKey, and its other fields stay.
        /// </summary>
        public static void MergeCommonParameters(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.CommonParameters == null)
            {
                Zendenix.CommonParameters = Cor.CommonParameters;
                return;
            }
            if (Cor.CommonParameters != null)
            {
                foreach (CommonParametersType ZendenixCommonParameters in Zendenix.CommonParameters)
                {
                    foreach (CommonParametersType CorCommonParameters in Cor.CommonParameters)
                    {
                        if (ZendenixCommonParameters.OpModeKey == CorCommonParameters.OpModeKey)
                        {
                            ZendenixCommonParameters.RefDividerA = CorCommonParameters.RefDividerA;
                            ZendenixCommonParameters.FSyntDivider = CorCommonParameters.FSyntDivider;
                            ZendenixCommonParameters.WindowLength = CorCommonParameters.WindowLength;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Devices pair by ID, then parameters pair by OpModeKey, with the first matching
        /// correction winning. FreqTypeKey is copied along with the values, so the stored entry's
        /// frequency key changes too.
        /// </summary>
        public static void MergeConvDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.ConvDevice == null)
            {
                Zendenix.ConvDevice = Cor.ConvDevice;
                return;
            }
            if (Cor.ConvDevice != null)
            {
                foreach (ConvDeviceType ZendenixConv in Zendenix.ConvDevice)
                {
                    foreach (ConvDeviceType CorConv in Cor.ConvDevice)
                    {
                        if (ZendenixConv.ID == CorConv.ID)
                        {
                            foreach (ConvDevice_ParametersType ZendenixParam in ZendenixConv.ConvDevice_Parameters)
                            {
                                foreach (ConvDevice_ParametersType CorParam in CorConv.ConvDevice_Parameters)
                                {
                                    if (ZendenixParam.OpModeKey == CorParam.OpModeKey)
                                    {
                                        ZendenixParam.Active = CorParam.Active;
                                        ZendenixParam.ADC0 = CorParam.ADC0;
                                        ZendenixParam.ADC1 = CorParam.ADC1;
                                        ZendenixParam.FreqTypeKey = CorParam.FreqTypeKey;
                                        ZendenixParam.NPeriods = CorParam.NPeriods;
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
        /// Devices pair by both RoleH and RoleS, then parameters pair by OpModeKey with the first
        /// matching correction winning, and FreqTypeKey is copied as well.
        /// </summary>
        public static void MergeHFDevice(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.HFDevice == null)
            {
                Zendenix.HFDevice = Cor.HFDevice;
                return;
            }
            if (Cor.HFDevice != null)
            {
                foreach (HFDeviceType ZendenixHF in Zendenix.HFDevice)
                {
                    foreach (HFDeviceType CorHF in Cor.HFDevice)
                    {
                        if (ZendenixHF.RoleH == CorHF.RoleH && ZendenixHF.RoleS == CorHF.RoleS)
                        {
                            foreach (HFDevice_ParametersType ZendenixParam in ZendenixHF.HFDevice_Parameters)
                            {
                                foreach (HFDevice_ParametersType CorParam in CorHF.HFDevice_Parameters)
                                {
                                    if (ZendenixParam.OpModeKey == CorParam.OpModeKey)
                                    {
                                        ZendenixParam.Active = CorParam.Active;
                                        ZendenixParam.DivK = CorParam.DivK;
                                        ZendenixParam.FreqTypeKey = CorParam.FreqTypeKey;
                                        ZendenixParam.MultiplierH = CorParam.MultiplierH;
                                        ZendenixParam.MultiplierS = CorParam.MultiplierS;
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
        /// No device key is compared: the parameters of every correction device are applied by
        /// OpModeKey to every stored device. With several correction devices, the last one with a
        /// match wins, and stored devices without parameters are skipped.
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
                foreach (LFDeviceType ZendenixLF in Zendenix.LFDevice)
                {
                    foreach (LFDeviceType CorLF in Cor.LFDevice)
                    {
                        {
                            if (ZendenixLF.LFDevice_Parameters != null)
                            {
                                foreach (LFDevice_ParametersType ZendenixParam in ZendenixLF.LFDevice_Parameters)
                                {
                                    foreach (LFDevice_ParametersType CorParam in CorLF.LFDevice_Parameters)
                                    {
                                        if (ZendenixParam.OpModeKey == CorParam.OpModeKey)
                                        {
                                            ZendenixParam.RefDividerB = CorParam.RefDividerB;
                                            ZendenixParam.FreqTypeKey = CorParam.FreqTypeKey;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// As in MergeLFDevice, devices are not paired. Each stored parameter takes six fields from
        /// the first same-mode parameter of each correction device in turn, so the last device with
        /// a match wins.
        /// </summary>
        public static void MergeBitGenDeviceBR18(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Zendenix.BitGenDeviceBR18 == null)
            {
                Zendenix.BitGenDeviceBR18 = Cor.BitGenDeviceBR18;
                return;
            }
            if (Cor.BitGenDeviceBR18 != null)
            {
                foreach (BitGenDeviceBR18Type ZendenixBG in Zendenix.BitGenDeviceBR18)
                {
                    foreach (BitGenDeviceBR18Type CorBG in Cor.BitGenDeviceBR18)
                    {
                        {
                            foreach (BitGenDeviceBR18_ParametersType ZendenixParam in ZendenixBG.BitGenDeviceBR18_Parameters)
                            {
                                foreach (BitGenDeviceBR18_ParametersType CorParam in CorBG.BitGenDeviceBR18_Parameters)
                                {
                                    if (ZendenixParam.OpModeKey == CorParam.OpModeKey)
                                    {
                                        ZendenixParam.Coeffs = CorParam.Coeffs;
                                        ZendenixParam.GenType = CorParam.GenType;
                                        ZendenixParam.LSequence = CorParam.LSequence;
                                        ZendenixParam.NPeriods = CorParam.NPeriods;
                                        ZendenixParam.RateCoeff = CorParam.RateCoeff;
                                        ZendenixParam.Sequence = CorParam.Sequence;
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
        /// Runs the five device merges in order. CBUS settings are not touched here and go through
        /// UpdateCBUS or ApplyCBUS instead.
        /// </summary>
        public static void MergeHardwareSettings(HardwareSettings Zendenix, HardwareSettings Cor)
        {
            if (Cor == null || Zendenix == null)
                return;
            ZENDENIXMerge.MergeCommonParameters(Zendenix, Cor);
            ZENDENIXMerge.MergeConvDevice(Zendenix, Cor);
            ZENDENIXMerge.MergeHFDevice(Zendenix, Cor);
            ZENDENIXMerge.MergeLFDevice(Zendenix, Cor);
            ZENDENIXMerge.MergeBitGenDeviceBR18(Zendenix, Cor);
        }
        /// <summary>
        /// Maps each operation mode key to the FreqTypeKeys of the frequency entries that name that
        /// mode in their ';'-separated OpModeKey. Example: F1 keyed "HQ;MQ" and F2 keyed "HQ" give
        /// HQ to [F1, F2] and MQ to [F1]. A mode with no frequency maps to an empty list, and a
        /// repeated mode key throws from Hashtable.Add.
        /// </summary>
        private static Hashtable GetOpmodes(OperationModesType Zendenix)
        {
            Hashtable SO = new Hashtable();
            foreach (OpModeType opm in Zendenix.OpModes)
            {
                string typo = opm.OpModeKey;
                ArrayList tof = new ArrayList();
                foreach (FrequencyType ft in Zendenix.FrequencyGroup.Frequency)
                {
                    string[] opms = ft.OpModeKey.Split(new char[] { ';' });
                    if (Array.IndexOf(opms, typo) >= 0)
                        tof.Add(ft.FreqTypeKey);
                }
                SO.Add(typo, tof);
            }
            return SO;
        }
    }
}

namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Lets an implementing object expose its PARAMETERS tree through RootNode.
    /// </summary>
    public interface IExtractable
    {
        PARAMETERS RootNode { get; }
    }
}
