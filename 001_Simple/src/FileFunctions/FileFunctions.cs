/*
 * Handles Windows file chores through static helpers: sorting file names into categories by
 * extension, recycling, deleting and showing properties through shell32, lock checks and moves,
 * building unique, numbered and temporary names, creating, copying and searching folders, reading
 * text files, string and XML conversions, and a registry lookup. FileTypes decides everything from
 * the text after the last dot. Files and Folders call into each other, e.g. TempFileExt takes its
 * folder from Folders.TempFolderPath and its name from FileTypes.SetType, while IsFolder builds on
 * Files.IsFullPath and GetFileFolder. Paths are split on backslashes only. None of the classes
 * keeps state; each call depends only on its arguments and the system it runs on.
 */
#region Namespaces Using
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Security.AccessControl;



using Simple.FileEditor;



#endregion

namespace Simple.FileFunctions
{
    /// <summary>
    /// Each constant is a comma-separated list of lowercase extensions without dots, matched by
    /// IsInType; a name can belong to several lists, so the check order in GetFileType decides
    /// which category wins.
    /// </summary>
    public static class FileTypes
    {
        public const string TypeTextSave = "pdf,doc,ppt,xls,htm,rtf";
        public const string TypeImage = "jpg,jpeg,gif,png,bmp,tif,ico";
        public const string TypeMultiFrame = "tif,pdf";
        public const string TypeAccess = "mdb,acc";
        public const string TypeOffice = "doc,xls,ppt,mpp,vsd";
        public const string TypePDF = "pdf";
        public const string TypeTIFF = "tif";
        public const string TypePNG = "png";
        public const string TypeGIF = "gif";
        public const string TypeBMP = "bmp";
        public const string TypeJPEG = "jpg,jpe";      
        public const string TypePDFConvertible = "doc,xls,ppt,htm,txt,mht,rtf,xml";
        public const string TypeWeb = "htm,xml,pdf,asp,php,odt,ods,odp,odg,odf,php,xps";
        public const string TypeTextView = "txt,csv,tsv,idx,log,aud";
        public const string TypeAudio = "mp3,wav,mid,fla,m4a";
        public const string TypeVideo = "avi,mov,mp4,rm,asf,wmv,mpg";
        public const string TypeConfig = "sic,xml,tmp";
        public const string TypeWebViewable = "htm,xml,pdf,asp,php,odt,ods,odp,odg,odf,php,xps,txt,csv,tsv,idx,log,aud,mp3,wav,mid,fla,m4a,avi,mov,mp4,rm,asf,wmv,mpg,doc,xls,ppt,mpp,vsd";


        /// <summary>
        /// Both sides are cut to three characters before comparing, so "photo.jpeg" yields "jpe"
        /// and matches "jpe" in TypeJPEG as well as "jpeg" in TypeImage. The match is
        /// case-sensitive against the lowercase lists, and GetFileExtension already lowercases the
        /// extension.
        /// </summary>
        public static bool IsInType(string fName, string fTypes)
        {
            if (string.IsNullOrEmpty(fName))
                return false;

            var ext = GetFileExtension(fName);
            if (ext.Length > 3)
                ext = ext.Substring(0, 3);


            // GetFileExtension returns empty for a dotless name longer than four characters, and
            // then the whole name is compared, so it matches only if it equals a listed type; a
            // bare "pdf" is already returned as its own extension.
            if (ext.Length == 0)
                ext = fName;

            return fTypes.Split(',').Any(t => (t.Length > 3 ? t.Substring(0, 3) : t) == ext);
        }

       public enum DocFileTypes
        {
            PDF,
            PDFA,
            TIFF,
            JPEG,
            GIF,
            PNG,
            BMP,
            IMAGE,
            OFFICE,
            TEXT,
            AUDIO,
            VIDEO,
            WEB,
            OTHER,
            NONE
        };

