/*
 * Exercises the Simple.FileFunctions helpers against a fresh temporary folder that is created per
 * test instance and deleted on Dispose. Paths are built with backslashes throughout. Found turns
 * results to forward slashes, so expected and actual paths compare equal whichever separator each
 * uses. The tests cover file-type classification, lock detection, moving, path parsing, unique and
 * numbered names, folder creation and copying, recursive search, shell folder names, text files,
 * string helpers, XML round trips and a registry lookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Simple.FileFunctions;
using Xunit;

namespace Simple.Tests
{
    // Windows-style paths (backslashes) need MONO_IOMAP=all under Mono, as the README's test command sets.
    public class FileFunctionsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir;

        public FileFunctionsTests()
        {
            // A GUID without dashes keeps the folder name unique. Forward slashes from the temp
            // path become backslashes, so every path below uses a single separator.
            _dir = (Path.GetTempPath() + "SimpleTests" + Guid.NewGuid().ToString("N")).Replace('/', '\\');
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete removes whatever the test left behind, files and subfolders
            // alike.
            Directory.Delete(_dir, true);
        }

        private string MakeFile(string name, string text = "x")
        {
            string path = _dir + "\\" + name;
            // The parent folder is made first, so a name with backslashes, such as
            // src\sub\inner.mp3, gets its folders created.
            Folders.CreateAnyFolder(path.Substring(0, path.LastIndexOf("\\")));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FileTypesClassifyByExtension()
        {
            Assert.True(FileTypes.IsInType("song.mp3", FileTypes.TypeAudio));
            Assert.Equal(FileTypes.DocFileTypes.TIFF, FileTypes.GetFileType("scan.tif"));
            Assert.Equal(FileTypes.DocFileTypes.OFFICE, FileTypes.GetFileType("letter.doc"));
            Assert.Equal(FileTypes.DocFileTypes.OTHER, FileTypes.GetFileType("archive.zip"));
            // The extension comes back in lower case and without the dot, so "Song.MP3" gives
            // "mp3".
            Assert.Equal("mp3", FileTypes.GetFileExtension(@"C:\Music\Song.MP3"));
            Assert.Equal("a.pdf", FileTypes.SetType("a.txt", "pdf"));
            // SetType replaces an existing extension, or adds one when there is none.
            Assert.Equal("a.pdf", FileTypes.SetType("a", "pdf"));
            Assert.True(FileTypes.IsMultiPage("scan.pdf"));
            Assert.False(FileTypes.IsMultiPage("song.mp3"));
        }

        [Fact]
        public void IsInTypeCutsExtensionsToThreeLetters()
        {
            Assert.True(FileTypes.IsInType("page.html", FileTypes.TypeWeb));
            // Four-letter extensions are cut to their first three letters, so html counts as htm,
            // jpeg as jpe and xlsx as xls.
            Assert.Equal(FileTypes.DocFileTypes.JPEG, FileTypes.GetFileType("photo.jpeg"));
            Assert.Equal(FileTypes.DocFileTypes.OFFICE, FileTypes.GetFileType("sheet.xlsx"));
            // Without a dot a short name is its own extension; a longer one has none.
            Assert.True(FileTypes.IsInType("mp3", FileTypes.TypeAudio));
            Assert.Equal(string.Empty, FileTypes.GetFileExtension("readme"));
            Assert.False(FileTypes.IsInType("readme", FileTypes.TypeTextView));
            Assert.False(FileTypes.IsInType(null, FileTypes.TypeAudio));
            // Each listed type is cut the same way, so SimpleTunes' masks such as "tif*" match; a short extension matches whole types only.
            Assert.True(FileTypes.IsInType("cover.tiff", "tif*,jpg"));
            // A one-letter extension matches none of the document types, so main.c falls to OTHER.
            Assert.Equal(FileTypes.DocFileTypes.OTHER, FileTypes.GetFileType("main.c"));
        }

        [Fact]
        public void IsFileInUseWhileAnotherStreamHoldsIt()
        {
            string file = MakeFile("locked.mp3");
            // FileShare.None makes any other open of the file fail for as long as this stream
            // lives.
            using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.True(Files.IsFileInUse(file));
                // The lock outlasts the whole wait, so the result is true, meaning the file is
                // still in use when the wait gives up.
                Assert.True(Files.WaitForFileInUse(file, 200, 50));
            }
            Assert.False(Files.IsFileInUse(file));
            Assert.False(Files.WaitForFileInUse(file));
        }

        [Fact]
        public void WaitForFileInUseReturnsOnceReleased()
        {
            string file = MakeFile("busy.mp3");
            var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None);
            // The timer closes the stream after 150 ms, well inside the 5000 argument, so the wait
            // ends with false once the file is free.
            using (new System.Threading.Timer(s => stream.Close(), null, 150, System.Threading.Timeout.Infinite))
                Assert.False(Files.WaitForFileInUse(file, 5000, 50));
        }

        [Fact]
        public void MoveReplacesOrKeepsTheDestination()
        {
            string source = MakeFile("a.mp3", "new");
            string dest = MakeFile("b.mp3", "old");

            // With the third argument false, the existing destination is kept and Move returns an
            // exception rather than throwing one.
            Exception kept = Files.Move(source, dest, false, false);
            Assert.NotNull(kept);
            Assert.Equal("old", File.ReadAllText(dest));
            Assert.True(File.Exists(source));

            // With the third argument true, the destination is overwritten and the source removed,
            // and the null return means success.
            Assert.Null(Files.Move(source, dest, true, false));
            Assert.Equal("new", File.ReadAllText(dest));
            Assert.False(File.Exists(source));

            // A source that can't be moved leaves the destination in place.
            Assert.NotNull(Files.Move(source, dest, true, false));
            Assert.Equal("new", File.ReadAllText(dest));
        }

        [Fact]
        public void MoveReturnsTheInheritErrorInsteadOfThrowing()
        {
            string source = MakeFile("c.mp3");
            string dest = _dir + "\\d.mp3";

            // Mono has no NTFS permissions: ForceInherit throws, and Move hands the error back.
            Assert.IsType<PlatformNotSupportedException>(Files.Move(source, dest));
            // The file still arrives even though an error is returned, so the error comes from a
            // step after the move itself.
            Assert.True(File.Exists(dest));
        }

        [Fact]
        public void WindowsPathsAreTakenApart()
        {
            Assert.True(Files.IsFullPath(@"C:\Music\song.mp3"));
            // UNC paths count as full paths as well.
            Assert.True(Files.IsFullPath(@"\\server\share\song.mp3"));
            Assert.False(Files.IsFullPath("song.mp3"));
            Assert.False(Files.IsFullPath(""));
            Assert.Equal("song.mp3", Files.GetFileName(@"C:\Music\song.mp3"));
            // A bare name has no folder part, and GetFileName gives an empty string for it rather
            // than the name itself.
            Assert.Equal(string.Empty, Files.GetFileName("song.mp3"));
            Assert.Equal(@"C:\Music", Files.GetFileFolder(@"C:\Music\song.mp3"));
            // A trailing backslash is dropped, which gives the folder itself.
            Assert.Equal(_dir, Files.GetFileFolder(_dir + "\\"));
            Assert.Equal(string.Empty, Files.GetFileFolder("song.mp3"));
            Assert.True(Files.IsValidFilename("song.mp3"));
            Assert.False(Files.IsValidFilename(""));
            // The NUL character isn't allowed in file names and is replaced by the given text.
            Assert.Equal("a_b", Files.ReplaceInvalidFileChars("a\0b", "_"));
            Assert.True(Folders.IsFolder(_dir));
            Assert.False(Folders.IsFolder(MakeFile("e.mp3")));
        }

        [Fact]
        public void TempFilesAreNewAndTyped()
        {
            string folder = Folders.TempFolderPath("SimpleTests");
            Assert.True(Directory.Exists(folder));
            Assert.StartsWith(Path.GetTempPath(), folder);

            string temp = Files.TempFileExt(".mp3", "");
            Assert.EndsWith(".mp3", temp);
            // TempFileExt returns a new name with the requested extension but doesn't create the
            // file.
            Assert.False(File.Exists(temp));
        }

        [Fact]
        public void UniqueFileNumbersTakenNames()
        {
            string file = _dir + "\\song.mp3";
            // A free name comes back unchanged unless the last argument forces a number. Numbers
            // use three digits after the "-" separator.
            Assert.Equal(file, Files.UniqueFile(file, 3, "-", false));
            Assert.Equal(_dir + "\\song-001.mp3", Files.UniqueFile(file, 3, "-", true));

            File.WriteAllText(file, "x");
            Assert.Equal(_dir + "\\song-001.mp3", Files.UniqueFile(file, 3, "-", false));
            File.WriteAllText(_dir + "\\song-001.mp3", "x");
            // With song.mp3 and song-001.mp3 both taken, the next free number, 002, is returned,
            // and the forced form returns the same name here.
            Assert.Equal(_dir + "\\song-002.mp3", Files.UniqueFile(file, 3, "-", false));
            Assert.Equal(_dir + "\\song-002.mp3", Files.UniqueFile(file, 3, "-", true));

            // Names without an extension, also in a folder with a dot in its name.
            Assert.Equal(_dir + "\\song", Files.UniqueFile(_dir + "\\song", 3, "-", false));
            string plain = MakeFile("john.doe\\song");
            // The dot in the folder name john.doe isn't taken as an extension, so the number goes
            // at the end of song.
            Assert.Equal(_dir + "\\john.doe\\song-001", Files.UniqueFile(plain, 3, "-", false));
        }

        [Fact]
        public void GetNumerableNameTakesTheFirstFreeNumber()
        {
            // Numbers 1, 2 and 4 are taken under the prefix, so 3 is the first gap. Other7 has a
            // different prefix and doesn't count.
            Assert.Equal("Playlist3", Files.GetNumerableName(new[] { "Playlist1", "Playlist2", "Playlist4", "Other7" }, "Playlist"));
            // Order doesn't matter: with 1 and 2 taken, the result is 3.
            Assert.Equal("Playlist3", Files.GetNumerableName(new[] { "Playlist2", "Playlist1" }, "Playlist"));
            // PlaylistX has no number after the prefix, so 1 is still free.
            Assert.Equal("Playlist1", Files.GetNumerableName(new[] { "PlaylistX" }, "Playlist"));
        }

        [Fact]
        public void CreateAnyFolderMakesTheMissingParents()
        {
            string deep = _dir + "\\a\\b\\c";
            Assert.True(Folders.CreateAnyFolder(deep));
            Assert.True(Directory.Exists(deep));
            // Calling it again on a folder that already exists still gives true.
            Assert.True(Folders.CreateAnyFolder(deep));
            // A bare name such as "nofolder" gives false.
            Assert.False(Folders.CreateAnyFolder("nofolder"));
        }

        [Fact]
        public void FolderCopyCopiesSubfoldersOnlyWhenAsked()
        {
            MakeFile("src\\top.mp3");
            MakeFile("src\\sub\\inner.mp3");

            // With the last argument false, only the top-level files are copied and sub isn't
            // created.
            Folders.FolderCopy(_dir + "\\src", _dir + "\\flat", false);
            Assert.True(File.Exists(_dir + "\\flat\\top.mp3"));
            Assert.False(Directory.Exists(_dir + "\\flat\\sub"));

            Folders.FolderCopy(_dir + "\\src", _dir + "\\deep", true);
            Assert.Equal("x", File.ReadAllText(_dir + "\\deep\\sub\\inner.mp3"));

            // A missing source folder throws DirectoryNotFoundException instead of returning.
            Assert.Throws<DirectoryNotFoundException>(() => Folders.FolderCopy(_dir + "\\missing", _dir + "\\none", true));
        }

        [Fact]
        public void SystemAndReadableFolders()
        {
            Assert.True(Folders.IsSystemFolder(@"C:\$Recycle.Bin"));
            Assert.True(Folders.IsSystemFolder(@"D:\System Volume Information"));
            // Program Files counts as a system folder, and so do the folders below it.
            Assert.True(Folders.IsSystemFolder(@"C:\Program Files\Vendor"));
            Assert.False(Folders.IsSystemFolder(@"D:\Music"));
            Assert.True(Folders.IsFolderAccessible(_dir));
            // A folder that doesn't exist is reported as not accessible rather than throwing.
            Assert.False(Folders.IsFolderAccessible(_dir + "\\missing"));
        }

        private static List<string> Found(params string[] paths)
        {
            return paths.Select(p => p.Replace('\\', '/')).ToList();
        }

        private static List<string> Found(StringCollection results)
        {
            return Found(results.Cast<string>().ToArray());
        }

        [Fact]
        public void DirSearchFindsByWildcardPathAndRegex()
        {
            string top = MakeFile("top.mp3");
            string live = MakeFile("Live\\track.mp3");
            string song = MakeFile("Live\\Deep\\song.wma");
            MakeFile("Studio\\song.txt");

            // Without subfolders, *.mp3 finds only top.mp3 and not Live\track.mp3.
            Assert.Equal(Found(top), Found(Folders.DirSearch(_dir, false, false, false, false, "*.mp3", null)));

            // Subfolder searches list the searched folder's files and those of the folders below; plain text is a contains-match.
            Assert.Equal(Found(top), Found(Folders.DirSearch(_dir, true, false, false, false, "top", null)));
            List<string> songs = Found(Folders.DirSearch(_dir, true, false, false, false, "song", null));
            // "song" is found in Live\Deep\song.wma and in Studio\song.txt, two files in all.
            Assert.Equal(2, songs.Count);
            Assert.Contains(Found(song)[0], songs);

            // By full path, a folder whose path holds the term gives all of its files, and so do its subfolders.
            Assert.Equal(Found(live, song), Found(Folders.DirSearch(_dir, true, true, false, false, "live", null)));
            // With the fourth argument true, the term is a regular expression tried against the
            // full path, and song.txt fails the $-anchored extension group.
            Assert.Equal(Found(song), Found(Folders.DirSearch(_dir, true, true, true, false, @"song\.(wma|mp3)$", null)));

            // A bad pattern ends the search with what was found so far.
            var results = new StringCollection { "kept" };
            // "[" isn't a valid regular expression. The passed collection is returned as it is,
            // holding only its earlier "kept" entry.
            Assert.Same(results, Folders.DirSearch(_dir, false, false, true, false, "[", results));
            Assert.Single(results);
        }

        [Fact]
        public void ReplaceMyFoldersNamesShellFolders()
        {
            // "My Documents" maps to the Personal folder, with a trailing backslash added.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\", Folders.ReplaceMyFolders("My Documents"));
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\", Folders.ReplaceMyFolders("Desktop"));
            // A path that names no shell folder comes back unchanged.
            Assert.Equal(@"C:\Music", Folders.ReplaceMyFolders(@"C:\Music"));
        }

        [Fact]
        public void TextFilesAppendAndReadLines()
        {
            string dest = MakeFile("dest.txt", "one\n");
            string more = MakeFile("more.txt", "two\nthree\n");

            TextFiles.AppendTextFiles(dest, more);
            // A missing source file is skipped without an error and adds nothing.
            TextFiles.AppendTextFiles(dest, _dir + "\\missing.txt");
            // Line endings are dropped, giving one list entry per line.
            Assert.Equal(new List<string> { "one", "two", "three" }, TextFiles.ReadTextFileToList(dest));
        }

        [Fact]
        public void StringsHelpers()
        {
            Assert.Equal("Hello World", Strings.TitleCase("hello world"));
            string[] names = Strings.StringArray("a");
            // StringAdd takes the array by ref because an array can't grow, so adding an item
            // means replacing it with a longer one.
            Strings.StringAdd(ref names, "b");
            Assert.Equal(new[] { "a", "b" }, names);
        }

        [Fact]
        public void StrLikeMatchesWildcards()
        {
            Assert.True(Strings.StrLike("song.mp3", "*.mp3"));
            Assert.False(Strings.StrLike("song.mp3", "*.wma"));
            Assert.True(Strings.StrLike("song1.mp3", "song?.mp3"));
            // ? also matches no character, so song.mp3 fits song?.mp3. It matches at most one
            // character, though, so song12.mp3 doesn't.
            Assert.True(Strings.StrLike("song.mp3", "song?.mp3"));
            Assert.False(Strings.StrLike("song12.mp3", "song?.mp3"));
            // A name without a dot is matched as "name.", so "*.*" takes it too.
            Assert.True(Strings.StrLike("readme", "*.*"));
            // A plus sign matches only itself. A space in the pattern doesn't match it, and in a
            // pattern it isn't a regular-expression repeat.
            Assert.False(Strings.StrLike("a+b.txt", "a b.txt"));
            Assert.True(Strings.StrLike("a+b.txt", "a+b.txt"));
        }

        /// <summary>
        /// A public type with public fields and an implicit parameterless constructor, which is
        /// what XmlSerializer needs.
        /// </summary>
        public class Track
        {
            public string Title;
            public int Number;
        }

        [Fact]
        public void XmlRoundTrip()
        {
            // XmlSerializeToString is called as an extension method on the object.
            string xml = new Track { Title = "Song", Number = 3 }.XmlSerializeToString();
            Assert.Contains("<Title>Song</Title>", xml);

            Track back = Strings.XmlDeserializeFromString<Track>(xml);
            Assert.Equal("Song", back.Title);
            Assert.Equal(3, back.Number);
            // A document with a DOCTYPE is rejected with InvalidOperationException rather than
            // deserialized.
            Assert.Throws<InvalidOperationException>(() => Strings.XmlDeserializeFromString<Track>("<!DOCTYPE Track []><Track/>"));
        }

        [Fact]
        public void GetOEMNameReadsTheRegistration()
        {
            // CreateSubKey opens the key under HKLM, or creates it if it's missing. Afterwards
            // only the value is removed, not the key.
            RegistryKey reg = Registry.LocalMachine.CreateSubKey("Software\\SimpleIndex\\Registration");
            reg.SetValue("OEMSendName", "Acme Send");
            try
            {
                // For SimpleSend, the stored OEMSendName value is returned. Names with no stored
                // value come back as they were passed.
                Assert.Equal("Acme Send", Reg32.GetOEMName("SimpleSend"));
                Assert.Equal("SimpleIndex", Reg32.GetOEMName("SimpleIndex"));
                Assert.Equal("Other", Reg32.GetOEMName("Other"));
            }
            finally
            {
                reg.DeleteValue("OEMSendName");
            }
        }
    }
}
