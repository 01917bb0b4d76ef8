using System.Windows.Forms;

namespace Simple.ControlLibrary
{
    public static class Dialogs
    {
        // Returns the chosen folder, or an empty string when cancelled.
        public static string BrowseFolder(string folder, string description)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = folder;
                dialog.Description = description;

                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.SelectedPath;

                return string.Empty;
            }
        }

        // Returns the chosen path, or an empty string when cancelled. defaultExt may be a mask such as "*.m3u".
        public static string SaveDialog(string fileName, string filter, string defaultExt)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.FileName = fileName;
                dialog.Filter = filter;
                dialog.DefaultExt = defaultExt.Replace("*.", "");

                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.FileName;

                return string.Empty;
            }
        }
    }
}
