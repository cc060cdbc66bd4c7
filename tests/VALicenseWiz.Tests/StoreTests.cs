using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Win32;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;
using Xunit;
using ZenvoRix.InstallKey.ClientSide;

namespace VALicenseWiz.Tests
{
    /// <summary>
    /// The wizard's registry store and the surety storages.
    /// </summary>
    [Collection("Licence store")]
    public class StoreTests
    {
        /// <summary>
        /// Must be the key RegistryDetails writes under HKCU, since cleanup opens it directly.
        /// </summary>
        private const string SettingPath = @"Software\CYTATIX Controls\LorsaVan\LorsaVan License Wizard\Setting";

        [Fact]
        public void RegistryValues_WriteAndReadBack()
        {
            // A fresh serial keeps a value left by an earlier run from making the read-back pass.
            string serial = "SN-" + Guid.NewGuid().ToString("N");
            // DicRegValues is shared static state, so it is cleared before and after; the
            // collection keeps store tests from running in parallel.
            RegistryDetails.DicRegValues.Clear();
            Assert.True(RegistryDetails.WriteOne_New("Serial Number", serial));
            RegistryDetails.DicRegValues["Company"] = "Example Ltd";
            Assert.True(RegistryDetails.WriteAll_New());

            RegistryDetails.DicRegValues.Clear();
            RegistryDetails.Read();
            Assert.Equal(serial, RegistryDetails.DicRegValues["Serial Number"]);
            Assert.Equal("Example Ltd", RegistryDetails.DicRegValues["Company"]);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingPath, true))
            {
                // DeleteValue throws when the value is absent, so both writes must have happened.
                key.DeleteValue("Serial Number");
                key.DeleteValue("Company");
            }
            RegistryDetails.DicRegValues.Clear();
        }

        [Fact]
        public void FileSuretyStorage_RestoresWhatItPersisted()
        {
            FileSuretyStorage storage = new FileSuretyStorage("RoundTrip.dat");
            string path = SOLRELIO.Application.App.GetAbsoultePath("RoundTrip.dat");
            File.Delete(path);
            // A missing file restores as null.
            Assert.Null(storage.RestoreSurety());

            storage.PersistSurety("<Surety>one</Surety>");
            // The second persist must replace the first, not append to it.
            storage.PersistSurety("<Surety>two</Surety>");
            Assert.Equal("<Surety>two</Surety>", storage.RestoreSurety());
            File.Delete(path);
        }

        [Fact]
        public void IsolatedSuretyStorage_RestoresWhatItPersisted()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                IsolatedSuretyStorage storage = new IsolatedSuretyStorage();
                storage.StorageFile = store;
                // Initialising with "LorsaVan" makes the storage use LorsaVan.dat.
                storage.Initialize("LorsaVan");
                if (store.FileExists("LorsaVan.dat"))
                    store.DeleteFile("LorsaVan.dat");
                Assert.Null(storage.RestoreSurety());

                storage.PersistSurety("<Surety>isolated</Surety>");
                Assert.True(store.FileExists("LorsaVan.dat"));
                Assert.Equal("<Surety>isolated</Surety>", storage.RestoreSurety());
                store.DeleteFile("LorsaVan.dat");
            }
        }
    }
}
