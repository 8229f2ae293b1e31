// Working replacement of the Windows API Code Pack file dialogs: hands on to the Windows Forms
// OpenFileDialog. Only the members MoviePoster calls.
using System;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Shows a Windows Forms FolderBrowserDialog when IsFolderPicker is set, and otherwise an
    /// OpenFileDialog. OK becomes Ok and anything else becomes Cancel. The chosen path is kept for
    /// FileAsShellObject, which throws until something has been chosen.
    /// </summary>
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public abstract class CommonFileDialog
    {
        // The Windows Forms dialogs are there wherever the program runs.
        public static bool IsPlatformSupported
        {
            // This is always true in this stub, whereas the Code Pack checks the Windows version.
            get { return true; }
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        private string fileName;

        public bool IsFolderPicker { get; set; }
        public bool EnsureReadOnly { get; set; }
        // Windows Forms lists file-system items only.
        public bool AllowNonFileSystemItems { get; set; }
        public bool Multiselect { get; set; }
        public bool EnsurePathExists { get; set; }
        public string DefaultFileName { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.Description = Title;
                    dialog.SelectedPath = InitialDirectory;
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }
                    fileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.ReadOnlyChecked = EnsureReadOnly;
                dialog.Multiselect = Multiselect;
                dialog.CheckPathExists = EnsurePathExists;
                dialog.FileName = DefaultFileName;
                dialog.InitialDirectory = InitialDirectory;
                dialog.Title = Title;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                fileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        // The chosen item: a ShellContainer for a folder, a plain ShellObject for a file.
        public ShellObject FileAsShellObject
        {
            get
            {
                if (fileName == null)
                {
                    throw new InvalidOperationException("No item has been chosen.");
                }
                return Directory.Exists(fileName) ? new ShellContainer(fileName) : new ShellObject(fileName);
            }
        }
    }
}
