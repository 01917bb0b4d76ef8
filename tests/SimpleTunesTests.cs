/*
 * Tests Module.GetExtensions masks and Module.FolderCopy on real files, then
 * PortableDeviceCollection, PortableDevice and PortableDeviceFolder over device folders created
 * under a per-test temporary directory. Files are laid out with MakeFile, and ConnectedPlayer
 * builds a single device named Player holding Music/Rock and Music/old.mp3, then refreshes and
 * connects it. Tests that touch devices set WPD_DEVICES before Refresh, since the device list is
 * read from that variable. Dispose restores the variable and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleTunes;
using Xunit;

namespace Simple.Tests
{
    // SimpleTunes' WPF-free parts: its search masks, its folder copy and its portable-device classes,
    // with the WPD stand-in (stubs/PortableDeviceApiLib) beneath them: each folder under WPD_DEVICES is a device.
    public class SimpleTunesTests : IDisposable
    {
        private readonly string _dir;
        private readonly string _oldDevices;

        public SimpleTunesTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "SimpleTunes" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            _oldDevices = Environment.GetEnvironmentVariable("WPD_DEVICES");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WPD_DEVICES", _oldDevices);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Creates any missing parent folders, writes the text (default "x") and returns the full
        /// path.
        /// </summary>
        private string MakeFile(string relativePath, string text = "x")
        {
            string path = Path.Combine(_dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// WPD_DEVICES must be set before Refresh, and Connect must come before the device is used;
        /// First works because the tree holds exactly one device folder.
        /// </summary>
        private PortableDevice ConnectedPlayer()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "devices", "Player", "Music", "Rock"));
            File.WriteAllText(Path.Combine(_dir, "devices", "Player", "Music", "old.mp3"), "x");
            Environment.SetEnvironmentVariable("WPD_DEVICES", Path.Combine(_dir, "devices"));

            var devices = new PortableDeviceCollection();
            devices.Refresh();
            PortableDevice device = devices.First();
            device.Connect();
            return device;
        }

        [Fact]
        public void GetExtensionsKnowsCategoriesAndTypedLists()
        {
            // Category names match case-insensitively, as the next assertion checks.
            List<string> music = Module.GetExtensions("Common Music Files");
            Assert.Contains("*.mp3", music);
            Assert.Contains("*.flac", music);
            Assert.DoesNotContain("*.avi", music);
            Assert.Equal(music, Module.GetExtensions("COMMON MUSIC FILES"));

            // Typed lists are split on commas, with empty entries dropped, spaces trimmed and a
            // leading dot accepted, each turned into "*.ext".
            Assert.Equal(new[] { "*.mp3", "*.wma" }, Module.GetExtensions("mp3,, wma"));
            Assert.Equal(new[] { "*.mp3", "*.wav" }, Module.GetExtensions("mp3, .wav"));
            // "All Files" becomes the single mask "*".
            Assert.Equal(new[] { "*" }, Module.GetExtensions("All Files"));
        }

        [Fact]
        public void FolderCopyTakesOnlyMaskedFiles()
        {
            MakeFile("Album\\song.mp3");
            MakeFile("Album\\cover.jpg");
            MakeFile("Album\\Disc 2\\song2.mp3");
            string album = Path.Combine(_dir, "Album");
            List<string> mask = Module.GetExtensions("mp3");

            // Non-recursive: only top-level mp3 files are copied, and the subfolder is not
            // created.
            Module.FolderCopy(album, Path.Combine(_dir, "flat"), false, mask);
            Assert.Equal(new[] { "song.mp3" }, Directory.GetFiles(Path.Combine(_dir, "flat")).Select(Path.GetFileName));
            Assert.False(Directory.Exists(Path.Combine(_dir, "flat", "Disc 2")));

            // Recursive copy rebuilds the subfolder tree, and the mask still leaves cover.jpg out.
            Module.FolderCopy(album, Path.Combine(_dir, "deep"), true, mask);
            Assert.True(File.Exists(Path.Combine(_dir, "deep", "Disc 2", "song2.mp3")));
            Assert.False(File.Exists(Path.Combine(_dir, "deep", "cover.jpg")));

            // Nothing is overwritten: a file already at the destination ends the copy.
            Assert.Throws<IOException>(() => Module.FolderCopy(album, Path.Combine(_dir, "flat"), false, mask));
            // A missing source folder fails with DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => Module.FolderCopy(Path.Combine(_dir, "missing"), Path.Combine(_dir, "none"), false, mask));
        }

        [Fact]
        public void FolderCopyTakesEachFileOnceForACategory()
        {
            MakeFile("Scans\\page.tiff");
            MakeFile("Scans\\notes.txt");
            string scans = Path.Combine(_dir, "Scans");

            Module.FolderCopy(scans, Path.Combine(_dir, "images"), false, Module.GetExtensions("Common Image Files"));
            // Comparing with a one-item array checks that page.tiff is copied exactly once and
            // notes.txt is left out.
            Assert.Equal(new[] { "page.tiff" }, Directory.GetFiles(Path.Combine(_dir, "images")).Select(Path.GetFileName));

            Module.FolderCopy(scans, Path.Combine(_dir, "all"), false, Module.GetExtensions("All Files"));
            // The "*" mask takes both files.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(_dir, "all")).Length);
        }

        [Fact]
        public void RefreshListsEachDeviceFolder()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "devices", "Phone"));
            Directory.CreateDirectory(Path.Combine(_dir, "devices", "Player"));
            Environment.SetEnvironmentVariable("WPD_DEVICES", Path.Combine(_dir, "devices"));

            var devices = new PortableDeviceCollection();
            devices.Refresh();
            // Each of the two folders counts as one device.
            Assert.Equal(2, devices.Count);

            var names = new List<string>();
            foreach (PortableDevice device in devices)
            {
                device.Connect();
                names.Add(device.FriendlyName);
                device.Disconnect();
            }
            // Devices come back in the order Phone, then Player.
            Assert.Equal(new[] { "Phone", "Player" }, names);
            // After Disconnect, reading FriendlyName throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => devices[0].FriendlyName);

            Environment.SetEnvironmentVariable("WPD_DEVICES", null);
            // Refresh rebuilds the list, so with the variable removed the collection ends up empty
            // instead of keeping the old devices.
            devices.Refresh();
            Assert.Empty(devices);
        }

        [Fact]
        public void EnumerateContentsReadsOneLevel()
        {
            PortableDevice device = ConnectedPlayer();
            PortableDeviceApiLib.IPortableDeviceContent content;
            // The content interface from the connected device is what EnumerateContents walks.
            device.GetDeviceClass().Content(out content);

            var root = new PortableDeviceFolder("DEVICE", "Device: Player");
            // With true only one level is read: Music is listed, but its Files stay empty until it
            // is enumerated itself.
            PortableDevice.EnumerateContents(ref content, root, true);
            PortableDeviceFolder music = Assert.IsType<PortableDeviceFolder>(Assert.Single(root.Files));
            Assert.Equal("Music", music.Name);
            Assert.Empty(music.Files);

            PortableDevice.EnumerateContents(ref content, music, true);
            // The folder Rock comes before the file old.mp3, and only Rock is a
            // PortableDeviceFolder.
            Assert.Equal(new[] { "Rock", "old.mp3" }, music.Files.Select(o => o.Name));
            Assert.IsType<PortableDeviceFolder>(music.Files[0]);
            Assert.IsNotType<PortableDeviceFolder>(music.Files[1]);

            var whole = new PortableDeviceFolder("DEVICE", "Device: Player");
            // With false the walk goes all the way down, so Music already holds both entries.
            PortableDevice.EnumerateContents(ref content, whole, false);
            Assert.Equal(2, ((PortableDeviceFolder)whole.Files[0]).Files.Count);
        }

        [Fact]
        public void QueuedFolderIsCopiedToTheDevice()
        {
            PortableDevice device = ConnectedPlayer();
            string album = Path.Combine(_dir, "Album");
            MakeFile("Album\\song.mp3", new string('a', 10000));
            MakeFile("Album\\notes.txt", "liner notes");

            // As buttonCopy_Click does for a queued folder: a device folder named after it, then its files.
            string target = device.CreateFolderOnDevice(Path.GetFileName(album), "Music");
            // Each file goes into the device folder id returned by CreateFolderOnDevice.
            foreach (string f in Directory.GetFiles(album))
                device.TransferContentToDevice(f, target);

            // The new folder shows up as Music/Album inside the Player device folder, and the
            // bytes must match the source.
            string copied = Path.Combine(_dir, "devices", "Player", "Music", "Album");
            Assert.Equal(File.ReadAllBytes(Path.Combine(album, "song.mp3")), File.ReadAllBytes(Path.Combine(copied, "song.mp3")));
            Assert.Equal("liner notes", File.ReadAllText(Path.Combine(copied, "notes.txt")));
        }
    }
}
