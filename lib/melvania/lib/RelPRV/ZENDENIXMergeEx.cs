/*
 * Combines two parameter files into one. The first file is loaded, and the second file's hardware,
 * identification and configuration sections replace the matching ones in it. Multi-mode marker
 * entries are then split, and a history record is added. GetModule finds a bus module by ID
 * prefix, and CorrectMarkersData rewrites the marker array on the object it is given.
 */
namespace melvania.lib.RelPRV
{
    using melvania.lib.RelPRVClasses;
    using System;

    public class ZENDENIXMergeEx : ZENDENIXMerge
    {
        public static CBUSModuleType GetModule(PARAMETERS _ruSca, string _moTtypeToFind)
        {
            foreach (CBUSModuleType _curModule in _ruSca.HardwareConfiguration.CBUS_Configuration)
            {
                // Matching is by prefix of the ID's string form, and the first match in array
                // order wins; null is returned when nothing matches.
                if (_curModule.MODULE_ID.ToString().StartsWith(_moTtypeToFind))
                {
                    return _curModule;
                }
            }
            return null;
        }

        public static PARAMETERS Scanner2Ru(string _ruFile, string _scFile, string _sOper, string _sVer, string _sComment)
        {
            PARAMETERS prars = ZENDENIXMerge.LoadFromFile(_ruFile, false);
            PARAMETERS source = ZENDENIXMerge.LoadFromFile(_scFile, false);
            prars.HardwareConfiguration.DeflectionSystem = source.HardwareConfiguration.DeflectionSystem;
            prars.HardwareConfiguration.Item1 = source.HardwareConfiguration.Item1;
            prars.HardwareConfiguration.Item = source.HardwareConfiguration.Item;
            prars.ScannerIdentification = source.ScannerIdentification;
            prars.Configurations = source.Configurations;
            prars.ParameterFileIdentification = source.ParameterFileIdentification;
            string modulePrefix = "BX";
            // Only the first BX slot in the target is replaced, using the source's first BX
            // module; if the source has none, that slot becomes null, and the null check in the BW
            // loop below skips such a slot.
            CBUSModuleType moduleType = GetModule(source, modulePrefix);
            for (int i = 0; i < prars.HardwareConfiguration.CBUS_Configuration.Length; i++)
            {
                if (prars.HardwareConfiguration.CBUS_Configuration[i].MODULE_ID.ToString().StartsWith(modulePrefix))
                {
                    prars.HardwareConfiguration.CBUS_Configuration[i] = moduleType;
                    break;
                }
            }
            modulePrefix = "BW";
            moduleType = GetModule(source, modulePrefix);
            for (int j = 0; j < prars.HardwareConfiguration.CBUS_Configuration.Length; j++)
            {
                if (prars.HardwareConfiguration.CBUS_Configuration[j] != null && prars.HardwareConfiguration.CBUS_Configuration[j].MODULE_ID.ToString().StartsWith(modulePrefix))
                {
                    prars.HardwareConfiguration.CBUS_Configuration[j] = moduleType;
                    break;
                }
            }
            CorrectMarkersData(prars);
            HistoryItemType newItem = new HistoryItemType();
            newItem.SoftwareVersion = _sVer;
            // The timestamp comes from DateTime.Now.ToString(), so its format follows the current
            // culture.
            newItem.OperationDateTime = DateTime.Now.ToString();
            newItem.OperatorID = _sOper;
            newItem.ZENDENIXDeviceID = prars.ScannerIdentification.ScannerId;
            newItem.ZENDENIXSeqNumber = prars.ScannerIdentification.ScannerRepairSeq;
            newItem.OperationParameters = _sComment;
            // The device ID and repair sequence come from the identification just copied from the
            // second file.
            prars.History = ZENDENIXMerge.UpdateHistory(prars.History, new HistoryItemType[] { newItem }, newItem.OperatorID, prars.ScannerIdentification.ScannerId);
            return prars;
        }

        public static void CorrectMarkersData(PARAMETERS _ruZendenix)
        {
            bool changed = true;
            // Each split replaces the whole array, so the scan restarts from the beginning until a
            // full pass finds no key to split.
            while (changed)
            {
                changed = false;
                for (int i = 0; i < _ruZendenix.Corrections.CMarkerDataGroup.Length; i++)
                {
                    CMarkerDataType entry = _ruZendenix.Corrections.CMarkerDataGroup[i];
                    // Only a semicolon after the first character triggers a split. For example, an
                    // entry keyed "A;B" at index 2 of five is removed, and entries keyed "A" and
                    // "B" are appended at the end, giving six. A key of "A;" also yields an entry
                    // with an empty key, while ";A" is left as it is.
                    if (entry.OpModeKey.IndexOf(';') > 0)
                    {
                        CMarkerDataType[] markerDataGroup = MergeArr<CMarkerDataType>.Remove(_ruZendenix.Corrections.CMarkerDataGroup, i);
                        string[] opModes = entry.OpModeKey.Split(new char[] { ';' });
                        foreach (string opMode in opModes)
                        {
                            CMarkerDataType item = new CMarkerDataType();
                            item.FreqTypeKey = entry.FreqTypeKey;
                            item.MarkerData = entry.MarkerData;
                            item.OpModeKey = opMode;
                            markerDataGroup = MergeArr<CMarkerDataType>.Add(markerDataGroup, item);
                        }
                        _ruZendenix.Corrections.CMarkerDataGroup = markerDataGroup;
                        changed = true;
                        break;
                    }
                }
            }
        }
    }
}