        /// <summary>
        /// Narrow types are tested before the wider lists that contain them, so "scan.tif" gives
        /// TIFF rather than IMAGE and "a.pdf" gives PDF rather than WEB. PDFA and NONE are never
        /// returned here; anything unmatched is OTHER.
        /// </summary>
        public static DocFileTypes GetFileType(string fName)
        {
            if (IsInType(fName, TypeTIFF))
                return DocFileTypes.TIFF;

            if (IsInType(fName, TypePDF))
                return DocFileTypes.PDF;

            if (IsInType(fName, TypeJPEG))
                return DocFileTypes.JPEG;

            if (IsInType(fName, TypeGIF))
                return DocFileTypes.GIF;

            if (IsInType(fName, TypePNG))
                return DocFileTypes.PNG;

            if (IsInType(fName, TypeBMP))
                return DocFileTypes.BMP;

            if (IsInType(fName, TypeImage))
                return DocFileTypes.IMAGE;

            if (IsInType(fName, TypeOffice))
                return DocFileTypes.OFFICE;

            if (IsInType(fName, TypeAudio))
                return FileTypes.DocFileTypes.AUDIO;

            if (IsInType(fName, TypeVideo))
                return FileTypes.DocFileTypes.VIDEO;

            if (IsInType(fName, TypeTextView))
               return FileTypes.DocFileTypes.TEXT;

            if (IsInType(fName, TypeWeb))
                return FileTypes.DocFileTypes.WEB;



            return DocFileTypes.OTHER;
        }

        /// <summary>
        /// Returns the lowercased text after the last dot, e.g. "C:\a\Report.PDF" gives "pdf". A
        /// dot at index 0 doesn't count, a dotless string of up to four characters is returned as
        /// is as a bare extension, and longer dotless strings give empty. filePath must not be
        /// null.
        /// </summary>
        public static string GetFileExtension(string filePath)
        {
            int i = filePath.LastIndexOf(".");

            if (i > 0)
                return filePath.Substring(i + 1).ToLower();


            if (filePath.Length > 4)
                return string.Empty;
            else
                return filePath;

        }

        /// <summary>
        /// fileExt is given without a dot: "a.tmp" with "pdf" gives "a.pdf", and "readme" gives
        /// "readme.pdf".
        /// </summary>
        public static string SetType(string filePath, string fileExt)
        {
            int i = filePath.LastIndexOf(".");
            string filePath2 = string.Empty;


            if (i > 0)
                filePath2 = filePath.Substring(0, i)+"."+fileExt;
            else
                filePath2 = filePath + "." + fileExt;

            return filePath2;

        }

        public static bool IsMultiPage(DocFileTypes fType)
        {
            if (fType == FileTypes.DocFileTypes.TIFF || fType == FileTypes.DocFileTypes.PDF ||
                fType == FileTypes.DocFileTypes.PDFA)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Goes through GetFileType, which never yields PDFA, so by name only .tif and .pdf files
        /// count as multi-page.
        /// </summary>
        public static bool IsMultiPage(string filePath)
        {

            DocFileTypes iType = GetFileType(filePath);
           
            return IsMultiPage(iType);

        }
    }





    public static class Files
    {

        #region ShellFunctions   
 

