using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Ionic.Zip;
using PRINENOR.LorsaVan.LorsaVanUpdater;
using SOLRELIO.Common;
using Xunit;

namespace LorsaVanUpdater.Tests
{
    /// <summary>
    /// Check for an update against a folder standing in for the server, a download retry
    /// against a local web server, and the offline package; then the comparison rules.
    /// </summary>
    public class UpdaterTests
    {
        private const string ServerVersion = "1.1.0.0";

        /// <summary>
        /// The same install path holds first the server's files (for the server's
        /// FileInformation.xml) and then the installed files, because FileInformation.xml names
        /// files by their path below the install folder.
        /// </summary>
        [Fact]
        public void CheckForUpdate_FindsChangedAndMissingFilesOfANewerServerVersion()
        {
            Updater.ProvideInstalledExe();
            string root = Updater.NewFolder();
            string install = Path.Combine(root, "LorsaVan");
            string server = Path.Combine(root, "server");
            try
            {
                // Server state of the install folder.
                Directory.CreateDirectory(Path.Combine(install, "Devices"));
                File.WriteAllText(Path.Combine(install, "same.dat"), "unchanged");
                File.WriteAllText(Path.Combine(install, "changed.dat"), "new content of the file");
                File.WriteAllText(Path.Combine(install, "Devices", "new.dat"), "only on the server");
                File.WriteAllText(Path.Combine(install, "LorsaVan.exe.config"), "<configuration />");
                Directory.CreateDirectory(Path.Combine(server, ServerVersion));
                string serverInfo = Path.Combine(server, ServerVersion, "FileInformation.xml");
                LorsaVanUpdateWindow serverSide = Updater.Create(ApplicationType.SOLO, install, null);
                Updater.Call(serverSide, "CreateFileInformation", serverInfo, Path.GetTempPath() + @"LorsaVan\ZipTempFolder");
                Assert.True((bool)Updater.Call(serverSide, "ValidateXmlAgainstSchema", serverInfo));
                UpdateInfo info = Updater.Read(serverInfo);
                info.Header.Version = ServerVersion;
                Updater.Write(info, serverInfo);

                // Installed state.
                Directory.Delete(install, true);
                Directory.CreateDirectory(install);
                File.WriteAllText(Path.Combine(install, "same.dat"), "unchanged");
                File.WriteAllText(Path.Combine(install, "changed.dat"), "old content");
                File.WriteAllText(Path.Combine(install, "LorsaVan.exe.config"), "<configuration />");

                LorsaVanUpdateWindow window = Updater.Create(ApplicationType.OFFLINE_SOLO_UPDATESELF, install, Path.Combine(server, ServerVersion));
                Assert.True((bool)Updater.Call(window, "CheckForUpdate"));

                List<UpdateInfoFileOperationFileInfo> files = Updater.Get<List<UpdateInfoFileOperationFileInfo>>(window, "FilesToBeDownloaded");
                string[] paths = files.Select(f => f.RelativePath.Replace('\\', '/')).OrderBy(p => p, StringComparer.Ordinal).ToArray();
                Assert.Equal(new[] { "/Devices/new.dat", "/changed.dat" }, paths);
                Assert.Equal(ServerVersion, Updater.Get<string>(window, "UpdatedVersion"));
                Assert.Equal("new content of the file".Length + "only on the server".Length, (int)Updater.Get<double>(window, "DownloadSize"));
                Assert.Equal(2, Updater.Get<List<FileToDownloadInfo>>(window, "FileInfoList").Count);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DownloadRetry_AddsTheRangedTailToThePartialCopy()
        {
            string root = Updater.NewFolder();
            byte[] content = System.Text.Encoding.ASCII.GetBytes("0123456789abcdefghij");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            string range = null;
            try
            {
                // The server answers a range as a web server does: 206 with the tail and Content-Range.
                server.GetContextAsync().ContinueWith(request =>
                {
                    HttpListenerContext context = request.Result;
                    range = context.Request.Headers["Range"];
                    int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                    if (range != null)
                    {
                        context.Response.StatusCode = 206;
                        context.Response.AddHeader("Content-Range", "bytes " + from + "-" + (content.Length - 1) + "/" + content.Length);
                    }
                    context.Response.OutputStream.Write(content, from, content.Length - from);
                    context.Response.Close();
                });
                UpdateInfoFileOperationFileInfo file = new UpdateInfoFileOperationFileInfo { Name = "file.dat", RelativePath = "/file.dat", IsFileRenamed = new UpdateInfoFileOperationFileInfoIsFileRenamed { Value = "false" } };
                LorsaVanUpdateWindow window = Updater.Create(ApplicationType.SOLO, root, "http://127.0.0.1:" + port + "/server");
                Updater.Set(window, "TempFolderPath", root + "/");
                Updater.Call(window, "CreateFileInfoList", new List<UpdateInfoFileOperationFileInfo> { file });
                string local = root + @"/LorsaVan\Binaries/file.dat";
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.WriteAllBytes(local, content.Take(8).ToArray());

                ((System.Threading.Tasks.Task)Updater.Call(window, "DownloadFileWithRetryAsync", file)).Wait();

                Assert.Equal("bytes=8-", range);
                Assert.Equal(content, File.ReadAllBytes(local));
            }
            finally
            {
                server.Close();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void OfflinePackage_IsZippedWithTheRegistrationCodeAsPassword()
        {
            string root = Updater.NewFolder();
            try
            {
                string package = Path.Combine(root, "LorsaVanUpdate");
                Directory.CreateDirectory(Path.Combine(package, ServerVersion));
                File.WriteAllText(Path.Combine(package, ServerVersion, "LorsaVan.exe"), "binary");
                LorsaVanUpdateWindow window = Updater.Create(ApplicationType.OFFLINE_UPDATEOTHERS, root, root);
                Updater.Set(window, "ZipPassword", "1ABCDEFGHIJ-KLMNOPQRSTU-VWXYZ012345-6789ABCD");

                Updater.Call(window, "ZipOfflineUpdates", new DirectoryInfo(package));

                string zipPath = root + "\\LorsaVanUpdate.zip";
                Assert.True(File.Exists(zipPath));
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    ZipEntry entry = zip.Entries.First(e => e.FileName.EndsWith("LorsaVan.exe"));
                    Assert.True(entry.UsesEncryption);
                    Assert.Throws<BadPasswordException>(() => entry.Extract(new MemoryStream()));
                    MemoryStream content = new MemoryStream();
                    entry.ExtractWithPassword(content, "1ABCDEFGHIJ-KLMNOPQRSTU-VWXYZ012345-6789ABCD");
                    Assert.Equal("binary", System.Text.Encoding.UTF8.GetString(content.ToArray()));
                }
                File.Delete(zipPath);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void OfflineData_ReadsStringDictionaryAndRefusesOtherTypes()
        {
            string root = Updater.NewFolder();
            try
            {
                using (FileStream file = File.Create(Path.Combine(root, "OfflineLorsaVanUpdateInfo.txt")))
                {
                    new BinaryFormatter().Serialize(file, new Dictionary<string, string> { { "LorsaVan Previous Version", "1.0.0.0" } });
                }
                LorsaVanUpdateWindow window = Updater.Create(ApplicationType.OFFLINE_SOLO_UPDATESELF, root, root);
                Updater.Set(window, "LorsaVanOfflineUpdatePath", root);
                Updater.Set(window, "OfflineCultureCodeList", new List<string>());
                Updater.Call(window, "ReadLicenseData");
                Assert.Equal("1.0.0.0", Updater.Get<string>(window, "CurrentVersion"));

                // A collection of other element types is refused by the same binder.
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = (SerializationBinder)Activator.CreateInstance(typeof(LorsaVanUpdateWindow).GetNestedType("OfflineDataBinder", BindingFlags.NonPublic));
                MemoryStream other = new MemoryStream();
                new BinaryFormatter().Serialize(other, new Dictionary<string, int> { { "count", 1 } });
                other.Position = 0;
                Assert.Throws<SerializationException>(() => formatter.Deserialize(other));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
