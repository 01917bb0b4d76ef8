/*
 * Helpers for copying files by type. GetExtensions turns a filter name, or a comma-separated list,
 * into wildcard patterns. FolderCopy takes that pattern list as fileExt, copies each matching file
 * from a source folder into a destination folder, and can repeat this down through every
 * subfolder. GetNearestContainer climbs the visual tree from a UI element to the TreeViewItem that
 * holds it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.IO;

namespace SimpleTunes
{
    public static class Module
    {
        /// <summary>
        /// Filter names match regardless of case because the input is lowercased first. Any
        /// exception raised inside the switch yields an empty list instead of being thrown.
        /// </summary>
        public static List<string> GetExtensions(string strIn)
        {
            var strExtension = strIn.ToLower();
            List<string> results = null;
            try
            {
                // Each named filter maps to a fixed pattern list; "pdf" appears under both image
                // and ebook files, and "amr" under dictation files and ring tones.
                switch (strExtension)
                {
                    case "all files":
                        // A single "*" pattern, which GetFiles matches to every file.
                        results = new List<string>(new[] { "*" });
                        break;
                    case @"common audio files":
                        results = new List<string>(new[] { "*.3gp", "*.aiff", "*.aac", "*.alac", "*.wav", "*.au", "*.flac", "*.m4a", "*.m4p", "*.ogg", "*.ra", "*.rm", "*.mp3", "*.wma" });
                        break;
                    case @"common music files":
                        results = new List<string>(new[] { "*.m4a", "*.m4p", "*.ogg", "*.mp3", "*.wma", "*.aac", "*.flac" });
                        break;
                    case @"common video files":
                        results = new List<string>(new[] { "*.avi", "*.mp4", "*.aaf", "*.asf", "*.cam", "*.flv", "*.m4v", "*.mkv", "*.mov", "*.mpeg", "*.mpg", "*.rm", "*.swf", "*.wmv" });
                        break;
                    case @"common image files":
                        results = new List<string>(new[] { "*.tif*", "*.tiff", "*.jpg", "*.jpeg", "*.pdf", "*.gif", "*.bmp", "*.png", "*.psd", "*.wmf", "*.eps", "*.ai", "*.tga", "*.dib" });
                        break;
                    case @"common ebook files":
                        results = new List<string>(new[] { "*.azw*", "*.bfl", "*.bbk", "*.brn", "*.cbr", "*.epub", "*.lit", "*.mobi", "*.kf8", "*.pdf", "*.prc", "*.rb", "*.txt", "*.chm", "*.ybr*", "*.tr", "*.tr2", "*.tr3", "*.sgf", "*.tpz" });
                        break;
                    case @"common dictation files":
                        results = new List<string>(new[] { "*.act", "*.amr", "*.awb", "*.dct", "*.dss", "*.dvf", "*.msv" });
                        break;
                    case @"ring tones":
                        results = new List<string>(new[] { "*.amr", "*.mmf", "*.mid", "*.m4r", "*.midi" });
                        break;
                    case @"office documents":
                        results = new List<string>(new[] { "*.doc*", "*.xls*", "*.ppt*", "*.mdb", "*.mdw", "*.mde", "*.accd*", "*.grv", "*.one", "*.dot*", "*.xlt*", "*.pot*", "*.xlm", "*.xsf", "*.xsn" });
                        break;
                    case @"pictures":
                        results = new List<string>(new[] { "*.jpg", "*.jpeg" });
                        break;
                    default:
                        results = new List<string>();
                        // Any name not matched above is read as a comma-separated list of
                        // extensions, so "mp3, .wav" yields "*.mp3" and "*.wav"; empty pieces are
                        // skipped.
                        var extensions = strExtension.Split(',');
                        foreach (var s in extensions)
                        {
                            if (!string.IsNullOrEmpty(s))
                            {
                                // The regex removes every character except letters, digits,
                                // underscore, dot, "@" and "-", and then leading dots are trimmed.
                                // For example, " .wav" becomes ".wav", then "wav", giving "*.wav".
                                results.Add("*." + Regex.Replace(s, @"[^\w\.@-]", "").TrimStart('.'));
                            }
                        }
                        break;
                }
            }
            catch
            {
                return new List<string>();
            }
            return results;
        }

        /// <summary>
        /// With copySubDirs true, each subfolder is rebuilt under destDirName by a recursive call
        /// that uses the same pattern list.
        /// </summary>
        public static void FolderCopy(string sourceDirName, string destDirName, bool copySubDirs, List<string> fileExt)
        {
            // Get the subdirectories for the specified directory. 
            var dir = new DirectoryInfo(sourceDirName);
            var dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory does not exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                // Creating the destination first lets CopyTo write into it, and lets recursive
                // calls create nested folders beneath it.
                Directory.CreateDirectory(destDirName);
            }

            // Each pattern is searched separately; a file matching two patterns (such as a tiff
            // under "*.tif*" and "*.tiff") is copied only for the first.
            var copied = new HashSet<string>();
            foreach (var extension in fileExt)
            {
                //LOOP THRU EACH EXTENSION
                var files = dir.GetFiles(extension);
                foreach (var file in files)
                {
                    // The set lives for one call, so it only removes duplicates within this
                    // directory; each subfolder gets its own set.
                    if (!copied.Add(file.Name))
                        continue;
                    var tempPath = Path.Combine(destDirName, file.Name);
                    // Passing false means CopyTo throws if a file of that name already exists at
                    // the destination, and the exception stops the rest of the copy.
                    file.CopyTo(tempPath, false);
                }
            }
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    FolderCopy(subdir.FullName, tempPath, copySubDirs, fileExt);
                }
            }
        }
        /// <summary>
        /// Returns the element itself if it is a TreeViewItem. Returns null when the element is
        /// null or no TreeViewItem lies above it.
        /// </summary>
        public static TreeViewItem GetNearestContainer(UIElement element)
        {
            // Walk up the element tree to the nearest tree view item.
            var container = element as TreeViewItem;
            while ((container == null) && (element != null))
            {
                // If a parent is missing or is not a UIElement, element becomes null and the loop
                // ends with container still null.
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container;
        }

        
    }
}
