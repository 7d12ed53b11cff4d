/*
 * Writes PARAMETERS objects to XML files and reads them back with XmlSerializer, and builds the
 * history section stored with them. UpdateHistory copies an existing history, appends new items
 * and stamps the last item with the operator, device, version and current time.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Cryptography;
using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{

    public class ZENDENIXMerge
    {
        /// <summary>
        /// Сохраняет параметры в файле.
        /// </summary>
        /// <param name="_file">Полный путь для сохранения файла параметров.</param>
        /// <param name="_prs">Параметры.</param>
        public static void SaveToFile(string _file, PARAMETERS _prs)
        {
            // The object is assigned to its own Parameters member before it is written.
            _prs.Parameters = _prs;
            using (Stream _out = new FileStream(_file, FileMode.Create, FileAccess.Write))
            {
                XmlWriterSettings _sets = new XmlWriterSettings();
                // The output is UTF-8, and FileMode.Create replaces any existing file.
                _sets.Encoding = UTF8Encoding.UTF8;
                using (XmlWriter _xtw = XmlTextWriter.Create(_out, _sets))
                {
                    // The serializer uses the runtime type, so a subclass of PARAMETERS is written
                    // with its own members.
                    XmlSerializer _ser = new XmlSerializer(_prs.GetType());
                    _ser.Serialize(_xtw, _prs);
                }
            }
        }

        public static PARAMETERS LoadFromFile(string _file, bool _med)
        {
            using (Stream _in = new FileStream(_file, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer _ser = new XmlSerializer(typeof(PARAMETERS));
                // The using block closes the stream even when Deserialize throws on a missing
                // element or malformed XML.
                PARAMETERS r = (PARAMETERS)_ser.Deserialize(_in);
                return r;
            }
        }
        // добавляет операторов и сбрасывает номер ревизии
        public static HistoryType UpdateHistory(HistoryType _oHistory, HistoryItemType[] _aNew2Add, string _sOperID, string _sScanID)
        {
            // A new HistoryType is built instead of changing _oHistory; only its version and item
            // array are carried over.
            HistoryType _ht = new HistoryType();

            if (_oHistory != null)
            {
                // сбрасываем номер ревизии, пользователя, дату и время
                _ht.HistorySectionVersion = _oHistory.HistorySectionVersion;

                if (_oHistory.HistoryItem != null)
                    _ht.HistoryItem = _oHistory.HistoryItem;
            }
            // When old and new items both exist, they are joined with the old items first, so the
            // last new item ends up last; when only one side exists, that array is used as is.
            if (_aNew2Add != null)
                _ht.HistoryItem = MergeArr<HistoryItemType>.Merge(_ht.HistoryItem, _aNew2Add);

            // The last element is stamped, so at least one item must exist after the merge.
            _ht.HistoryItem[_ht.HistoryItem.Length - 1].OperatorID = _sOperID;
            _ht.HistoryItem[_ht.HistoryItem.Length - 1].ZENDENIXDeviceID = _sScanID;


            // SoftwareVersion receives the history section version as text and replaces whatever
            // the item held.
            _ht.HistoryItem[_ht.HistoryItem.Length - 1].SoftwareVersion = _ht.HistorySectionVersion.ToString(); // не баг

            // The time is local and formatted by the current culture.
            _ht.HistoryItem[_ht.HistoryItem.Length - 1].OperationDateTime = DateTime.Now.ToString();

            return _ht;
        }
    }
}
