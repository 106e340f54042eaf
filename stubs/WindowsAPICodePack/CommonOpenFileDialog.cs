// Replaces the outside library Microsoft.WindowsAPICodePack (Dialogs): the open dialog, shown as a FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        /// <summary>Folder used when InitialDirectory is empty.</summary>
        public string DefaultDirectory { get; set; }
        public string InitialDirectory { get; set; }
        /// <summary>The chosen folder.</summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Always shows a folder browser and ignores IsFolderPicker, whereas the Windows API Code
        /// Pack dialog lets the user pick files when IsFolderPicker is false.
        /// </summary>
        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            IWin32Window owner = ownerWindowHandle == IntPtr.Zero ? null : Control.FromHandle(ownerWindowHandle);
            string start = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
            DialogResult result;
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = start ?? "";
                result = dialog.ShowDialog(owner);
                FileName = dialog.SelectedPath;
            }
            return result == DialogResult.OK ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
