/*
 * Checks the Files shell calls against a throwaway home folder: delete and recycle move files into
 * a trash folder, silent delete removes them outright, and showing properties must simply return.
 * The constructor points HOME and XDG_DATA_HOME at a fresh temporary folder, and Dispose restores
 * both and deletes that folder, so every test starts with an empty trash. The tests then read
 * trash paths under either data/Trash/files or .local/share/Trash/files.
 */
using System;
using System.IO;
using Simple.FileFunctions;
using Xunit;

// The tests change environment variables (HOME, XDG_DATA_HOME, WPD_DEVICES) that the whole process sees.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Simple.Tests
{
    // Files' shell calls run through the shell32 stand-in (stubs/shell32), with the trash in a temporary HOME.
    public class ShellTests : IDisposable
    {
        private readonly string _home;
        private readonly string _oldHome;
        private readonly string _oldData;

        public ShellTests()
        {
            // The "N" format gives the GUID as bare hex digits, so each test instance gets its own
            // folder name.
            _home = Path.Combine(Path.GetTempPath(), "SimpleShell" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_home);
            // Both old values may be null; SetEnvironmentVariable with null removes the variable,
            // so Dispose also restores an unset state.
            _oldHome = Environment.GetEnvironmentVariable("HOME");
            _oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("HOME", _home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
            // Recursive, so trash contents made under the temporary home go with it.
            Directory.Delete(_home, true);
        }

        [Fact]
        public void DeletePutsTheFileIntoTheTrash()
        {
            string file = Path.Combine(_home, "song.mp3");
            File.WriteAllText(file, "tune");

            // The backslash form of the path must still be accepted; the later Delete on the same
            // path returns false because the file is gone.
            Assert.True(Files.Delete(file.Replace('/', '\\')));
            Assert.False(File.Exists(file));
            Assert.Equal("tune", File.ReadAllText(Path.Combine(_home, "data", "Trash", "files", "song.mp3")));
            Assert.False(Files.Delete(file));

            File.WriteAllText(file, "again");
            Assert.True(Files.MoveToRecycleBin(file));
            // The first song.mp3 is still in the trash, so the second lands as song.mp3.2.
            Assert.Equal("again", File.ReadAllText(Path.Combine(_home, "data", "Trash", "files", "song.mp3.2")));
        }

        [Fact]
        public void TrashFallsBackToTheHomeFolder()
        {
            // With XDG_DATA_HOME removed, the trash is expected under HOME/.local/share.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            string file = Path.Combine(_home, "song.mp3");
            File.WriteAllText(file, "tune");

            Assert.True(Files.Send(file));
            Assert.True(File.Exists(Path.Combine(_home, ".local", "share", "Trash", "files", "song.mp3")));
        }

        [Fact]
        public void DeleteCompletelySilentRemovesAFolderWithItsFiles()
        {
            string folder = Path.Combine(_home, "Album");
            Directory.CreateDirectory(Path.Combine(folder, "Disc 1"));
            File.WriteAllText(Path.Combine(folder, "Disc 1", "song.mp3"), "tune");

            Assert.True(Files.DeleteCompletelySilent(folder));
            Assert.False(Directory.Exists(folder));
            // No Trash folder at all shows the silent delete bypasses the trash.
            Assert.False(Directory.Exists(Path.Combine(_home, "data", "Trash")));
            Assert.False(Files.DeleteCompletelySilent(folder));
        }

        [Fact]
        public void ShowFilePropertiesReturns()
        {
            string file = Path.Combine(_home, "song.mp3");
            File.WriteAllText(file, "tune");

            // Only checks that no exception escapes, for an existing file and for a missing one.
            Files.ShowFileProperties(file);
            Files.ShowFileProperties(Path.Combine(_home, "missing.mp3"));
        }
    }
}
