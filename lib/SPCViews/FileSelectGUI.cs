/*
 * Asks the user for a scan (.c3d) file name to save or a .zendenix parameters file to open, in two
 * variants. The Remote methods browse the media interface through SPCFormSelectFile, and the Local
 * methods use standard WinForms dialogs on the file system. The start folder for zendenix files is
 * the removable drive when the media reports removable media, otherwise a work folder. The c3d
 * methods fall back to the name they were given when the user cancels or a step fails, while the
 * zendenix methods return an empty string or null.
 */
using System;
using System.Windows.Forms;
using System.IO;

using norlania.lib.log;
using norlania.valsato.ispc;


namespace SPCViews
{
    /// <summary>
    /// Класс, помогающий выбору файлов
    /// Директории определяются в зависимости от носителя<para/>
    /// В случае удаленного доступа предлагается выбирать файлы
    /// с помощью отдельного класса.
    /// </summary>
    public class FileSelectGUI
    {
        /// <summary>
        /// Запросить имя файла при удаленном доступе, в случае
        /// удаленного доступа
        /// </summary>
        /// <param name="_logs">log</param>
        /// <param name="scanPath">скан директория</param>
        /// <param name="fn">имя файла</param>
        /// <param name="_media">интерфейс носителя</param>
        /// <param name="_parent">parent</param>
        /// <returns>Имя файла если изменилось</returns>
        public static string ModifyC3DFileNameRemote(FormLogs _logs, string scanPath, string fn, ISPCMedia _media, Form _parent)
        {
            // The selector lists *.c3d files of scanPath through _media, offering fn as the
            // proposed name.
            SPCFormSelectFile fileSelector = new SPCFormSelectFile();
            fileSelector.files = _media;
            fileSelector.Caption = "Choose name of file";
            fileSelector.Mask = "*.c3d";
            fileSelector.FDirectory = scanPath;
            // A failure inside the selector is written to both the info and error logs and not
            // rethrown, so the caller gets back the name it passed in.
            try
            {
                fn = fileSelector.SelectFile(_parent, fn);
            }
            catch (Exception ex)
            {
                _logs.logInf.WriteLine("Exception during GetScanFileName");
                _logs.logErr.WriteLine("Exception during GetScanFileName {0}", ex);
            }
            return fn;
        }

        /// <summary>
        /// Метод запрашивает файл zendenix с носителя
        /// </summary>
        /// <returns></returns>
        public static string GetZendenixFileNameRemote(ModelWrapper _modelWrapper,Form _parent)
        {
            string zendenixDir = "";
            // Any exception while asking the media for the folder ends the method with an empty
            // string before any selector is shown.
            try
            {
                if (_modelWrapper.media.IsMediaRemovable())
                {
                    zendenixDir = _modelWrapper.media.GetRemovableDrive();
                }
                else
                {
                    zendenixDir = _modelWrapper.media.GetWorkFolder();
                }
            }
            catch
            {
                return "";
            }
            string checkZendenixDir = zendenixDir;

            // The list is only used to test for zendenix files; since checkZendenixDir equals zendenixDir, the
            // folder chosen above is kept either way.
            if (0 != _modelWrapper.media.GetFilesList(checkZendenixDir, "*.zendenix").Length)
            {
                zendenixDir = checkZendenixDir;
            }
            SPCFormSelectFile fileSelector = new SPCFormSelectFile();
            fileSelector.files = _modelWrapper.media;
            fileSelector.Caption = "Choose name of file";
            fileSelector.Mask = "*.zendenix";
            fileSelector.FDirectory = zendenixDir;
            // The selector starts with an empty name, and its return value is passed back
            // unchanged.
            return fileSelector.SelectFile(_parent, "");

        }

        /// <summary>
        /// Запросить имя файла при локальном доступе
        /// </summary>
        public static string ModifyC3DFileNameLocal(FormLogs _logs, string _dir, string _fn, Form _parent)
        {
            SaveFileDialog saveFileDialogEx = new SaveFileDialog();
            saveFileDialogEx.Filter = "Save scan file (*.c3d)|*.c3d";
            saveFileDialogEx.FileName = _fn;
            saveFileDialogEx.InitialDirectory = _dir;
            System.Windows.Forms.DialogResult saveDlgRes = saveFileDialogEx.ShowDialog(_parent);
            if (DialogResult.OK == saveDlgRes)
            {
                // An existing file at the chosen path is deleted at once, before the caller writes
                // anything. If deletion fails, the reason is logged and the old name _fn is
                // returned instead of the chosen one.
                if(File.Exists(saveFileDialogEx.FileName))
                {
                    try
                    {
                        File.Delete(saveFileDialogEx.FileName);
                    }
                    catch(Exception ex)
                    {
                        _logs.logInf.WriteLine("File {0} exists, error deleting {1}",saveFileDialogEx.FileName,ex.Message);
                        return _fn;
                    }
                }
                return saveFileDialogEx.FileName;
            }
            // Cancel or any other dialog result keeps the name that was passed in.
            return _fn;
        }

        public static string GetZendenixFileNameLocal(FormLogs _logs, ModelWrapper _modelWrapper,Form _parent)
        {
            OpenFileDialog openDlg = new OpenFileDialog();

            openDlg.Title = "Select parameters file";
            openDlg.CheckFileExists = true;
            openDlg.CheckPathExists = true;
            openDlg.FilterIndex = 1;
            if (_modelWrapper.media.IsMediaRemovable())
            {
                openDlg.InitialDirectory = _modelWrapper.media.GetRemovableDrive();
            }
            else
            {
                // Here the work folder comes from the wrapper itself, not from its media object as
                // in GetZendenixFileNameRemote.
                openDlg.InitialDirectory = _modelWrapper.GetWorkFolder();
            }
            openDlg.RestoreDirectory = true;
            openDlg.Filter = "Select zendenix file (*.zendenix)|*.zendenix";

            System.Windows.Forms.DialogResult dlgResult = openDlg.ShowDialog(_parent);

            // Null comes back when the dialog is cancelled or the chosen path no longer exists at
            // that moment.
            if (DialogResult.OK == dlgResult && System.IO.File.Exists(openDlg.FileName))
            {
                return openDlg.FileName;
            }
            return null;
        }
    }

}
