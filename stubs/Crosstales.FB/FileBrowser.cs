// Stands in for Crosstales File Browser (Crosstales.FB.FileBrowser): the open-file dialog of the headless host.
// Host entry: while FileBrowser.Instance.IsWaiting, the host answers the open dialog with
// FileBrowser.Instance.HostAnswer(text): one path, or several separated by ';' (only the first unless the
// dialog allows several); an empty text cancels. The answer raises OnOpenFilesComplete on the caller's thread.
using System;
using System.IO;
using System.Linq;

namespace Crosstales.FB
{
    /// <summary>
    /// Handler of a finished open dialog: selected is false on cancel.
    /// </summary>
    public delegate void OpenFilesComplete(bool selected, string singleFile, string[] files);

    /// <summary>
    /// The file dialog: opening one prints its title and filters and waits for the host's answer.
    /// </summary>
    public class FileBrowser
    {
        public static FileBrowser Instance = new FileBrowser();

        public event OpenFilesComplete OnOpenFilesComplete;

        /// <summary>
        /// True while an open dialog waits for its answer.
        /// </summary>
        public bool IsWaiting;

        private bool multiselect;

        /// <summary>
        /// Opens a dialog for one file.
        /// </summary>
        public void OpenSingleFileAsync(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            OpenFilesAsync(title, directory, defaultName, false, extensions);
        }

        /// <summary>
        /// Opens a dialog for one or, with multiselect, several files.
        /// </summary>
        public void OpenFilesAsync(string title, string directory, string defaultName, bool multiselect, params ExtensionFilter[] extensions)
        {
            this.multiselect = multiselect;
            IsWaiting = true;
            string filters = string.Join(", ", extensions.Select(e => e.Name + " (*." + string.Join(", *.", e.Extensions) + ")"));
            Console.WriteLine("FileBrowser: " + title + " [" + filters + "]" + (multiselect ? " (several files)" : ""));
        }

        /// <summary>
        /// The user's answer to the waiting dialog (see the top of this file).
        /// </summary>
        public void HostAnswer(string answer)
        {
            if (!IsWaiting)
            {
                return;
            }
            IsWaiting = false;
            string[] files = answer.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Take(multiselect ? int.MaxValue : 1).Select(Path.GetFullPath).ToArray();
            OnOpenFilesComplete?.Invoke(files.Length > 0, files.Length > 0 ? files[0] : "", files);
        }

        /// <summary>
        /// Shows a folder in the system's file manager; headless, the folder is printed.
        /// </summary>
        public static void ShowFolder(string path)
        {
            Console.WriteLine("FileBrowser: show folder " + path);
        }
    }
}
