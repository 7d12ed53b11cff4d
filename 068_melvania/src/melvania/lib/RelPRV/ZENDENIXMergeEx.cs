/*
 * Merges a scanner parameter file into an RU parameter file. Scanner2Ru loads both files and
 * copies the deflection system, hardware items, identification, configurations and file
 * identification from the scanner file. It then swaps in the scanner's CBUS modules whose
 * MODULE_ID starts with BX and BW, splits marker correction groups and appends a history entry.
 * GetModule does the module lookup and CorrectMarkersData does the splitting; the merged object is
 * returned and not saved.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography;
using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
    public class ZENDENIXMergeEx : ZENDENIXMerge
    {
        /// <summary>
        /// Returns the first CBUS module whose MODULE_ID text starts with the prefix, or null when
        /// none matches.
        /// </summary>
        public static CBUSModuleType GetModule(PARAMETERS _ruSca, string _moTtypeToFind)
        {
            foreach (var v in _ruSca.HardwareConfiguration.CBUS_Configuration)
                if (v.MODULE_ID.ToString().StartsWith(_moTtypeToFind))
                    return v;

            return null;
        }
        public static void CorrectMarkersData(PARAMETERS _ruZendenix)
        {
            for(int i = 0; i < _ruZendenix.Corrections.CMarkerDataGroup.Length; i++)
            {
                CMarkerDataType _cg = _ruZendenix.Corrections.CMarkerDataGroup[i];
                // A key is split only when a semicolon appears after its first character; a key
                // "A;B" becomes two groups, "A" and "B", that share FreqTypeKey and MarkerData.
                if ( _cg.OpModeKey.IndexOf(';') > 0 )
                {
                    // The original group is removed and its copies are appended at the end, so the
                    // order of the groups changes.
                    CMarkerDataType[] _ru = MergeArr<CMarkerDataType>.Remove(_ruZendenix.Corrections.CMarkerDataGroup, i);

                    string[] _dataParts = _cg.OpModeKey.Split(';');
                    foreach (var opms in _dataParts )
                    {
                        CMarkerDataType _cm = new CMarkerDataType();
                        _cm.FreqTypeKey = _cg.FreqTypeKey;
                        _cm.MarkerData = _cg.MarkerData;
                        _cm.OpModeKey = opms;
                        _ru = MergeArr<CMarkerDataType>.Add(_ru, _cm);
                    }

                    _ruZendenix.Corrections.CMarkerDataGroup = _ru;
                    // After the loop increment the scan restarts at index 0 on the replaced array;
                    // the split parts contain no semicolons, so the loop eventually ends.
                    i = -1;
                }
            }

        }
        public static PARAMETERS Scanner2Ru(string _ruFile, string _scFile, string _sOper, string _sVer, string _sComment)
        {

            PARAMETERS _ruPar = LoadFromFile(_ruFile, false);
            PARAMETERS _scPar = LoadFromFile(_scFile, false);

            // overwrite РУ модули сканатора с того, в который объединяемт
            _ruPar.HardwareConfiguration.DeflectionSystem = _scPar.HardwareConfiguration.DeflectionSystem;
            // Item1 and Item are taken whole from the scanner file.
            _ruPar.HardwareConfiguration.Item1 = _scPar.HardwareConfiguration.Item1;
            _ruPar.HardwareConfiguration.Item = _scPar.HardwareConfiguration.Item;

            _ruPar.ScannerIdentification = _scPar.ScannerIdentification;
            _ruPar.Configurations = _scPar.Configurations;
            _ruPar.ParameterFileIdentification = _scPar.ParameterFileIdentification;

            string _moTtypeToFind = "BX";

            // If the scanner file has no BX module, null is stored in the RU slot that held one.
            CBUSModuleType _cbusModToMove = GetModule(_scPar, _moTtypeToFind);

            // Only the first matching RU slot is replaced.
            for (int i = 0; i < _ruPar.HardwareConfiguration.CBUS_Configuration.Length; i++)
                if (_ruPar.HardwareConfiguration.CBUS_Configuration[i].MODULE_ID.ToString().StartsWith(_moTtypeToFind))
                {
                    _ruPar.HardwareConfiguration.CBUS_Configuration[i] = _cbusModToMove;
                    break;
                }

            _moTtypeToFind = "BW";

            _cbusModToMove = GetModule(_scPar, _moTtypeToFind);

            // The null check skips a slot that the BX step may have set to null.
            for (int i = 0; i < _ruPar.HardwareConfiguration.CBUS_Configuration.Length; i++)
                if (_ruPar.HardwareConfiguration.CBUS_Configuration[i] != null &&
                    _ruPar.HardwareConfiguration.CBUS_Configuration[i].MODULE_ID.ToString().StartsWith(_moTtypeToFind))
                {
                    _ruPar.HardwareConfiguration.CBUS_Configuration[i] = _cbusModToMove;
                    break;
                }

            // The marker groups are split on the merged RU data.
            CorrectMarkersData(_ruPar);


            HistoryItemType _hit = new HistoryItemType();

            _hit.SoftwareVersion = _sVer;
            _hit.OperationDateTime = DateTime.Now.ToString();
            _hit.OperatorID = _sOper;

            // The device ID and the repair sequence come from the identification that was just
            // copied from the scanner file.
            _hit.ZENDENIXDeviceID = _ruPar.ScannerIdentification.ScannerId;
            _hit.ZENDENIXSeqNumber = _ruPar.ScannerIdentification.ScannerRepairSeq;
            _hit.OperationParameters = _sComment;

            // UpdateHistory stamps this item, since it is the last one, and replaces its
            // SoftwareVersion with the history section version.
            _ruPar.History = UpdateHistory(_ruPar.History, new HistoryItemType[] { _hit }, _hit.OperatorID, _ruPar.ScannerIdentification.ScannerId);
            return _ruPar;
        }
    }
}
