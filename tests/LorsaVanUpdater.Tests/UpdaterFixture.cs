using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using PRINENOR.LorsaVan.LorsaVanUpdater;
using SOLRELIO.Common;

namespace LorsaVanUpdater.Tests
{
    /// <summary>
    /// Makes an updater window with the fields its constructor would set (the constructor also
    /// starts the background check, which the tests call directly) and calls its private members.
    /// </summary>
    internal static class Updater
    {
        /// <summary>
        /// Static is included so that one set of flags finds any field or method.
        /// </summary>
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static LorsaVanUpdateWindow Create(ApplicationType type, string installFolder, string serverFolder)
        {
            // GetUninitializedObject skips the constructor and the field initializers. Any field a
            // tested method reads must be set here, or it stays null or zero.
            LorsaVanUpdateWindow window = (LorsaVanUpdateWindow)FormatterServices.GetUninitializedObject(typeof(LorsaVanUpdateWindow));
            Set(window, "ServerBaseFolderPath", serverFolder);
            Set(window, "TempFolderPath", Path.GetTempPath());
            Set(window, "_isXMLValid", true);
            Set(window, "UpdatedVersion", "0.0.0.0");
            Set(window, "CurrentVersion", "0.0.0.0");
            Set(window, "LorsaVanOfflineUpdatePath", string.Empty);
            Set(window, "LorsaVanAvailableVersion", string.Empty);
            Set(window, "ZipPassword", "ZIP_PASSWORD_PLACEHOLDER");
            Set(window, "FileExtensionsToZip", new List<string>() { ".config", ".ini", ".sqlce", ".winmd" });
            Set(window, "_ApplicationType", type);
            Set(window, "_ProgressStatus", new ProgressStatus());
            Set(window, "DestinationDirectoryInfo", new DirectoryInfo(installFolder));
            return window;
        }

        public static void Set(object target, string field, object value)
        {
            // GetField returns null for an unknown name, so a misspelled field fails here with a
            // NullReferenceException.
            target.GetType().GetField(field, All).SetValue(target, value);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, All).GetValue(target);
        }

        /// <summary>
        /// The TargetInvocationException is unwrapped so that tests see the method's own exception.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                // GetMethod throws AmbiguousMatchException if the name is overloaded.
                return target.GetType().GetMethod(method, All).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// The updater reads the installed version from LorsaVan.exe beside it; the test assembly
        /// stands in for it.
        /// </summary>
        public static void ProvideInstalledExe()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorsaVan.exe");
            // Copied only once; later tests reuse the copy.
            if (!File.Exists(exe))
                File.Copy(typeof(Updater).Assembly.Location, exe);
        }

        public static UpdateInfo Read(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (UpdateInfo)new XmlSerializer(typeof(UpdateInfo)).Deserialize(stream);
            }
        }

        public static void Write(UpdateInfo info, string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(UpdateInfo)).Serialize(writer, info);
            }
        }

        public static string NewFolder()
        {
            // The GUID gives each call its own folder under the temp path.
            string folder = Path.Combine(Path.GetTempPath(), "lvu-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
