using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINENOR.LorsaVan.LorsaVanUpdater;
using SOLRELIO.Common;
using Xunit;

namespace LorsaVanUpdater.Tests
{
    /// <summary>
    /// The updater's rules for comparing the server's FileInformation.xml with the local one.
    /// </summary>
    public class ComparisonRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder, and Dispose
        /// removes it.
        /// </summary>
        private readonly string _root = Updater.NewFolder();

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private static UpdateInfoFileOperationFileInfo File(string name, string version, string md5, long size)
        {
            return new UpdateInfoFileOperationFileInfo()
            {
                Name = name, Version = version, RelativePath = "\\" + name, md5 = md5, FileSizeInBytes = size, Description = string.Empty,
                IsFileRenamed = new UpdateInfoFileOperationFileInfoIsFileRenamed() { OriginalName = string.Empty, Value = "False" }
            };
        }

        private string WriteInfo(string name, string version, params UpdateInfoFileOperationFileInfo[] files)
        {
            UpdateInfo info = new UpdateInfo()
            {
                Header = new UpdateInfoHeader() { Version = version, UpdatedOn = "01/02/2026" },
                FileOperation = new UpdateInfoFileOperation() { UpdateFiles = files, DeleteFiles = new UpdateInfoFileOperationFileInfo1[0] }
            };
            string path = Path.Combine(_root, name);
            Updater.Write(info, path);
            return path;
        }

        /// <summary>
        /// GetFilesToUpdate is private and is reached by reflection. The 0L fills the slot of its
        /// long out parameter.
        /// </summary>
        private List<UpdateInfoFileOperationFileInfo> Compare(string serverPath, string localPath, out long bytes)
        {
            LorsaVanUpdateWindow window = Updater.Create(ApplicationType.SOLO, _root, _root);
            object[] args = new object[] { serverPath, localPath, 0L };
            List<UpdateInfoFileOperationFileInfo> result = (List<UpdateInfoFileOperationFileInfo>)window.GetType()
                .GetMethod("GetFilesToUpdate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(window, args);
            // After Invoke the out value sits in the argument array.
            bytes = (long)args[2];
            return result;
        }

        private const string Md5A = "0123456789abcdef0123456789abcdef";
        private const string Md5B = "fedcba9876543210fedcba9876543210";

        [Fact]
        public void NewerServer_TakesFilesWithOtherVersionOrMd5AndNewFiles()
        {
            string local = WriteInfo("local.xml", "1.0.0.0", File("a.dll", "1.0.0.0", Md5A, 10), File("b.dll", "1.0.0.0", Md5A, 20),
                File("c.dll", "1.0.0.0", Md5A, 30), File("gone.dll", "1.0.0.0", Md5A, 40));
            // a.dll matches in version and md5 and is skipped; b.dll differs by version, c.dll by
            // md5, and d.dll exists only on the server. gone.dll exists only locally and is not
            // listed. bytes are the server sizes: 21 + 31 + 50 = 102.
            string server = WriteInfo("server.xml", "1.0.1.0", File("a.dll", "1.0.0.0", Md5A, 10), File("b.dll", "1.0.1.0", Md5A, 21),
                File("c.dll", "1.0.0.0", Md5B, 31), File("d.dll", "", Md5B, 50));

            long bytes;
            List<UpdateInfoFileOperationFileInfo> files = Compare(server, local, out bytes);
            Assert.Equal(new[] { "b.dll", "c.dll", "d.dll" }, files.Select(f => f.Name).ToArray());
            Assert.Equal(21 + 31 + 50, bytes);
        }

        [Fact]
        public void ServerNotNewer_NoFiles()
        {
            string local = WriteInfo("local.xml", "1.2.0.0", File("a.dll", "1.0.0.0", Md5A, 10));
            string server = WriteInfo("server.xml", "1.1.9.9", File("a.dll", "1.0.0.1", Md5B, 11));
            long bytes;
            Assert.Null(Compare(server, local, out bytes));
            Assert.Equal(0, bytes);
        }

        [Fact]
        public void FileInformationFailingTheSchema_IsNotCompared()
        {
            string good = WriteInfo("good.xml", "1.0.0.0", File("a.dll", "1.0.0.0", Md5A, 10));
            // "latest" is not a version and "not-a-hash" is not an md5, so either file fails the
            // schema.
            string badVersion = WriteInfo("badVersion.xml", "latest", File("a.dll", "1.0.0.1", Md5B, 11));
            string badMd5 = WriteInfo("badMd5.xml", "2.0.0.0", File("a.dll", "1.0.0.1", "not-a-hash", 11));
            long bytes;
            Assert.Null(Compare(badVersion, good, out bytes));
            Assert.Null(Compare(badMd5, good, out bytes));
            // A local file that fails the schema is not read: no update list, and no failure.
            string newer = WriteInfo("newer.xml", "2.0.0.0", File("a.dll", "1.0.0.1", Md5B, 11));
            Assert.Null(Compare(newer, badMd5, out bytes));
            Assert.Equal(0, bytes);
        }

        [Fact]
        public void DeleteFiles_RemovesListedFilesWithoutVersion()
        {
            string install = Path.Combine(_root, "install");
            Directory.CreateDirectory(install);
            System.IO.File.WriteAllText(Path.Combine(install, "obsolete.txt"), "x");
            System.IO.File.WriteAllText(Path.Combine(install, "kept.txt"), "y");
            LorsaVanUpdateWindow window = Updater.Create(ApplicationType.SOLO, install, _root);
            // The latest update info is set directly, so DeleteFiles runs without any check before
            // it.
            Updater.Set(window, "ObjLatestUpdateInfo", new UpdateInfo()
            {
                Header = new UpdateInfoHeader() { Version = "1.0.0.0" },
                FileOperation = new UpdateInfoFileOperation()
                {
                    UpdateFiles = new UpdateInfoFileOperationFileInfo[0],
                    DeleteFiles = new[] { new UpdateInfoFileOperationFileInfo1() { Name = "obsolete.txt", RelativePath = Path.DirectorySeparatorChar + "obsolete.txt", Version = string.Empty } }
                }
            });
            Updater.Call(window, "DeleteFiles");
            Assert.False(System.IO.File.Exists(Path.Combine(install, "obsolete.txt")));
            // A file not named in DeleteFiles is left in place.
            Assert.True(System.IO.File.Exists(Path.Combine(install, "kept.txt")));
        }
    }
}
