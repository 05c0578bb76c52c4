// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Dialogs),
// which no registry serves for net48. Only the members MeetingAssistant calls: a folder picker handed
// on to the framework's own WinForms FolderBrowserDialog. Compiled into MeetingAssistant.
using System;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The folder picked by the last ShowDialog that answered Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public CommonFileDialogResult ShowDialog(Window owner)
        {
            if (!IsFolderPicker)
            {
                throw new NotSupportedException("only the folder picker is used by this program");
            }
            using (var dialog = new Forms.FolderBrowserDialog { SelectedPath = InitialDirectory ?? string.Empty, ShowNewFolderButton = true })
            {
                Forms.DialogResult result = owner == null
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerHandle(new WindowInteropHelper(owner).Handle));
                if (result != Forms.DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        private sealed class OwnerHandle : Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