        /// <summary>
        /// CharSet.Auto here and on SHELLEXECUTEINFO makes the entry point and the string fields
        /// use the same character width.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        // Code for the ShellExecuteEx API call

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHELLEXECUTEINFO
        {
            /// <summary>
            /// Fields follow the native structure's order and types, so they can't be reordered;
            /// cbSize must hold the marshalled size, which ShowFileProperties sets from
            /// Marshal.SizeOf.
            /// </summary>
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        // Code that setup the SHELLEXECUTEINFO structure for an API call to ShellExecuteEx
        public static void ShowFileProperties(string Filename)
        {
            bool bRes;

            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
            info.cbSize = Marshal.SizeOf(info);
            // The "properties" verb opens the shell's properties dialog for the file and works
            // only with SEE_MASK_INVOKEIDLIST set in fMask.
            info.lpVerb = "properties";
            info.lpFile = Filename;
            info.nShow = SW_SHOW;
            info.fMask = SEE_MASK_INVOKEIDLIST;
            bRes = ShellExecuteEx(ref info);

        }

        private const int SW_SHOW = 5;
        private const uint SEE_MASK_INVOKEIDLIST = 12;


        #endregion

        #region SendToTrash
        /// <summary>
        /// Bit values are OR-ed into SHFILEOPSTRUCT.fFlags; the ushort base type matches the native
        /// 16-bit flags field.
        /// </summary>
        [Flags]
        public enum FileOperationFlags : ushort
        {
            FOF_SILENT = 0x0004,
            FOF_NOCONFIRMATION = 0x0010, //Don't prompt the user.
            FOF_ALLOWUNDO = 0x0040,
            FOF_SIMPLEPROGRESS = 0x0100,
            FOF_NOERRORUI = 0x0400,
            FOF_WANTNUKEWARNING = 0x4000
        }

        public enum FileOperationType : uint
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004,
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        private struct SHFILEOPSTRUCT
        {
            /// <summary>
            /// pFrom is a list of paths closed by an extra null character; Send and deleteFile pass
            /// one path followed by two '\0' characters so the shell sees exactly one entry.
            /// </summary>
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public FileOperationType wFunc;
            public string pFrom;
            public string pTo;
            public FileOperationFlags fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        /// <summary>
        /// Always a delete, with FOF_ALLOWUNDO added to whatever flags are passed, so the shell
        /// recycles the item when it can. Returns true only when SHFileOperation returns 0; any
        /// managed exception, such as a marshalling failure, becomes false.
        /// </summary>
        public static bool Send(string path, FileOperationFlags flags)
        {
            try
            {
                var fs = new SHFILEOPSTRUCT
                {
                    wFunc = FileOperationType.FO_DELETE,
                    pFrom = path + '\0' + '\0',
                    fFlags = FileOperationFlags.FOF_ALLOWUNDO | flags
                };

                return SHFileOperation(ref fs) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Used by Delete: no confirmation prompt, but the shell warns before an item that can't be
        /// recycled is erased permanently.
        /// </summary>
        public static bool Send(string path)
        {
            return Send(path, FileOperationFlags.FOF_NOCONFIRMATION | FileOperationFlags.FOF_WANTNUKEWARNING);
        }



        public static bool MoveToRecycleBin(string path)
        {
            // Adds silence and suppresses error dialogs on top of no confirmation, so recycling
            // runs without any UI.
            return Send(path, FileOperationFlags.FOF_SILENT | FileOperationFlags.FOF_NOCONFIRMATION | FileOperationFlags.FOF_NOERRORUI);
        }

        /// <summary>
        /// Same flags as MoveToRecycleBin but sent through deleteFile, which doesn't add
        /// FOF_ALLOWUNDO, so the item is deleted permanently instead of recycled.
        /// </summary>
        public static bool DeleteCompletelySilent(string path)
        {
            return deleteFile(path, FileOperationFlags.FOF_SILENT | FileOperationFlags.FOF_NOCONFIRMATION | FileOperationFlags.FOF_NOERRORUI);
        }

        private static bool deleteFile(string path, FileOperationFlags flags)
        {
            try
            {
                var fs = new SHFILEOPSTRUCT
                {
                    wFunc = FileOperationType.FO_DELETE,
                    pFrom = path + '\0' + '\0',
                    fFlags = flags
                };

                return SHFileOperation(ref fs) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }



        #endregion

        #region File Testing
        /// <summary>
        /// Opening with FileShare.None fails while any other handle is open, and any IOException
        /// counts as in use; because FileNotFoundException is an IOException, a missing file also
        /// reports true. Other exceptions, such as UnauthorizedAccessException, aren't caught.
        /// </summary>
        [DebuggerHidden]
        public static bool IsFileInUse(string filePath)
        {
            FileStream stream = null;
            var file = new FileInfo(filePath);

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
        /// <summary>
        /// Returns false at once if the file is free; otherwise polls every Interval milliseconds
        /// while it stays in use and budget remains, then reports the final state. With the
        /// defaults of 1000 and 100 the budget goes 1000, 900 down to 100, giving at most ten
        /// sleeps, about one second.
        /// </summary>
        public static bool WaitForFileInUse(string filePath, int MaxWait = 1000, int Interval = 100)
        {

            if (IsFileInUse(filePath))
            {
                for (int w = MaxWait; IsFileInUse(filePath) & w > 0; w -= Interval)
                {
                    Thread.Sleep(Interval);
                }

                return IsFileInUse(filePath);

            }
            return false;

        }

        /// <summary>
        /// Turning off protection makes the file take the inheritable permissions of its folder;
        /// the second argument is ignored when the first is false. Move calls this so a moved file
        /// gets the permissions of its new folder.
        /// </summary>
        public static void ForceInherit(string filePath)
        {
            FileSecurity fs = File.GetAccessControl(filePath);
            fs.SetAccessRuleProtection(false, false);
            File.SetAccessControl(filePath, fs);
        }

        /// <summary>
        /// Failures come back as a returned Exception instead of being thrown, and null means
        /// success. With an existing Dest and Replace true, the source is checked first
        /// (IsFileInUse also reports a missing source) before Dest is deleted; with Replace false
        /// nothing is touched. If ForceInherit throws, the file has already moved but the exception
        /// is still returned.
        /// </summary>
        public static Exception Move(string Source, string Dest, bool Replace = true, bool Inherit = true)
        {

            try
            {

                if (File.Exists(Dest))
                {
                    if (Replace && IsFileInUse(Source))
                        return new Exception("Source file is missing or in use");
                    else if (Replace)
                        File.Delete(Dest);
                    else
                        return new Exception("Destination file exists");
                }

                File.Move(Source, Dest);

                if (Inherit)
                    ForceInherit(Dest);

                return null;

            }

            catch (Exception e)
            {
                return e;

            }

        }

        /// <summary>
        /// Needs a drive colon or a double backslash, a string FileInfo accepts, and no existing
        /// directory by that name: "C:\data\a.txt" gives true even if the file doesn't exist,
        /// "C:\Windows" gives false because it is a folder, and "a.txt" gives false.
        /// </summary>
        public static bool IsFullPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;

            if ((filePath.Contains(":") || filePath.Contains("\\\\")) &&  IsValidFilename(filePath) && !Directory.Exists(filePath))
                return true;

            return false;
        }

        /// <summary>
        /// Only backslashes separate: "C:\data\a.txt" gives "a.txt", while "a.txt" or "\a.txt" give
        /// empty because no backslash is found past index 0.
        /// </summary>
        public static string GetFileName(string filePath)
        {

            int i = filePath.LastIndexOf("\\");

            if (i > 0)
                return filePath.Substring(i + 1);

            return string.Empty;

        }
        /// <summary>
        /// For a full path, returns what precedes the last backslash, so "C:\data\a.txt" gives
        /// "C:\data" and "C:\a.txt" gives "C:". An existing directory is returned with one trailing
        /// backslash removed; anything else, including an empty string, gives empty.
        /// </summary>
        public static string GetFileFolder(string filePath)
        {
            if (IsFullPath(filePath) )
            {

                int i = filePath.LastIndexOf("\\");

                if (i > 0)
                    return filePath.Substring(0, i);

                return string.Empty;


            }

            else if (Directory.Exists(filePath))
            {
                if (filePath.Substring(filePath.Length -1) == "\\")
                    filePath = filePath.Substring(0, filePath.Length -1);
                
                return filePath;


            }


            else
                return string.Empty;

        }

        /// <summary>
        /// Only asks whether the FileInfo constructor accepts the string; nothing is read from
        /// disk. Null raises ArgumentNullException, which is an ArgumentException and so gives
        /// false.
        /// </summary>
        public static bool IsValidFilename(string filePath)
        {
            bool valid = false;

            try
            {
                new FileInfo(filePath);
                valid = true;
            }
            catch (ArgumentException)
            {
            }
            catch (PathTooLongException)
            {
            }
            catch (NotSupportedException)
            {
            }


            return valid;
        }

        /// <summary>
        /// Uses the characters invalid anywhere in a path, so backslashes and colons are kept;
        /// "a|b" with "_" gives "a_b", and an empty ReplaceWith deletes them.
        /// </summary>
        public static string ReplaceInvalidFileChars(string filePath, string ReplaceWith)
        {
           
            char[] badChars = Path.GetInvalidPathChars().ToArray();
            string tmpPath = filePath;

            for (int i=0; i< badChars.Length; i++)
                tmpPath = tmpPath.Replace(badChars[i].ToString(), ReplaceWith);

            return tmpPath;

        }


        /// <summary>
        /// Returns an unused path with the given extension inside the temp subfolder, without
        /// leaving a file at it. fileExt may be a bare extension or a name with a dot, so
        /// "report.PDF" becomes "pdf".
        /// </summary>
        public static string TempFileExt(string fileExt, string SubFolder = "Example Vendor")
        {
            var tFile = string.Empty;
            var tPath = string.Empty;
            var tFolder = Folders.TempFolderPath(SubFolder);
            

            if (fileExt.Contains("."))
                fileExt = FileTypes.GetFileExtension(fileExt);

             // GetTempFileName creates an empty .tmp file; its extension is swapped and, unless
             // SubFolder is empty, the name is placed in the subfolder, and the loop repeats while
             // that candidate already exists.
             while (tFile.Length == 0 || File.Exists(tPath))
                {

                    tFile = System.IO.Path.GetTempFileName();
                    tPath = FileTypes.SetType(tFile, fileExt);
                    if (!string.IsNullOrEmpty(SubFolder))
                        tPath = tFolder + "\\" + GetFileName(tPath);

              }

                // The temp file is moved onto the chosen path and then deleted, so neither it nor
                // the original .tmp name is left on disk.
                File.Move(tFile, tPath);
                File.Delete(tPath);
                return tPath;
            }

        
        #endregion
        
        public static string UniqueFile(string filePath, int numLen, string sep, bool numberFirst)
         {
        
             //Check if the filePath is unique, if not, add sep + a number padded to numLen digits (e.g. -001).
             //With numberFirst the number is added even to the first candidate.
        
             int dot = filePath.LastIndexOf(".");
             // A dot that comes before the last backslash belongs to a folder name, so
             // "C:\v1.2\notes" is treated as having no extension.
             if (dot < filePath.LastIndexOf("\\"))
                 dot = -1;
             string fName = dot < 0 ? filePath : filePath.Substring(0, dot);
             // GetFileExtension lowercases the extension, so numbered candidates for "Report.PDF"
             // end in ".pdf".
             string fExt = dot < 0 ? "" : "." + FileTypes.GetFileExtension(filePath);
             string filePath2;
            
             int i =1;
        
              // Without numberFirst an unused filePath is returned unchanged. Example with numLen
              // 3 and sep "-": if "r.txt" and "r-001.txt" exist, the loop tries "r-001.txt", then
              // "r-002.txt" and returns it. PadLeft never truncates, so 1000 stays "1000".
              if (numberFirst)
                 filePath2 = fName + sep + i.ToString().PadLeft(numLen, '0') + fExt;
             else
                filePath2 = filePath;
                

             while (File.Exists(filePath2))
             {
        
                 filePath2 = fName + sep + i.ToString().PadLeft(numLen, '0') + fExt;
                 i++;
        
             }
        
             return filePath2;
        
          }

        /// <summary>
        /// Returns sDefaultName plus the lowest positive number not already used as its suffix.
        /// With names "Page1", "Page3" and "Pagex" and default "Page", the numbers are [1, 3];
        /// position 1 holds 1, position 2 holds 3, so "Page2" is returned. With "Page1" and "Page2"
        /// it returns "Page3", and with no matches "Page1".
        /// </summary>
        public static string GetNumerableName(string[] arNames, string sDefaultName)
        {

            List<int> arNumbers = new List<int>();

            for (int i = 0; i < arNames.Length; i++)
            {
                if (arNames[i].StartsWith(sDefaultName))
                {
                    string sNumber = arNames[i].Substring(sDefaultName.Length, arNames[i].Length - sDefaultName.Length);
                    int n;

                    // Zero, negative and repeated numbers are skipped so the sorted list rises
                    // strictly from 1, which the gap scan below depends on.
                    if (Int32.TryParse(sNumber, out n) && n > 0 && !arNumbers.Contains(n))
                        arNumbers.Add(n);
                }
            }


            arNumbers.Sort();

            //Look for an unused number

            for (int i = 1; i < arNumbers.Count + 1; i++)
            {
                if (i != arNumbers[i - 1])
                    return sDefaultName + i.ToString();
            }

            int x = arNumbers.Count + 1;
            return sDefaultName + x.ToString();

        }


        public static bool Delete(string filePath)
        {
            return Send(filePath);
        }
    
    }




    public static class Folders
    {

        /// <summary>
        /// Walks up the backslash-separated path to the nearest existing ancestor and creates each
        /// missing level on the way back, so "C:\a\b" creates "C:\a" and then "C:\a\b". Returns
        /// true if the folder exists or was created, false for a path with no backslash past index
        /// 1 or on any exception.
        /// </summary>
        public static bool CreateAnyFolder(string folderPath)
        {
            try
            {
                if (Directory.Exists(folderPath))
                    return true;


                int i = folderPath.LastIndexOf("\\");

                if (i > 1)
                {
                    string parentPath = folderPath.Substring(0, i);


                    if (Directory.Exists(parentPath))
                    {
                        Directory.CreateDirectory(folderPath);
                        return true;
                    }

                    else
                    {
                        var result = CreateAnyFolder(parentPath);

                        if (Directory.Exists(parentPath))
                        {
                            Directory.CreateDirectory(folderPath);
                            return true;
                        }

                        else
                        {
                            return result;

                        }


                    }
                }

                else
                    return false;

            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Existing directories give true. For a path that doesn't exist, a trailing backslash is
        /// removed and the result compared with GetFileFolder: "C:\new\" becomes "C:\new", whose
        /// folder part is "C:", so the answer is false.
        /// </summary>
        public static bool IsFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
                return true;

            else if (Files.IsFullPath(folderPath))
            {
                if (folderPath.EndsWith("\\"))
                    folderPath = folderPath.Substring(0, folderPath.Length - 1);
                
                if (Files.GetFileFolder(folderPath) == folderPath)
                    return true;

                else
                    return false;

            }
            
            else
                return false;


        }

        /// <summary>
        /// Files are copied with overwrite off, so a file already present in the destination throws
        /// IOException and leaves the copy partly done. With copySubDirs each subfolder is copied
        /// recursively into a folder of the same name; without it only the top-level files are
        /// copied.
        /// </summary>
        public static void FolderCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the source directory does not exist, throw an exception.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory does not exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }


            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                // Create the path to the new copy of the file.
                string temppath = Path.Combine(destDirName, file.Name);

                // Copy the file.
                file.CopyTo(temppath, false);
            }

            // If copySubDirs is true, copy the subdirectories.
            if (copySubDirs)
            {

                foreach (DirectoryInfo subdir in dirs)
                {
                    // Create the subdirectory.
                    string temppath = Path.Combine(destDirName, subdir.Name);

                    // Copy the subdirectories.
                    FolderCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Both sides are lowercased, so matching ignores case. Program Files and the common
        /// application data folder must match exactly, while the other tests match anywhere in the
        /// path; ":\program files" also covers the x86 variant, and ":\$" catches any first-level
        /// item whose name starts with $.
        /// </summary>
        public static bool IsSystemFolder(string folderPath)
        {

            folderPath = folderPath.ToLower();

            if (folderPath == Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToLower() ||
                folderPath == Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).ToLower() ||
                folderPath.Contains("$recycle.bin") || folderPath.Contains("system volume information") ||
                folderPath.Contains(":\\program files") || folderPath.Contains(":\\$"))
                    return true;
                else
                    return false;

        }

        [DebuggerHidden]
        public static bool IsFolderAccessible(string folderPath)
        {
            try
            {

                // The returned names are discarded; only whether listing throws matters, e.g. for
                // denied access or a missing folder, and a pattern that rarely matches keeps the
                // returned array small.
                Directory.GetDirectories(folderPath, "XXXX"); 

                return true;
            }
            catch
            {
                return false;

            }

        }


        /// <summary>
        /// Adds matching file paths to results, which is shared through the recursion and returned;
        /// passing null starts a new collection. Each folder's files are added once: the root's by
        /// the block after the loop, and each subfolder's by its parent's loop, since recursive
        /// calls run with RootFolder false and skip their own files.
        /// </summary>
        public static StringCollection DirSearch(string SearchFolder,
                                                 bool SearchSubDirs,
                                                 bool SearchFullPath,
                                                 bool SearchRegEx,
                                                 bool SearchText,
                                                 string MatchTerm,
                                                 StringCollection results,
                                                 bool RootFolder = true)
        {
            string[] files;
            string[] subDirs;
            string pattern;

  

            try
            {
                if (results == null)
                    results = new StringCollection();

                // A plain term becomes a contains-match, e.g. "report" turns into "*report*" and
                // finds "Q1 report.pdf"; terms with * or ? and regular expressions are used as
                // given.
                if (!MatchTerm.Contains("*") && !MatchTerm.Contains("?") && !string.IsNullOrEmpty(MatchTerm) && !SearchRegEx)
                    pattern = "*" + MatchTerm + "*";
                else
                    pattern = MatchTerm;

                if (SearchSubDirs)
                {
                    foreach (string subFolder in (Directory.GetDirectories(SearchFolder)))
                    {
                        if (!IsFolderAccessible(subFolder))
                            continue;

                        // In regex mode all files are listed and the expression is tested against
                        // either the full path or just the file name.
                        if (SearchRegEx)
                        {
                            files = Directory.GetFiles(subFolder, "*");
                            Regex rule = new Regex(MatchTerm);

                            if (SearchFullPath)
                                subDirs = files.Where(fn => rule.Match(fn).Success).ToArray();
                            else
                                subDirs = files.Where(fn => rule.Match(Files.GetFileName(fn)).Success).ToArray();

                            foreach (string file in subDirs)
                                results.Add(file);

                        }
                        else if (SearchFullPath)
                        {

                            // In full-path mode without regex, a subfolder whose path contains the
                            // term, ignoring case, contributes all its files; otherwise the
                            // wildcard pattern applies. The root folder only gets the wildcard
                            // test.
                            if (subFolder.ToLower().Contains(MatchTerm.ToLower()))
                            {

                                foreach (string file in Directory.GetFiles(subFolder))
                                {
                                    results.Add(file);
                                }
                            }
                            else
                            {
                                foreach (string file in Directory.GetFiles(subFolder, pattern))
                                {
                                    results.Add(file);
                                }
                            }

                        }
                        else
                        {
                            foreach (string file in Directory.GetFiles(subFolder, pattern))
                            {
                                results.Add(file);
                            }

                        }

                        // The nested call has its own try, so an error deeper down ends only that
                        // branch and the remaining subfolders are still searched.
                        DirSearch(subFolder, SearchSubDirs, SearchFullPath, SearchRegEx,  SearchText, MatchTerm, results, false);


                    }


                }
                if (!SearchSubDirs || RootFolder)
                {
                    if (SearchRegEx)
                    {
                        files = Directory.GetFiles(SearchFolder, "*");
                        Regex rule = new Regex(MatchTerm);

                        if (SearchFullPath)
                            subDirs = files.Where(fn => rule.Match(fn).Success).ToArray();
                        else
                            subDirs = files.Where(fn => rule.Match(Files.GetFileName(fn)).Success).ToArray();

                        foreach (string file in subDirs)
                            results.Add(file);

                    }

                    else
                    {
                        foreach (string file in Directory.GetFiles(SearchFolder, pattern))
                        {
                            results.Add(file);
                        }
                    }
                }


                return results;

            }
            catch (Exception e)
            {
                // On an error the message goes to the console and the paths collected so far are
                // returned.
                Console.WriteLine(e.Message);
                return results;
            }
        }


        /// <summary>
        /// GetTempPath ends with a separator, so the subfolder name is appended directly;
        /// CreateDirectory does nothing if the folder already exists. The returned path has no
        /// trailing backslash, which is why TempFileExt inserts one.
        /// </summary>
        public static string TempFolderPath(string SubFolder = "Example Vendor")
        {
            var tFolder = Path.GetTempPath();
            if (!string.IsNullOrEmpty(SubFolder))
                tFolder += SubFolder;
            Directory.CreateDirectory(tFolder);

            return tFolder;

        }

        public static string ReplaceMyFolders(string folderPath)
        {
            // Only these three exact, case-sensitive names are mapped, each to its special folder
            // with a trailing backslash; any other input comes back unchanged.
            if (folderPath == "My Documents")
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";

            else if (folderPath == "My Pictures")
                return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\";

            else if (folderPath == "Desktop")
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\";

            else
                return folderPath;

        }

    }



    public static class TextFiles
    {

        /// <summary>
        /// Does nothing when the file to append is missing; AppendAllText creates the destination
        /// if needed. StreamReader decodes the text as UTF-8 unless a byte order mark says
        /// otherwise, and closing the reader also closes f.
        /// </summary>
        public static void AppendTextFiles(string filePathDest, string filePathAppend)
        {
            if (File.Exists(filePathAppend))
            {

                FileStream f = new FileStream(filePathAppend, FileMode.Open, FileAccess.Read);
                StreamReader TextReader = new StreamReader(f);
                string fileContent = TextReader.ReadToEnd();
                TextReader.Close();

                System.IO.File.AppendAllText(filePathDest, fileContent);
            }

        }

        /// <summary>
        /// One entry per line with line endings removed; an empty file gives an empty list and a
        /// missing one throws FileNotFoundException. The default FileShare.Read means opening fails
        /// while another process has the file open for writing.
        /// </summary>
        public static List<string> ReadTextFileToList(string filePath)
        {
            FileStream f = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            StreamReader TextReader = new StreamReader(f);
            var fileList = new List<string>();

            while (!TextReader.EndOfStream)
            {
                fileList.Add(TextReader.ReadLine());
            }
            TextReader.Close();
            f.Close();

            return fileList;
        }

    }

    public static class Strings
    {

        public static string TitleCase(string s)
        {
            try
            {
                // User overrides are turned off for the current culture's TextInfo. ToTitleCase
                // leaves words already in capitals alone, so "the ABC report" gives "The ABC
                // Report"; any failure, including a null s, returns s unchanged.
                TextInfo ti = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString(), false).TextInfo;

                return ti.ToTitleCase(s);

            }
            catch
            {
                return s;
            }

        }


        public static string[] StringArray(string s)
        {
            return new string[] { s };

        }

        public static void StringAdd(ref string[] a, string s)
        {
            // Array.Resize allocates a new array and copies the elements, so the caller's variable
            // is replaced through ref and each call costs time proportional to the length.
            Array.Resize(ref a, a.Length + 1);
            a[a.Length - 1] = s;
        }

        /// <summary>
        /// Matches the whole string case-sensitively: * stands for any run of characters and ? for
        /// at most one. Values without a dot get one appended, so "readme" is tested as "readme."
        /// and "*.*" matches it. Example: "*.pdf" becomes "^.*\.pdf\z", which matches "report.pdf".
        /// </summary>
        public static bool StrLike(string values, string pattern)
        {
            if (!values.Contains("."))
                values += ".";

            pattern = Regex.Escape(pattern);
            pattern = pattern.Replace("\\*", ".*");
            pattern = pattern.Replace("\\?", ".?");
            pattern = "^" + pattern + @"\z";

            return Regex.Match(values, pattern).Success;
        }



        /// <summary>
        /// Serializes with the runtime type, so a derived object keeps its own members; writing
        /// through a StringWriter makes the XML declaration state utf-16.
        /// </summary>
        public static string XmlSerializeToString(this object objectInstance)
        {
            var serializer = new XmlSerializer(objectInstance.GetType());
            var sb = new StringBuilder();

            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, objectInstance);

            }

            return sb.ToString();


        }

        public static T XmlDeserializeFromString<T>(string objectData)
        {
            return (T)XmlDeserializeFromString(objectData, typeof(T));
        }

        /// <summary>
        /// DTD processing is prohibited and no resolver is set, so a document with a DOCTYPE is
        /// rejected and nothing external is fetched. The root element must fit type, otherwise
        /// XmlSerializer throws InvalidOperationException.
        /// </summary>
        public static object XmlDeserializeFromString(string objectData, Type type)
        {
            var serializer = new XmlSerializer(type);
            object result;
            using (TextReader reader = new StringReader(objectData))
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    result = serializer.Deserialize(xmlReader);
                }
            }
            return result;

        }

    }


    public static class Reg32
    {

        /// <summary>
        /// Looks up a replacement display name for the given application name from a fixed key
        /// under HKEY_LOCAL_MACHINE. Five names are recognised, two of them sharing one value; an
        /// unlisted name, a missing value or any error, such as lacking the write access
        /// CreateSubKey requests, returns AppName unchanged.
        /// </summary>
        public static string GetOEMName(string AppName)
        {

            string OEMName = AppName;

            try
            {

                RegistryKey reg = Registry.LocalMachine.CreateSubKey("Software\\SimpleIndex\\Registration");

                switch (AppName)
                {
                    case "SimpleView":
                    case "SimpleQC":
                        OEMName = reg.GetValue("OEMQCName", AppName).ToString();
                        break;
                    case "SimpleCoversheet":
                        OEMName = reg.GetValue("OEMCSName", AppName).ToString();
                        break;
                    case "SimpleSend":
                        OEMName = reg.GetValue("OEMSendName", AppName).ToString();
                        break;
                    case "SimpleIndex":
                        OEMName = reg.GetValue("OEMIndexName", AppName).ToString();
                        break;
                    default:
                        break;

                }

                reg.Close();
            }
            catch
            {
            }


            return OEMName;
        }

    }
}
