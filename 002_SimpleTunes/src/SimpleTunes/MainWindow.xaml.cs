/*
 * Lets the user browse local folders and portable devices in a lazily filled tree, search the
 * chosen folder for files by name and extension masks, pick results by hand or at random into a
 * queue, and then copy that queue to a folder or device folder or save it as a playlist. Three
 * observable collections hold the found, queued and copied paths; they are bound to the lists and
 * count labels, and the queue's change handler keeps a running byte total that the copy step
 * checks against free disk space. Each long task runs on a new BackgroundWorker kept in one shared
 * field, which the cancel button and the recursive search both read, and every change to a bound
 * collection is sent back to the UI thread through Dispatcher.Invoke. A device destination is
 * written as the folder path, a "|" and the device object id, and the copy and explore handlers
 * look for that "|". Settings are loaded in the constructor and saved when the window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Media;
using System.ComponentModel;
using Simple.ControlLibrary;
using Simple.FileFunctions;
using System.Reflection;
using PortableDeviceApiLib;
using System.Threading;
using System.Windows.Input;



namespace SimpleTunes
{
    public partial class MainWindow : Window
    {
        //Members
        private int _MaxFiles = 50;
        /// <summary>
        /// Null placeholder child given to each tree item that has not been opened yet, so the item
        /// shows an expander; the expand handlers treat "exactly one child, and it is this node" as
        /// a first expansion and swap it for the real children.
        /// </summary>
        private object dummyNode = null;
        /// <summary>
        /// Search results shown in listSource; cleared at the start of each search and restored
        /// from settings at startup.
        /// </summary>
        public ObservableCollection<string> filesFound;
        /// <summary>
        /// The copy queue shown in listTarget; its CollectionChanged handler keeps
        /// selectedFilesSize in step with what is added and removed.
        /// </summary>
        public ObservableCollection<string> filesSelected;
        /// <summary>
        /// Entries that have been copied; moved here from the queue one at a time by the copy
        /// worker and bound only to labelCopied.
        /// </summary>
        public ObservableCollection<string> filesCopied;
        /// <summary>
        /// Lazily built device list; RefreshDevices creates and refreshes it only while it is null.
        /// </summary>
        private PortableDeviceCollection _devices;
        /// <summary>
        /// The connected device used for folder listing and transfers; RefreshDevices only ever
        /// sets it to the first device in _devices, and it stays null when none is present.
        /// </summary>
        private PortableDevice _cdev;
        /// <summary>
        /// Device class of _cdev, used to get the content interface when a device folder is
        /// expanded.
        /// </summary>
        private PortableDeviceClass _pdc;
        /// <summary>
        /// Playlist path last chosen in the save dialog; the next dialog opens with it, and it is
        /// saved in settings on close.
        /// </summary>
        private string _lastPlaylist = String.Empty;
        /// <summary>
        /// The most recently started worker; every long task replaces it, and both cancelBusy_Click
        /// and DirSearch check CancellationPending on whatever it holds.
        /// </summary>
        BackgroundWorker worker;
        /// <summary>
        /// Tree item under the last right click, kept for the context menu handlers that run
        /// afterwards.
        /// </summary>
        private TreeViewItem _target;
        /// <summary>
        /// Set while ExpandToFolder is walking the tree, so a call made during that walk returns
        /// without doing anything.
        /// </summary>
        private bool _IsExpanding;
        /// <summary>
        /// Set while a search is running, and set by Window_Loaded around its restore; while it is
        /// true, selection changes in the tree start no new search.
        /// </summary>
        private bool _IsPopulating;

        //Properties
        public int MaxFiles
        {
            // Default of 50 applies until LoadSettings replaces it; the constructor copies the
            // value into randomUpDown.
            get { return _MaxFiles; }
            set { _MaxFiles = value; }
        }
        /// <summary>
        /// Full path of the folder selected in the tree, built by SetSelectedPath; it is the root
        /// that searches start from and is saved as the recent folder.
        /// </summary>
        public string SelectedImagePath { get; set; }
        /// <summary>
        /// A local folder path, or for a device copy the device object id taken from after the "|"
        /// in the target text.
        /// </summary>
        public string TargetFolder { get; set; } //set on load from settings
        /// <summary>
        /// Device object id of the selected device folder, written by SetSelectedPath and appended
        /// after "|" by buttonCurrent_Click.
        /// </summary>
        public string TargetID { get; set; } //set on load from settings


        //Constructor
        public MainWindow()
        {
            // Named controls exist only after this call, so it must run before any of the code
            // below touches them.
            InitializeComponent();

            // The collections must exist before settings load, because loading fills them and sets
            // selectedFilesSize, which also writes labelQueueSize.
            filesFound = new ObservableCollection<string>();
            filesSelected = new ObservableCollection<string>();
            filesCopied = new ObservableCollection<string>();

            //Load settings
            LoadSettings();
            // Binding the collections here means later Add and Remove calls update the lists
            // without any other refresh.
            listSource.ItemsSource = filesFound;
            listTarget.ItemsSource = filesSelected;
            labelSelected.DataContext = filesSelected;
            labelFound.DataContext = filesFound;
            labelCopied.DataContext = filesCopied;
            
            
            // The handler is attached only after settings have loaded, so the restored queue
            // entries are not counted a second time; their total comes from the saved QueueSize.
            filesSelected.CollectionChanged += new NotifyCollectionChangedEventHandler(filesSelected_CollectionChanged);

            
            // Shows the loaded MaxFiles as the default number of files the randomizer picks.
            randomUpDown.Value = MaxFiles;

            // The colour handlers ignore their arguments, so null is passed just to push the
            // loaded colours into the background gradient.
            GradientColor1_ColorChanged(null, null);
            GradientColor2_ColorChanged(null, null);
            textTargetFolder.Text = TargetFolder;
        }

        /// <summary>
        /// Byte total of the queue; read and written only through selectedFilesSize, except the
        /// zero test in the change handler.
        /// </summary>
        private long _selectedFileSize;
        /// <summary>
        /// The setter clamps negative results to 0 and shows the total in whole megabytes, using
        /// integer division: 5,500,000 bytes gives 5,500,000 / 1024 = 5371, then / 1024 = 5, shown
        /// as "5 MB", and "#,0" adds group separators such as "2,048 MB".
        /// </summary>
        public long selectedFilesSize 
        {
            get  { return _selectedFileSize; }

            set  
            {
                // A removal that would take the total below zero, for example after the total was
                // reset by RemoveAll, leaves it at 0 rather than negative.
                if (value > 0)
                    _selectedFileSize = value;
                else
                    _selectedFileSize = 0;
                labelQueueSize.Content = string.Format("{0:#,0} MB", selectedFilesSize / 1024 / 1024);
            }
        }
        /// <summary>
        /// Adds the size of newly queued entries and subtracts the size of removed ones; Add
        /// carries NewItems, Remove carries OldItems, and Replace counts only its new items.
        /// </summary>
        void filesSelected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool removing = false;
            System.Collections.IList changeSet; 

            changeSet = e.NewItems;
            // Clear raises a Reset with neither list, which ends up at the return below, so
            // buttonCollectionRemoveAll_Click zeroes the total itself.
            if (e.NewItems == null)
            {
                if (e.OldItems != null)
                {
                    removing = true;
                    // With the total already at zero, a removal could only be clamped back to
                    // zero, so the work is skipped.
                    if (_selectedFileSize == 0)
                        return;
                    changeSet = e.OldItems;
                }
                else
                    return;
            }

            // The masks are read when the event is raised and used as GetFiles patterns, so a
            // folder entry counts only the files that match the masks shown at that moment.
            List<string> exts = Module.GetExtensions(FileExtensions.Text.Trim());
            

            foreach (string file in changeSet)
            {
                // An entry that is neither an existing file nor an existing folder adds or removes
                // nothing.
                if (File.Exists(file))
                {
                    FileInfo fi = new FileInfo(file);
                    if (removing)
                        selectedFilesSize -= fi.Length;
                    else
                        selectedFilesSize += fi.Length;
                }
                else if (Directory.Exists(file))
                {
                    // For a queued folder, only its top-level files that match the current
                    // extension masks are counted, each once. Subfolders are not counted.
                    DirectoryInfo di = new DirectoryInfo(file);
                    // Masks can overlap, for example "*.mp3" and "*.mp*" both match song.mp3, so
                    // file names are recorded and each file is counted once per folder.
                    var counted = new HashSet<string>();
                    foreach (string ext in exts)
                    {
                        foreach (FileInfo fi in di.GetFiles(ext))
                        {
                            if (!counted.Add(fi.Name))
                                continue;
                            if (removing)
                                selectedFilesSize -= fi.Length;
                            else
                                selectedFilesSize += fi.Length;
                        }
                    }
                }

            }
        }
        
        //Portable Device Section
        void RefreshDevices(bool force = false)
        {
            // With force, the device is disconnected and both cached fields are dropped so the
            // lines below rebuild them; otherwise existing objects are reused, and with no device
            // present _cdev stays null for callers to check.
            if (force)
            {
                if (_cdev != null) 
                    _cdev.Disconnect();
                _cdev = null;
                _devices = null;
            }
            if (_devices == null)
            {
                _devices = new PortableDeviceCollection();
                _devices.Refresh();
            }

            // A device is connected only when none is current and at least one exists; the first
            // device in the collection is the one chosen.
            if (_cdev == null && _devices.Count > 0)
            {
                _cdev = _devices.First();
                _pdc = _cdev.GetDeviceClass();
                _cdev.Connect();
            }
        }
        

        /// <summary>
        /// Fills a device tree item with its sub-folders the first time it opens; each child gets a
        /// placeholder and this same handler, so deeper levels load only when they are opened.
        /// </summary>
        void device_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;

            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                // The placeholder is removed before listing, so even when listing fails the item
                // does not list again on its next expansion.
                item.Items.Clear();
                try
                {
                    // The result is discarded, but a null Tag throws here and the catch below
                    // leaves the item empty.
                    item.Tag.ToString();
                    RefreshDevices();

                    if (_devices.Count > 0)
                    {
                        TreeViewItem subitem;

                        // The item's Tag is used as the device object id and its Header as the
                        // folder name for enumeration.
                        PortableDeviceFolder mediaFolder = new PortableDeviceFolder(item.Tag.ToString(), item.Header.ToString());
                        IPortableDeviceContent content;
                        _pdc.Content(out content);
                        // The listing is read through the content interface of _pdc, which belongs
                        // to the connected first device.
                        PortableDevice.EnumerateContents(ref content, mediaFolder, true);

                        foreach (PortableDeviceObject o in mediaFolder.Files)
                        {
                            // Only folders become tree items; files on the device are not shown in
                            // the tree.
                            if (o is PortableDeviceFolder)
                            {
                                subitem = new TreeViewItem();
                                subitem.Header = o.Name;
                                // The child's Tag holds the device object id, which later serves
                                // as TargetID and as the id after "|" in the target text.
                                subitem.Tag = o.Id;
                                subitem.FontWeight = FontWeights.Normal;
                                subitem.Items.Add(dummyNode);
                                subitem.Expanded += new RoutedEventHandler(device_Expanded);
                                item.Items.Add(subitem);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

        }


        /// <summary>
        /// Selected is a bubbling routed event, so picking any folder below a device root also
        /// reaches this handler; answering Yes makes that folder the destination, as the Current
        /// button does.
        /// </summary>
        void device_Selected(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Set Portable Device folder as destination?", "Portable Device Folder Selected", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                buttonCurrent_Click(sender, e);
        }


        /// <summary>
        /// Fills a folder item with its visible sub-folders on first expansion, resolving the two
        /// named roots to their special folders and using the full path stored in Tag for
        /// everything else.
        /// </summary>
        void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;

            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                try
                {
                    string fn;
                    if (item.Header.ToString() == "My Documents")
                        fn = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    else if (item.Header.ToString() == "My Music")
                        fn = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    else
                        fn = item.Tag.ToString();

                    TreeViewItem subitem;
                    // An exception such as access denied ends the listing, and the catch leaves
                    // the item with whatever children were added before it.
                    foreach (string subdir in Directory.GetDirectories(fn))
                    {
                        if (ShowFolder(subdir))
                        {
                            subitem = new TreeViewItem();
                            // The header is the text after the last backslash, for example
                            // "C:\Music\Rock" gives "Rock"; the full path is kept in Tag.
                            subitem.Header = subdir.Substring(subdir.LastIndexOf("\\") + 1);
                            subitem.Tag = subdir;
                            subitem.FontWeight = FontWeights.Normal;
                            subitem.Items.Add(dummyNode);
                            subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                            item.Items.Add(subitem);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        bool ShowFolder(string CurrentFolder)
        {
            // The folder must exist, and ExpandToFolder passes a lower-cased path, which still
            // resolves on a case-insensitive file system.
            DirectoryInfo di = new DirectoryInfo(CurrentFolder);
            // These test the Hidden and System flags, so a folder carrying either one is skipped
            // whatever other flags (such as Directory) it has.
            if (di.Exists && (di.Attributes & FileAttributes.Hidden) == 0 && (di.Attributes & FileAttributes.System) == 0 && !IsSystemFolder(CurrentFolder))
                return true;
            else
                return false;
        }
        public static bool IsSystemFolder(string folderPath)
        {
            // Comparisons are made on lower-case text, so "C:\Program Files" and "c:\program
            // files" match alike; the last four tests are substring matches, so "c:\program files
            // (x86)" and any "$" folder at a drive root such as "c:\$temp" are also excluded.
            folderPath = folderPath.ToLower();
            // XP's System Volume Information folder
            if ((folderPath == Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToLower()) ||
                (folderPath == Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).ToLower()) ||
                (folderPath.Contains("$recycle.bin")) ||
                (folderPath.Contains("system volume information")) ||
                (folderPath.Contains(":\\program files")) ||
                (folderPath.Contains(":\\$")))
                return true;

            return false;
        }
        private string ReplaceMyFolders(string folderPath)
        {
            // Maps the two display names of the named roots to real paths ending in a backslash,
            // so a child name can follow without another separator; any other header is returned
            // unchanged.
            if (folderPath == "My Documents")
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\";
            else if (folderPath == "My Music")
                return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + @"\";
            return folderPath;
        }

        /// <summary>
        /// Builds SelectedImagePath by walking from the selected item up to its root and putting
        /// each header in front, then records TargetID when the path is on the connected device; a
        /// tree selection must exist, since it is dereferenced.
        /// </summary>
        private void SetSelectedPath()
        {
            SelectedImagePath = "";
            string folder = "";
            string slash = "";
            var tree = foldersItem;
            var selectedfolder = (TreeViewItem)tree.SelectedItem;
            var originalfolder = selectedfolder;
            while (true)
            {
                // A root item is the one whose Parent is the TreeView itself; only roots go
                // through ReplaceMyFolders.
                if (selectedfolder.Parent.GetType().Equals(typeof(TreeView)))
                    folder = ReplaceMyFolders(selectedfolder.Header.ToString());
                else
                    folder = selectedfolder.Header.ToString();

                // Drive roots such as "C:\" and the mapped named roots already end in a backslash,
                // so no separator is added after them; for "Rock" under "Music" under "C:\" the
                // result is "Rock", then "Music\Rock", then "C:\Music\Rock".
                if (folder.Contains("\\"))
                    slash = "";

                SelectedImagePath = folder + slash + SelectedImagePath;
                if (selectedfolder.Parent.GetType().Equals(typeof(TreeView)))
                    break;
                else
                {
                    // Every later header is joined with a backslash unless the check above clears
                    // it.
                    selectedfolder = (TreeViewItem)selectedfolder.Parent;
                    slash = @"\";
                }
            }
            if (_cdev != null)
                if (SelectedImagePath.Contains("\\"))
                {
                    // The first path segment is the device root header, "Device: " followed by the
                    // friendly name, so this test tells a device folder from a local one.
                    if (SelectedImagePath.Substring(0, SelectedImagePath.IndexOf("\\")).Contains(_cdev.FriendlyName))
                    {
                        TargetID = originalfolder.Tag.ToString();
                    }
                }
                else
                {
                    // A path with no backslash is a root item alone, such as a device root, so its
                    // Tag is taken as TargetID.
                    TargetID = originalfolder.Tag.ToString();
                }
        }

        /// <summary>
        /// Builds the same path as SetSelectedPath for any item, without changing SelectedImagePath
        /// or TargetID, and for a device folder appends "|" and the item's Tag, such as "Device:
        /// Player\Music|" followed by the id.
        /// </summary>
        private string GetRightClickPath(TreeViewItem SelectedItem) 
        {
            string fullPath = string.Empty;
            string folder = "";
            string slash = "";
            
            var selectedfolder = SelectedItem;
            var originalfolder = selectedfolder;
            while (true)
            {
                if (selectedfolder.Parent.GetType().Equals(typeof(TreeView)))
                    folder = ReplaceMyFolders(selectedfolder.Header.ToString());
                else
                    folder = selectedfolder.Header.ToString();

                if (folder.Contains("\\"))
                    slash = "";

                fullPath = folder + slash + fullPath;
                if (selectedfolder.Parent.GetType().Equals(typeof(TreeView)))
                    break;
                else
                {
                    selectedfolder = (TreeViewItem)selectedfolder.Parent;
                    slash = @"\";
                }
            }
            // A device root on its own has no backslash and so gets no "|" suffix.
            if (_cdev != null)
                if (fullPath.IndexOf("\\") > -1 && fullPath.Substring(0, fullPath.IndexOf("\\")).Contains(_cdev.FriendlyName))
                {
                    fullPath += "|" + originalfolder.Tag.ToString();
                }

            return fullPath;
        }

        /// <summary>
        /// Starts a background search of the selected folder; every option is read from the
        /// controls here on the UI thread, because the worker body must not touch controls
        /// directly.
        /// </summary>
        private void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!_IsPopulating)
            {
                // The flag is set first so that selection changes raised during this search are
                // ignored until the worker clears it.
                _IsPopulating = true;
                var tree = (TreeView)sender;
                var selectedfolder = (TreeViewItem)tree.SelectedItem;
                bool SearchSubFolders = SearchOptionFolders.IsChecked.Value;
                bool SearchAlbums = SearchOptionAlbums.IsChecked.Value;

                // The albums option returns folders found at any depth, so it always searches
                // sub-folders.
                if (SearchAlbums)
                    SearchSubFolders = true;

                List<string> FileTypeList = Module.GetExtensions(FileExtensions.Text.Trim());
                string FileTextSearch = FileText.Text;
                // Masks are joined with commas, for example "*.mp3" and "*.wma" become
                // "*.mp3,*.wma", which DirSearch reduces to "mp3,wma".
                string FileExtList = string.Empty;
                foreach (string ext in FileTypeList)
                    FileExtList += ext + ",";
                FileExtList = FileExtList.TrimEnd(',');
                // Text containing "[", "{" or "|" is treated as a regular expression, for example
                // "rock|jazz"; anything else is a wildcard pattern or a plain substring.
                bool RegExSearch = FileTextSearch.Contains("[") || FileTextSearch.Contains("{") || FileTextSearch.Contains("|");
                
                if (selectedfolder == null)
                    return;

                // SetSelectedPath turns the selected item into the full path that the worker
                // searches from.
                SetSelectedPath();

                worker = new BackgroundWorker();
                // The old results are removed on the UI thread before the worker starts adding new
                // ones.
                filesFound.Clear();
                worker.WorkerSupportsCancellation = true;
                
                //runs when background process ends
                worker.RunWorkerCompleted += ((o, ea) => 
                {
                    busyIndicator.IsBusy = false;
                });

                //get files 
                busyIndicator.IsBusy = true;
                loading.Content = "Searching...";
                //expensive part to goes into background process
                worker.DoWork += ((o, ea) => 
                {
                    Thread.Sleep(250);
                    StringCollection results = null;

                    // The subfolder option also switches on full-path matching, albums mode asks
                    // for folders, and a null results collection makes DirSearch create a new one.
                    results = DirSearch(SelectedImagePath, SearchSubFolders, SearchSubFolders, RegExSearch, SearchAlbums, false, FileTextSearch, FileExtList, results, true);
                        
                    foreach (string s in results)
                        Dispatcher.Invoke(new Action(() => filesFound.Add(s)));
                    // Clearing the flag at the end of the work lets the next selection change
                    // start a new search.
                    _IsPopulating = false;
                });
                worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Checks readability by listing sub-folders that match the literal pattern "XXXX" and
        /// discarding them; what matters is whether the call throws, and any exception, such as a
        /// missing path, denied access or a drive that is not ready, gives false.
        /// </summary>
        [DebuggerHidden]
        public static bool IsFolderAccessible(string folderPath)
        {
            try
            {
                Directory.GetDirectories(folderPath, "XXXX");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the roots of the folder tree in this order: My Music, My Documents, one item per
        /// portable device, then each readable logical drive; it then reopens the folder last used.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string myMusicFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            TreeViewItem subitem = new TreeViewItem();
            subitem.Header = "My Music";
            subitem.Tag = myMusicFolder;
            subitem.FontWeight = FontWeights.Normal;
            subitem.Items.Add(dummyNode);
            subitem.Expanded += new RoutedEventHandler(folder_Expanded);
            foldersItem.Items.Add(subitem);

            string myDocFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            subitem = new TreeViewItem();
            subitem.Header = "My Documents";
            subitem.Tag = myDocFolder;
            subitem.FontWeight = FontWeights.Normal;
            subitem.Items.Add(dummyNode);
            subitem.Expanded += new RoutedEventHandler(folder_Expanded);
            foldersItem.Items.Add(subitem);

            PortableDeviceCollection devices;
            TreeViewItem item;

            try
            {
                // Devices are connected only long enough to read their friendly names, and any
                // error here is swallowed so the drive roots below are still added.
                devices = new PortableDeviceCollection();
                devices.Refresh();

                if (devices.Count > 0)
                {
                    foreach (PortableDevice device in devices)
                    {
                        device.Connect();

                        item = new TreeViewItem();
                        item.Header = "Device: " + device.FriendlyName;
                        // Device roots carry the literal Tag "DEVICE", which device_Expanded
                        // passes as the folder id.
                        item.Tag = "DEVICE";
                        item.FontWeight = FontWeights.Normal;
                        item.Items.Add(dummyNode);
                        item.Expanded += new RoutedEventHandler(device_Expanded);
                        item.Selected += new RoutedEventHandler(device_Selected);
                        foldersItem.Items.Add(item);
                        device.Disconnect();
                    }
                }


            }
            catch (Exception)
            {

            }
            foreach (string s in Directory.GetLogicalDrives())
            {
                // Drives that fail the probe, for example ones not ready, are left out of the
                // tree.
                if (IsFolderAccessible(s))
                {
                    TreeViewItem item1 = new TreeViewItem();
                    item1.Header = s;
                    item1.Tag = s;
                    item1.FontWeight = FontWeights.Normal;

                    item1.Items.Add(dummyNode);
                    item1.Expanded += new RoutedEventHandler(folder_Expanded);
                    foldersItem.Items.Add(item1);
                }
            }

            // Reopens the saved folder only if it still exists on disk.
            if (!string.IsNullOrEmpty(SelectedImagePath) && Directory.Exists(SelectedImagePath))
            {
                if (filesFound.Count > 0)
                {
                    // Results restored from settings are already in filesFound, so the flag keeps
                    // the selection made by ExpandToFolder from starting a search that would clear
                    // them.
                    _IsPopulating = true;
                    ExpandToFolder(SelectedImagePath);
                    _IsPopulating = false;
                }
                else
                {
                    // With no restored results, the selection made here starts a normal search of
                    // the saved folder.
                    ExpandToFolder(SelectedImagePath);
                }
            }
        }

        /// <summary>
        /// Queues the selected search results in the background, skipping any already queued; each
        /// addition runs the queue-size handler.
        /// </summary>
        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            if (listSource.SelectedItems.Count == 0)
                return;

            // The selection is copied first, because the worker must not read the list's selection
            // and the finally block clears it.
            ObservableCollection<string> selectedItems = new ObservableCollection<string>();

            foreach (string Item in listSource.SelectedItems)
                selectedItems.Add(Item);

            busyIndicator.IsBusy = true;
            loading.Content = "Adding to Collection...";
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;

            //runs when background process ends
            worker.RunWorkerCompleted += ((o, ea) =>
            {
                busyIndicator.IsBusy = false;
            });


            //expensive part to goes into background process
            worker.DoWork += ((o, ea) =>
            {
                Thread.Sleep(500);
                try
                {
                    foreach (string Item in selectedItems)
                    {
                        // Cancellation is checked before each entry; entries added before it stay
                        // queued.
                        if (worker.CancellationPending)
                        {
                            ea.Cancel = true;
                            break;
                        }

                        bool found = false;
                        foreach (string item in filesSelected)
                        {
                            // String.Compare with no options is case-sensitive, so "A.mp3" and
                            // "a.mp3" are both queued.
                            if (String.Compare(item, Item) == 0)
                                found = true;
                        }
                        if (!found)
                        {
                            // The add goes through the dispatcher because filesSelected is bound
                            // to listTarget.
                            Dispatcher.Invoke(new Action(() => filesSelected.Add(Item)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // The source selection is cleared whether the loop finished, was cancelled or
                    // failed.
                    Dispatcher.Invoke(new Action(() => listSource.SelectedItems.Clear()));
                }
            });
            worker.RunWorkerAsync();

        }

        /// <summary>
        /// Removes the selected queue entries one at a time in the background; each removal makes
        /// the change handler subtract that entry's size.
        /// </summary>
        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            if (listTarget.SelectedItems.Count == 0)
                return;
            try
            {
                // The selection is copied first, because removing items from the queue changes
                // listTarget's selection while the loop runs.
                ObservableCollection<string> temp = new ObservableCollection<string>();

                foreach (string Item in listTarget.SelectedItems)
                    temp.Add(Item);

                busyIndicator.IsBusy = true;
                loading.Content = "Removing From Collection...";
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                //runs when background process ends
                worker.RunWorkerCompleted += ((o, ea) =>
                {
                    busyIndicator.IsBusy = false;
                });

                //expensive part to goes into background process
                worker.DoWork += ((o, ea) =>
                {
                    Thread.Sleep(500);
                    foreach (string item in temp)
                    {
                        // After cancellation, the entries not yet removed stay in the queue.
                        if (worker.CancellationPending)
                        {
                            ea.Cancel = true;
                            break;
                        }
                        Dispatcher.Invoke(new Action(() => filesSelected.Remove(item)));
                    }
                });
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks the most recent worker to stop; the loops check CancellationPending between items,
        /// so the current item finishes first.
        /// </summary>
        private void cancelBusy_Click(object sender, RoutedEventArgs e)
        {
            if (worker != null)
            {
                loading.Content = "Cancelling...";
                // Every worker is created with WorkerSupportsCancellation set to true, which
                // CancelAsync requires.
                worker.CancelAsync();
            }
        }

        /// <summary>
        /// Returns the free bytes of the ready drive whose root name matches, ignoring case, so
        /// "c:\" matches "C:\"; when no ready drive matches, the result is -1.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && string.Equals(drive.Name, driveName, StringComparison.OrdinalIgnoreCase))
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }
        /// <summary>
        /// Copies the queue to the destination in the target text box: to a device folder when the
        /// text contains "|", otherwise to a local folder that must exist and have room.
        /// </summary>
        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            if (textTargetFolder.Text.Trim().Length == 0)
                return;
            bool PortableCopy = textTargetFolder.Text.Contains("|");
            if (PortableCopy)
            {
                // For a device, the text after the last "|" is the device object id, and
                // RefreshDevices makes sure a device is connected.
                TargetFolder = textTargetFolder.Text.Substring(textTargetFolder.Text.LastIndexOf("|") + 1);
                RefreshDevices();
            }
            else
            {
                if (!Directory.Exists(textTargetFolder.Text.Trim()))
                {
                    MessageBox.Show("Destination Folder: " + textTargetFolder.Text.Trim() + " Does Not Exist!", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The destination is trimmed here, while the free-space lookup below reads the
                // untrimmed text.
                TargetFolder = textTargetFolder.Text.Trim();
            }

            if (listTarget.Items.Count != 0)
            {
                // The worker walks a snapshot of the queue, because copied entries are removed
                // from filesSelected while it runs.
                ObservableCollection<string> filesToCopy = new ObservableCollection<string>();
                foreach (string fileName in filesSelected)
                    filesToCopy.Add(fileName);

                List<string> fileExtMask = new List<string>();
                fileExtMask = Module.GetExtensions(FileExtensions.Text.Trim());

                bool FilesAndFolders = false;
                long tfs = 0;
                if (!PortableCopy)
                {
                    // The space check applies only to local copies and uses the queue total kept
                    // by the change handler.
                    tfs = GetTotalFreeSpace(System.IO.Path.GetPathRoot(textTargetFolder.Text));


                    // A queue as large as the free space is refused, and one above 90 percent of
                    // it asks first: with 1000 MB free, 950 MB gets the warning and 1000 MB is
                    // refused.
                    if (selectedFilesSize >= tfs)
                    {
                        MessageBox.Show("Destination Folder: " + textTargetFolder.Text.Trim() + " Out Of Free Space!", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else if (selectedFilesSize >= tfs * 0.9)
                    {
                        if (MessageBox.Show("Destination Folder: " + textTargetFolder.Text.Trim() + " Has Less Than 10% of Free Space!", "Warning!", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                            return;
                    }

                }



                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                busyIndicator.IsBusy = true;
                loading.Content = "Copying...";

                //runs when background process ends
                worker.RunWorkerCompleted += ((o, ea) =>
                {
                    busyIndicator.IsBusy = false;

                    // Setting the maximum and then the minimum leaves the bar empty once the run
                    // has ended, cancelled or not.
                    copyProgressBar.Value = copyProgressBar.Maximum;
                    labelCopyProgress.Content = string.Empty;
                    copyProgressBar.Value = copyProgressBar.Minimum;
                });
                worker.DoWork += ((o, ea) =>
                {
                    try
                    {
                        // The bar's range is the number of queued entries; files and folders each
                        // count as one.
                        Dispatcher.Invoke(new Action(() => copyProgressBar.Maximum = (double)filesToCopy.Count));

                        Thread.Sleep(500);
                        // Counts local entries and serves both as the progress value and as the
                        // number prefix in copied file names; device copies do not advance it.
                        int i = 0;
                        string[] files = null;

                        foreach (string filePath in filesToCopy)
                        {
                            if (worker.CancellationPending)
                            {
                                ea.Cancel = true;
                                break;
                            }

                            // A path that is neither a file nor a folder is skipped and left in
                            // the queue; the entries after it are still copied.
                            if (File.Exists(filePath))
                                FilesAndFolders = false;
                            else if (Directory.Exists(filePath))
                                FilesAndFolders = true;
                            else
                                continue;

                            string target = string.Empty;
                            target = TargetFolder;
                            if (PortableCopy)
                            {
                                if (FilesAndFolders)
                                {
                                    // A local folder sent to a device becomes a device folder
                                    // named after the folder's last path segment, and only its
                                    // top-level files are transferred, without the extension
                                    // masks.
                                    target = _cdev.CreateFolderOnDevice(filePath.Substring(filePath.LastIndexOf("\\") + 1), TargetFolder);
                                    files = Directory.GetFiles(filePath);
                                    foreach (string f in files)
                                        _cdev.TransferContentToDevice(f, target);
                                }
                                else
                                    _cdev.TransferContentToDevice(filePath, TargetFolder);

                                // The entry moves to the copied list only after its transfers
                                // return; a transfer error ends the whole run through the outer
                                // catch.
                                Dispatcher.Invoke(new Action(() => filesSelected.Remove(filePath)));
                                Dispatcher.Invoke(new Action(() => filesCopied.Add(filePath)));
                            }
                            else
                            {
                                i++;
                                if (FilesAndFolders)
                                {
                                    // A local folder is copied into a folder of the same name
                                    // under the target, using the extension masks.
                                    target = target + @"\" + filePath.Substring(filePath.LastIndexOf("\\") + 1);
                                    Module.FolderCopy(filePath, target, false, fileExtMask);
                                    Dispatcher.Invoke(new Action(() => filesSelected.Remove(filePath)));
                                    Dispatcher.Invoke(new Action(() => filesCopied.Add(filePath)));
                                    Dispatcher.Invoke(new Action(() => copyProgressBar.Value = i));
                                }
                                else
                                {
                                    Action report;

                                    // Files get a four-digit prefix from their place in the run,
                                    // so the third entry "song.mp3" becomes "0003_song.mp3" and
                                    // the copies sort by name in queue order.
                                    string targetName = @"\" + i.ToString("0000") + "_" + Path.GetFileName(filePath);
                                    target = target + targetName;
                                    // When the source is the target itself, ignoring case, nothing
                                    // is done and the entry stays queued.
                                    if (String.Compare(filePath, target, true) != 0)
                                    {
                                        // The label update is kept in a delegate so the finally
                                        // block can show the target whether the copy worked or
                                        // not.
                                        report = () => labelCopyProgress.Content = target;
                                        Dispatcher.Invoke(new Action(() => copyProgressBar.Value = i));
                                        // The overwrite flag below is reached only when the target
                                        // did not exist; an existing target is not copied again.
                                        if (!File.Exists(target))
                                        {
                                            try
                                            {
                                                // Only a copied file moves to the copied list; a
                                                // failed copy leaves its entry in the queue.
                                                File.Copy(filePath, target, true);
                                                Dispatcher.Invoke(new Action(() => filesSelected.Remove(filePath)));
                                                Dispatcher.Invoke(new Action(() => filesCopied.Add(filePath)));
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            finally
                                            {
                                                Dispatcher.Invoke(new Action(report));
                                            }
                                            // Skips the lines below, which serve only the case
                                            // where the target already exists.
                                            continue;
                                        }
                                        // A target that already exists counts as copied, so the
                                        // entry still moves from the queue to the copied list.
                                        Dispatcher.Invoke(new Action(() => filesSelected.Remove(filePath)));
                                        Dispatcher.Invoke(new Action(() => filesCopied.Add(filePath)));
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error outside the per-file copy ends the run, shows its message, and
                        // leaves the remaining entries queued.
                        MessageBox.Show(ex.Message);
                    }

                });
                worker.RunWorkerAsync();
            }

        }

        /// <summary>
        /// Selects a random set of distinct search results, as many as randomUpDown asks for; if it
        /// asks for at least as many as there are, it just selects them all.
        /// </summary>
        private void buttonRandomize_Click(object sender, RoutedEventArgs e)
        {
            if (filesFound.Count == 0)
                return;
            if (randomUpDown.Value >= listSource.Items.Count)
            {
                listSource.SelectAll();
                return;
            }
            listSource.SelectedItems.Clear();
            // Both counts are read here on the UI thread before the worker starts.
            int filesCount = filesFound.Count;
            int maxFiles = Convert.ToInt16(randomUpDown.Value);
            busyIndicator.IsBusy = true;
            loading.Content = "Randomizing...";
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;

            //runs when background process ends
            worker.RunWorkerCompleted += ((o, ea) =>
            {
                busyIndicator.IsBusy = false;
            });

            worker.DoWork += ((o, ea) =>
            {
                try
                {
                    Thread.Sleep(500);
                    Random rnd = new Random();
                    ObservableCollection<string> tmplist1 = new ObservableCollection<string>();
                    
                    // Indexes are drawn until enough distinct paths are chosen; a repeated draw is
                    // ignored, so with 100 files and 10 wanted, the loop runs until 10 different
                    // indexes have come up or the worker is cancelled.
                    while (tmplist1.Count < maxFiles)
                    {   
                        if (worker.CancellationPending)
                        {
                            ea.Cancel = true;
                            break;
                        }
                        int songRandom = rnd.Next(filesCount);
                        if (!tmplist1.Contains(listSource.Items[songRandom].ToString()))
                        {
                            tmplist1.Add(listSource.Items[songRandom].ToString());
                            // Each chosen item is added to the list's selection through the
                            // dispatcher, so the picks become visible one by one.
                            Dispatcher.Invoke(new Action(() => listSource.SelectedItems.Add(listSource.Items[songRandom])));
                        }
                        
                    }
                    
                }
                catch (Exception ex)
                { 
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); 
                }
            });
            worker.RunWorkerAsync();
        }

        private void buttonSelectAll_Click(object sender, RoutedEventArgs e)
        {
            listSource.SelectAll();  
        }

        private void buttonSelectClear_Click(object sender, RoutedEventArgs e)
        {
            listSource.SelectedItems.Clear();
        }

        /// <summary>
        /// Clear raises a Reset that the change handler ignores, so the queue total is zeroed here.
        /// </summary>
        private void buttonCollectionRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            filesSelected.Clear();
            selectedFilesSize = 0;
        }

        private void buttonCollectionSelectClear_Click(object sender, RoutedEventArgs e)
        {
            listTarget.SelectedItems.Clear();
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            string curFolder = string.Empty;
            // With an empty text box the dialog opens at c:\.
            if (textTargetFolder.Text.Length == 0)
                curFolder = @"c:\";
            else
                curFolder = textTargetFolder.Text;
            string resultPath = Simple.ControlLibrary.Dialogs.BrowseFolder(curFolder, "Select a Folder");
            // A result that is not an existing folder leaves the text unchanged.
            if (Directory.Exists(resultPath))
                textTargetFolder.Text = resultPath;

        }

        /// <summary>
        /// Opens the destination in Explorer; a device destination cannot be opened by its path, so
        /// its device part goes to the clipboard instead.
        /// </summary>
        private void buttonExplore_Click(object sender, RoutedEventArgs e)
        {
            string openPath = textTargetFolder.Text.Trim();

            if (openPath.Contains("|"))
            {
                // The clipboard receives the text before "|" with the "Device: " prefix removed,
                // such as "Player\Music".
                Clipboard.SetText(openPath.Substring(0, openPath.IndexOf("|")).Replace("Device: ", ""));
                // For a device destination, Explorer gets this fixed shell argument in place of
                // the path.
                openPath = @"::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
            }
            else if ((openPath.Length == 0) || (!Directory.Exists(openPath)))
            {
                MessageBox.Show("Path not found: " + openPath);
                return;
            }
            //This code is to show folders, "nice" if you want to do it this way instead of a file dialog
            try
            {
                System.Diagnostics.Process openexp = new System.Diagnostics.Process();
                openexp.StartInfo.UseShellExecute = true;
                openexp.StartInfo.FileName = "explorer.exe";
                openexp.StartInfo.Arguments = openPath;
                openexp.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reuses the add handler, which queues whatever listSource has selected.
        /// </summary>
        private void buttonAddAll_Click(object sender, RoutedEventArgs e)
        {
            listSource.SelectAll();
            buttonAdd_Click(sender, e);
        }

        /// <summary>
        /// Copies saved settings into the window, its fields and the found and queued lists; it
        /// runs from the constructor before the queue handler is attached.
        /// </summary>
        private void LoadSettings()
        {
            // Upgrade runs when the flag is set; saving the cleared flag makes it run once per
            // settings store.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            
            GridLength temp = new GridLength(Properties.Settings.Default.ColumnFolders);
            this.ColumnFolders.Width = temp;
            temp = new GridLength(Properties.Settings.Default.ColumnFiles);
            this.ColumnFiles.Width = temp;
            // Colours are stored as the text written by Color.ToString on close, such as
            // "#FF336699", and parsed back here.
            Color color =
                (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.GradientColor1);
            GradientColor1.SelectedColor = color;
            color = (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.GradientColor2);
            GradientColor2.SelectedColor = color;
            this.TargetFolder = Properties.Settings.Default.TargetFolder;
            this.SelectedImagePath = Properties.Settings.Default.RecentFolder;
            this.FileExtensions.Text = Properties.Settings.Default.SearchMask;
            this.MaxFiles = Properties.Settings.Default.MaxFiles;
            // The albums option wins over the folders option; when neither was saved, the
            // single-folder option is checked.
            if (Properties.Settings.Default.SearchOptionAlbums)
                this.SearchOptionAlbums.IsChecked = true;
            else if (Properties.Settings.Default.SearchOptionFolders)
                this.SearchOptionFolders.IsChecked = true;
            else
                this.SearchOptionFolder.IsChecked = true;

            this.Top = Properties.Settings.Default.Top;
            this.Left = Properties.Settings.Default.Left;
            this.Height = Properties.Settings.Default.Height;
            this.Width = Properties.Settings.Default.Width;
            if (Properties.Settings.Default.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            this.FileText.Text = Properties.Settings.Default.FileText;
            this._lastPlaylist = Properties.Settings.Default.LastPlaylist;
            // The queue total is taken from settings rather than recomputed, since the handler
            // that would count it is not attached yet.
            this.selectedFilesSize = Properties.Settings.Default.QueueSize;

            // A null FileList means no lists have been saved yet, and both collections stay empty;
            // Closing creates FileList and Queue together, so the Queue is read only here.
            if (Properties.Settings.Default.FileList != null)
            {
                filesFound.Clear();
                if (Properties.Settings.Default.FileList.Count > 0)
                    foreach (string f in Properties.Settings.Default.FileList)
                        filesFound.Add(f);
                filesSelected.Clear();
                if (Properties.Settings.Default.Queue.Count > 0)
                {
                    foreach (string f in Properties.Settings.Default.Queue)
                        filesSelected.Add(f);
                    this.selectedFilesSize = Properties.Settings.Default.QueueSize;
                }

            }
        }
        /// <summary>
        /// Disconnects the device and writes the window's state, options and both lists to
        /// settings, so LoadSettings can restore them on the next start.
        /// </summary>
        private void SimpleTunes_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_cdev != null)
                _cdev.Disconnect();
            Properties.Settings.Default.Width = this.Width;
            Properties.Settings.Default.Height = this.Height;
            Properties.Settings.Default.Top = this.Top;
            Properties.Settings.Default.Left = this.Left;
            Properties.Settings.Default.ColumnFolders = this.ColumnFolders.Width.Value; ;
            Properties.Settings.Default.ColumnFiles = this.ColumnFiles.Width.Value;
            Properties.Settings.Default.GradientColor1 = this.GradientColor1.SelectedColor.ToString();
            Properties.Settings.Default.GradientColor2 = this.GradientColor2.SelectedColor.ToString();
            // The target is saved as typed, so a device destination keeps its "|" and id.
            Properties.Settings.Default.TargetFolder = textTargetFolder.Text.Trim();
            // Saved as RecentFolder, which Window_Loaded reopens with ExpandToFolder.
            Properties.Settings.Default.RecentFolder = SelectedImagePath;
            Properties.Settings.Default.MaxFiles = this.randomUpDown.Value.Value;
            Properties.Settings.Default.SearchOptionAlbums = this.SearchOptionAlbums.IsChecked.Value;
            Properties.Settings.Default.SearchOptionFolders = this.SearchOptionFolders.IsChecked.Value;
            Properties.Settings.Default.FileText = this.FileText.Text.Trim();
            Properties.Settings.Default.LastPlaylist = this._lastPlaylist;
            // Both collections are created on the first save, because LoadSettings reads Queue
            // only when FileList is not null.
            if (Properties.Settings.Default.FileList == null)
                Properties.Settings.Default.FileList = new StringCollection();
            if (Properties.Settings.Default.Queue == null)
                Properties.Settings.Default.Queue = new StringCollection();
            // Saving the total lets startup show the queue size without reading every file again.
            Properties.Settings.Default.QueueSize = selectedFilesSize;

            // The saved lists are rebuilt from scratch, so removed entries do not linger.
            Properties.Settings.Default.FileList.Clear();
            foreach (string s in filesFound)
                Properties.Settings.Default.FileList.Add(s);
            Properties.Settings.Default.Queue.Clear();
            foreach (string s in filesSelected)
                Properties.Settings.Default.Queue.Add(s);

            Properties.Settings.Default.SearchMask = FileExtensions.Text.Trim();

            // Only the maximized flag is saved; the size and position above are saved whatever the
            // state.
            if (this.WindowState == System.Windows.WindowState.Maximized)
                Properties.Settings.Default.Maximized = true;

            else
                Properties.Settings.Default.Maximized = false;

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Writes the first picked colour into stop 0 of the grid's background, which must be a
        /// LinearGradientBrush with at least two stops; the constructor calls it with null
        /// arguments.
        /// </summary>
        private void GradientColor1_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            LinearGradientBrush backgroundBrush = (LinearGradientBrush)mainGrid.Background;
            backgroundBrush.GradientStops[0].Color = GradientColor1.SelectedColor;
        }

        /// <summary>
        /// Same as the first colour handler, for gradient stop 1.
        /// </summary>
        private void GradientColor2_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            LinearGradientBrush backgroundBrush = (LinearGradientBrush)mainGrid.Background;
            backgroundBrush.GradientStops[1].Color = GradientColor2.SelectedColor;
        }

        /// <summary>
        /// A click on bare grid, a label or a text block moves the gradient: the X fraction of the
        /// window width becomes stop 0's offset and the Y fraction of the height becomes stop 1's.
        /// </summary>
        private void mainGrid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((Mouse.DirectlyOver is Grid) || (Mouse.DirectlyOver is Label) || (Mouse.DirectlyOver is TextBlock))
            {
                Point midLeft = e.GetPosition(this);
                double[] startPoints = { 0, 0 };
                // For example, a click at (300, 200) in a 600 by 400 window sets both offsets to
                // 0.5.
                startPoints[0] = midLeft.X / this.Width;
                startPoints[1] = midLeft.Y / this.Height;
                LinearGradientBrush backgroundBrush = (LinearGradientBrush)mainGrid.Background;
                backgroundBrush.GradientStops[0].Offset = startPoints[0];
                backgroundBrush.GradientStops[1].Offset = startPoints[1];
            }
        }

        /// <summary>
        /// Hands a fixed web address to Process.Start so it opens in the default browser.
        /// </summary>
        private void Logo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("http://www.tunes-vendor.example/album_randomizer.asp?id=logo");
        }

        /// <summary>
        /// Same as the logo handler, with a different query value.
        /// </summary>
        private void Help_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("http://www.tunes-vendor.example/album_randomizer.asp?id=help");
        }

        /// <summary>
        /// The override replaces the cursor over the whole app until MouseLeave resets it to null.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Makes the tree's selected folder the destination; for a folder on the connected device
        /// it appends "|" and the device object id, which tells buttonCopy_Click to copy to the
        /// device.
        /// </summary>
        private void buttonCurrent_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedPath();

            // The same test SetSelectedPath uses, so TargetID was set just before for this folder.
            if (_cdev != null && SelectedImagePath.IndexOf("\\") > -1 && SelectedImagePath.Substring(0, SelectedImagePath.IndexOf("\\")).Contains(_cdev.FriendlyName))
                textTargetFolder.Text = SelectedImagePath + "|" + TargetID;
            else
                textTargetFolder.Text = SelectedImagePath;
        }

        /// <summary>
        /// Runs the search again for the selected folder by calling the selection handler directly;
        /// it does nothing while a search is still running.
        /// </summary>
        private void RefreshTreeview_Click(object sender, RoutedEventArgs e)
        {
            TreeView tree = foldersItem;
            TreeViewItem item = (TreeViewItem) tree.SelectedItem;
            if (item == null)
                return;
            // The handler reads the tree's selection and ignores these arguments.
            RoutedPropertyChangedEventArgs<object> args = new RoutedPropertyChangedEventArgs<object>(item.Header, item.Header);
            this.foldersItem_SelectedItemChanged(tree, args);
        }
        /// <summary>
        /// Expands the TreeView to a specific folder.
        /// </summary>
        /// <param name="CurrentFolder">The folder to expand to</param>
        public void ExpandToFolder(string CurrentFolder)
        {
            // Lower-cases the path, swaps the Documents and Music folders for their root headers,
            // then opens the matching root and each matching child in turn and selects the deepest
            // one reached; for "C:\Music\Rock" the parts are "c:", "music" and "rock", and "c:" is
            // matched as "c:\".
            if (!_IsExpanding)
            {
                _IsExpanding = true;

                //split off the beginning of path up to the folder name
                if (CurrentFolder != string.Empty && CurrentFolder != null)
                {
                    DirectoryInfo di = new DirectoryInfo(CurrentFolder);
                    CurrentFolder = CurrentFolder.ToLower();

                    // Hidden, system and missing folders are not opened, and the flag set above
                    // remains true afterwards.
                    if (ShowFolder(CurrentFolder))
                    {
                        try
                        {
                            // Replacing the special folder paths makes the first part match a
                            // named root, for example a path under the Music folder starts with
                            // "My Music".
                            CurrentFolder = CurrentFolder.Replace(Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToLower(), "My Documents");
                            CurrentFolder = CurrentFolder.Replace(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic).ToLower(), "My Music");
                        }
                        catch
                        {
                        }
                        try
                        {
                            const char chrSplitBy = '\\';
                            string[] dirPath = CurrentFolder.Split(chrSplitBy);
                            TreeViewItem q = null;
                            _IsExpanding = true;
                            string qq;
                            // Drive roots are shown as "C:\", so the backslash removed by Split is
                            // put back; the named roots have none.
                            if (!dirPath[0].StartsWith("My"))
                                qq = dirPath[0] + @"\";
                            else
                                qq = dirPath[0];
                            qq = qq.ToLower();
                            // Only the matching root stays open; every other root is collapsed.
                            foreach (TreeViewItem q1 in foldersItem.Items)
                            {
                                if (q1.Header.ToString().ToLower() == qq)
                                {
                                    q1.IsExpanded = true;
                                    q = q1;
                                }
                                else
                                {
                                    q1.IsExpanded = false;
                                }
                            }
                            // If no root matches, nothing is selected.
                            if (q != null)
                            {
                                for (int i = 1; i < dirPath.Count(); i++)
                                {
                                    qq = dirPath[i];
                                    // Setting IsExpanded raises Expanded, whose handler fills the
                                    // children from disk, so the next part can be found among
                                    // them; a part that is not found leaves the walk at the
                                    // deepest match so far.
                                    foreach (TreeViewItem q1 in q.Items)
                                    {
                                        if (q1.Header.ToString().ToLower() == qq)
                                        {
                                            q1.IsExpanded = true;
                                            q = q1;
                                            q.BringIntoView();
                                            break;
                                        }
                                    }
                                }
                                // Selecting the item raises SelectedItemChanged, which starts a
                                // search unless _IsPopulating is set.
                                q.IsSelected = true;
                            }
                            _IsExpanding = false;
                        }
                        catch
                        {
                            _IsExpanding = false;
                        }
                    }
                }
            }
        }

        private void foldersItem_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Remembers the tree item that contains the clicked element, for the menu item that is
            // chosen next.
            _target = Module.GetNearestContainer(e.OriginalSource as UIElement);
        }

        /// <summary>
        /// Makes the right-clicked folder the destination, with "|" and the id added for a device
        /// folder.
        /// </summary>
        private void MenuSetTarget_Click(object sender, RoutedEventArgs e)
        {
            if (_target == null)
            {
                return;
            }

            // Uses GetRightClickPath, which builds the path without changing the tree's selection
            // or SelectedImagePath.
            TreeViewItem tmp = _target;
            TargetFolder = GetRightClickPath(tmp);
            textTargetFolder.Text = TargetFolder;
        }

        /// <summary>
        /// Opens the right-clicked folder in Explorer.
        /// </summary>
        private void MenuExplore_Click(object sender, RoutedEventArgs e)
        {
            if (_target == null)
                return;
            string OpenFolder = GetRightClickPath(_target);

            if (OpenFolder.Contains("|"))
            {
                string tmp = OpenFolder;
                // A device path is cut at "|" and put under "Computer", for example "Device:
                // Player\Music|…" becomes "Computer\Device: Player\Music".
                OpenFolder = System.IO.Path.Combine(@"Computer", tmp.Substring(0, tmp.IndexOf('|')));
            }
            //This code is to show folders, "nice" if you want to do it this way instead of a file dialog
            try
            {
                System.Diagnostics.Process openexp = new System.Diagnostics.Process();
                openexp.StartInfo.UseShellExecute = true;
                openexp.StartInfo.FileName = "explorer.exe";
                openexp.StartInfo.Arguments = OpenFolder;
                openexp.Start();
            }
            catch (Exception cc)
            {
                System.Windows.MessageBox.Show(cc.Message);
            }
        }

        /// <summary>
        /// Searches a folder recursively and adds matches to the results collection, which is
        /// passed down and shared by every level; plain mode matches file names against a wildcard
        /// pattern, full-path mode matches the term inside folder paths, regex mode tests a regular
        /// expression, and folders-only mode returns folders holding at least one file that passes
        /// the extension filter.
        /// </summary>
        public StringCollection DirSearch(string SearchFolder, bool SearchSubDirs, bool SearchFullPath, bool SearchRegEx,
         bool FoldersOnly, bool SearchText, string MatchTerm, string MatchFileExt, StringCollection results, bool RootFolder = true)
        {
            try
            {
                // A null collection is made only at the top call; each recursive call passes the
                // same one along, so all levels add to it.
                if (results == null)
                    results = new StringCollection();
                // The masks become bare extensions for FileTypes.IsInType, for example
                // "*.mp3,*.doc*" becomes "mp3,doc", and "*" (all files) becomes empty.
                MatchFileExt = MatchFileExt.Replace("*.", "").Replace("*", "").ToLower();

                string MatchTarget;
                // A plain term with no wildcard becomes a substring pattern, for example "love"
                // becomes "*love*"; an empty term becomes "*", which matches every file.
                if (!MatchTerm.Contains("*") && !MatchTerm.Contains("?") && !String.IsNullOrEmpty(MatchTerm) && !SearchRegEx)
                    MatchTarget = "*" + MatchTerm + "*";
                else
                    MatchTarget = MatchTerm;
                if (String.IsNullOrEmpty(MatchTarget))
                    MatchTarget = "*";

                // Sub-folders are walked for sub-folder searches and for folder searches;
                // otherwise only the block for the starting folder's own files runs.
                if (SearchSubDirs || FoldersOnly)
                {
                    foreach (string subDir in Directory.GetDirectories(SearchFolder))
                    {
                        // A cancel stops this level's walk; each parent level also stops at its
                        // next sub-folder, and the starting folder's own files are still read
                        // afterwards.
                        if (worker.CancellationPending)
                        {
                            break;
                        }
                        // A folder that can't be read is skipped, and its siblings are still searched.
                        if (!IsFolderAccessible(subDir))
                            continue;
                        string[] SearchOn;
                        if (SearchRegEx)
                        {
                            // In folder mode the sub-folder's own path is the only candidate;
                            // otherwise all of its files are.
                            if (FoldersOnly)
                            {
                                SearchOn = new string[1]; SearchOn[0] = subDir;
                            }
                            else
                                SearchOn = Directory.GetFiles(subDir, "*");
                            // The regular expression is built from the raw term, not the wildcard
                            // form, and an invalid one throws into the catch below.
                            Regex rule = new Regex(MatchTerm);
                            string[] matches;
                            // Full-path and folder searches test the whole path; otherwise only
                            // the file name is tested.
                            if (SearchFullPath || FoldersOnly)
                                matches = SearchOn.Where(fn => rule.Match((fn)).Success).ToArray();
                            else
                                matches = SearchOn.Where(fn => rule.Match(Files.GetFileName(fn)).Success).ToArray();
                            foreach (string s in matches)
                            {
                                if (FoldersOnly)
                                {
                                    // A folder is kept only if it holds at least one top-level
                                    // file that passes the extension filter; this inner call lists
                                    // just that folder's files, and stripping the masks a second
                                    // time changes nothing.
                                    if (DirSearch(s, false, false, false, false, false, "", MatchFileExt, null, true).Count > 0)
                                        results.Add(s);
                                }
                                else if (FileTypes.IsInType(s, MatchFileExt) || String.IsNullOrEmpty(MatchFileExt))
                                {
                                    results.Add(s);
                                }
                            }
                        }
                        else if (SearchFullPath || FoldersOnly)
                        {
                            // Checks that the lower-cased term appears anywhere in the folder
                            // path, for example "beatles" in "d:\music\beatles\abbey road"; an
                            // empty term appears in every path, so every folder matches.
                            if (subDir.ToLower().Contains(MatchTerm.ToLower()))
                            {
                                if (FoldersOnly)
                                {
                                    // In folder mode a matching folder is added only if it holds a
                                    // file that passes the extension filter; otherwise all of its
                                    // filtered files are added.
                                    if (DirSearch(subDir, false, false, false, false, false, "", MatchFileExt, null, true).Count > 0)
                                        results.Add(subDir);
                                }
                                else
                                    foreach (string s in Directory.GetFiles(subDir))
                                    {
                                        if (FileTypes.IsInType(s, MatchFileExt) || String.IsNullOrEmpty(MatchFileExt))
                                        {
                                            results.Add(s);
                                        }
                                    }
                            }
                            else
                                if (!FoldersOnly)
                                {
                                    // When the folder path does not match, file names are matched
                                    // against the wildcard pattern instead; in folder mode nothing
                                    // is added.
                                    foreach (string s in Directory.GetFiles(subDir, MatchTarget))
                                    {
                                        if (FileTypes.IsInType(s, MatchFileExt) || String.IsNullOrEmpty(MatchFileExt))
                                        {
                                            results.Add(s);
                                        }
                                    }
                                }
                        }
                        else
                        {
                            // Plain mode: files in each sub-folder whose names match the wildcard
                            // pattern and pass the extension filter.
                            foreach (string s in Directory.GetFiles(subDir, MatchTarget))
                            {
                                if (FileTypes.IsInType(s, MatchFileExt) || String.IsNullOrEmpty(MatchFileExt))
                                {
                                    results.Add(s);
                                }
                            }
                        }

                        //find subdirs
                        DirSearch(subDir, SearchSubDirs, SearchFullPath, SearchRegEx, FoldersOnly, SearchText, MatchTerm, MatchFileExt, results, false);
                    }
                }
                //files from root folder
                if ((RootFolder && !FoldersOnly) || (!SearchSubDirs && !FoldersOnly))
                {
                    // The starting folder's own files are read only by the top call, or when
                    // sub-folders are not searched; recursive calls skip this block because their
                    // parent already read those files in its sub-folder loop, and folder mode
                    // never adds files.
                    if (SearchRegEx)
                    {
                        string[] fileSearch1 = Directory.GetFiles(SearchFolder, "*");
                        Regex rule = new Regex(MatchTerm);
                        string[] matches;
                        if (SearchFullPath)
                            matches = fileSearch1.Where(fn => rule.Match((fn)).Success).ToArray();
                        else
                            matches = fileSearch1.Where(fn => rule.Match(Files.GetFileName(fn)).Success).ToArray();
                        foreach (string s in matches)
                        {
                            if (FileTypes.IsInType(s, MatchFileExt) || String.IsNullOrEmpty(MatchFileExt))
                            {
                                results.Add(s);
                            }
                        }
                    }
                    else
                    {
                        foreach (string s in Directory.GetFiles(SearchFolder, MatchTarget))
                        {
                            if (FileTypes.IsInType(s, MatchFileExt) || String.IsNullOrEmpty(MatchFileExt))
                            {
                                results.Add(s);
                            }
                        }
                    }

                }
                // The same collection that was passed in is returned, now holding every match from
                // this level and below.
                return results;
            }
            catch (Exception ex)
            {
                // Errors such as an invalid regular expression end the search quietly with whatever
                // was collected before them.
                Console.WriteLine(ex.Message);
                return results;
            }
        }

        /// <summary>
        /// Opens the double-clicked file with Process.Start, so the program registered for its type
        /// handles it.
        /// </summary>
        private void listSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox fil = (ListBox)sender;
            if (fil.SelectedValue != null)
            {
                Process.Start(fil.SelectedValue.ToString());
            }

        }

        /// <summary>
        /// Writes the queued paths to the chosen file, one per line, then offers to open it; a
        /// cancelled dialog gives an empty name and ends here.
        /// </summary>
        private void buttonPlaylist_Click(object sender, RoutedEventArgs e)
        {
            string newFile = Simple.ControlLibrary.Dialogs.SaveDialog(_lastPlaylist, "M3U Playlists|*.m3u|Text Files|*.txt", "*.m3u");
            if (string.IsNullOrEmpty(newFile))
                return;
            // The chosen name is kept even if the write below is skipped, and is saved on close.
            _lastPlaylist = newFile;
            //Save Playlist
            if (Directory.Exists(System.IO.Path.GetDirectoryName(newFile)))
                File.WriteAllLines(newFile, filesSelected);
            // The file is opened only if it exists, so when the write was skipped and no earlier
            // file has that name, a Yes does nothing.
            if (MessageBox.Show("Play saved playlist now?", "New Playlist Created", MessageBoxButton.YesNo) == MessageBoxResult.Yes && File.Exists(newFile))
                Process.Start(newFile);
        }



    }
}
