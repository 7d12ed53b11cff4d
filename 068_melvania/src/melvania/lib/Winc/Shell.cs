/*
 * Wraps modal shell dialogs for picking a folder, one or more existing files, or a save target.
 * Each helper sets up the dialog, shows it, and returns the chosen path or paths. It returns null
 * when the user closes the dialog with anything other than OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace melvania.lib.Winc
{
    public class Shell
    {
        /// <summary>
        /// Uses the Windows API Code Pack folder picker; an empty caption or initial directory
        /// leaves the dialog's defaults in place.
        /// </summary>
        public static string ChooseDirectory(string caption="", string initialDirectory=null)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            if (!string.IsNullOrEmpty(caption) ) dialog.Title = caption;
            dialog.AllowNonFileSystemItems = true;
            if (!string.IsNullOrEmpty(initialDirectory) ) dialog.InitialDirectory= initialDirectory;
            CommonFileDialogResult x = dialog.ShowDialog();
            if (x!=CommonFileDialogResult.Ok) return null;
            return dialog.FileName;
        }


        /// <summary>
        /// Browsing is limited to the tree under rootdir, and frm owns the dialog so that it stays
        /// modal over that form.
        /// </summary>
        public static string ChooseDirectory(Form frm, string caption, Environment.SpecialFolder rootdir, bool newbtn)
        {
            FolderBrowserDialog d = new FolderBrowserDialog();
            d.RootFolder = rootdir;
            d.ShowNewFolderButton = newbtn;
            DialogResult x = d.ShowDialog(frm);
            if (x != DialogResult.OK)
                return null;
            return d.SelectedPath;
        }

        public static string ChooseFile(string caption, string filter, string fn)
        {
            using (OpenFileDialog browse = new OpenFileDialog())
            {
                browse.Title = caption;
                // An All Files entry is always appended, so filter should be a complete list of
                // description|pattern pairs. FilterIndex is one-based, so 1 selects the caller's
                // first pair.
                browse.Filter = filter + "|All Files (*.*)|*.*";
                browse.CheckFileExists = true;
                browse.CheckPathExists = true;
                browse.FilterIndex = 1;

                // A previous path is split so that the dialog opens in its folder with its file
                // name already filled in.
                if (fn!=null && fn != "")
                {
                    browse.FileName = Path.GetFileName(fn);
                    browse.InitialDirectory = Path.GetDirectoryName(fn);
                }
                // Restores the process's current directory after the dialog closes, so browsing
                // does not change how relative paths resolve elsewhere.
                browse.RestoreDirectory = true;
                DialogResult result = browse.ShowDialog();
                if (result != DialogResult.OK)
                    return null;
                return browse.FileName;
            }
        }

        public static string ChooseFile(string caption, string filter)
        {
            return ChooseFile(caption, filter, "");
        }

        public static string[] ChooseFiles(string caption, string filter)
        {
            using (OpenFileDialog browse = new OpenFileDialog())
            {
                browse.Title = caption;
                browse.Filter = filter + "|All Files (*.*)|*.*";
                browse.FileName="";
                browse.Multiselect = true;
                browse.CheckFileExists = true;
                browse.CheckPathExists = true;
                browse.FilterIndex = 1;
                browse.RestoreDirectory = true;
                DialogResult result = browse.ShowDialog();
                if (result != DialogResult.OK)
                    return null;
                return browse.FileNames;
            }
        }

        public static string ChooseFileForSave(string caption, string filter, string fn)
        {
            int idx;
            return ChooseFileForSave(caption, filter, fn, out idx);
        }

        /// <summary>
        /// idx stays -1 on cancel. Otherwise it holds the one-based filter the user ended on; for
        /// example, with filter "Text|*.txt|CSV|*.csv" the appended All Files entry is 3.
        /// </summary>
        public static string ChooseFileForSave(string caption, string filter, string fn, out int idx)
        {
            idx = -1;
            using (SaveFileDialog browse = new SaveFileDialog())
            {
                
                bool has_fname = fn!=null && fn!="";
                // AddExtension appends the selected filter's extension when the typed name has
                // none, and OverwritePrompt asks before an existing file is replaced.
                browse.AddExtension = true;
                browse.Title = caption;
                browse.Filter = filter + "|All Files (*.*)|*.*";
                browse.FileName = has_fname ? Path.GetFileName(fn) : "";
                browse.CheckPathExists = true;
                browse.OverwritePrompt=true;
                browse.FilterIndex = 1;
                if(has_fname)
                {
                    String per;
                    per=Path.GetDirectoryName(fn);
                    // A directory that no longer exists is ignored, so the dialog falls back to
                    // its own starting folder.
                    if(Directory.Exists(per))
                        browse.InitialDirectory=per;
                }
                browse.RestoreDirectory = true;
                DialogResult result = browse.ShowDialog();
                if (result != DialogResult.OK)
                    return null;
                idx=browse.FilterIndex;
                return browse.FileName;
            }
        }
    }
}
