using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;
using Xunit;
using ZenvoRix.InstallKey.ClientSide;
using ZenvoRix.InstallKey.Common;

namespace VALicenseWiz.Tests
{
    /// <summary>
    /// The licence state that LorsaVanFeatures keeps and that 001 reads: never licensed
    /// without a licence signed by the licence server.
    /// </summary>
    [Collection("Licence store")]
    public class LicenceStateTests : IDisposable
    {
        private const string ServiceUrl = "http://127.0.0.1:18733/InstallKeyWeb/Validator.svc";

        /// <summary>
        /// The file FileSuretyStorage writes for the LorsaVan keyset.
        /// </summary>
        private readonly string _suretyPath = SOLRELIO.Application.App.GetAbsoultePath("LorsaVan.dat");

        public LicenceStateTests()
        {
            // Deleted before and after each test, so no stored licence reaches another test;
            // File.Delete does not throw if it is missing.
            File.Delete(_suretyPath);
        }

        public void Dispose()
        {
            File.Delete(_suretyPath);
        }

        /// <summary>
        /// The outs are reset, so the caller sees only what IsLorsaVanLicensed sets.
        /// </summary>
        private static bool IsLicensed(out bool isTrial, out int daysLeft)
        {
            isTrial = false;
            daysLeft = 0;
            List<FeaturesStatus> features = new List<FeaturesStatus>();
            Customer customer = null;
            return LorsaVanFeatures.IsLorsaVanLicensed(ref isTrial, ref daysLeft, ref features, ref customer);
        }

        [Fact]
        public void NoLicenceStored_IsNotLicensed()
        {
            bool isTrial;
            int daysLeft;
            Assert.False(IsLicensed(out isTrial, out daysLeft));
            Assert.False(isTrial);

            ClientSideValidator validator = new ClientSideValidator("LorsaVan", "LorsaVan", "YOUR_PK_STRING", "YOUR_SERVER_KEY");
            Assert.False(validator.IsValidated);
            Assert.False(validator.IsTrialLicense(EnumIsTrialMethodology.LocalOnly));
            // days starts at 5, so the assertion shows IsTrialExpired sets it to 0 rather than
            // leaving it.
            int days = 5;
            Assert.True(validator.IsTrialExpired(EnumIsTrialMethodology.LocalOnly, ref days));
            Assert.Equal(0, days);
        }

        [Fact]
        public void StoredSuretiesWithoutServerSignature_AreNeverLicensed()
        {
            long now = DateTime.Now.Ticks;
            // Trial that expired a day ago and was last used two days ago.
            Surety expiredTrial = NewSurety(true, now - TimeSpan.TicksPerDay, now - 2 * TimeSpan.TicksPerDay);
            // Trial still 30 days from expiry but last used tomorrow, as if the clock had been set
            // back.
            Surety clockSetBack = NewSurety(true, now + 30 * TimeSpan.TicksPerDay, now + TimeSpan.TicksPerDay);
            Surety permanent = NewSurety(false, 0, 0);
            Surety forgedSignature = NewSurety(false, 0, 0);
            // The signature field is filled, but not by the licence server.
            forgedSignature.Signature = Convert.ToBase64String(new byte[128]);

            foreach (Surety surety in new[] { expiredTrial, clockSetBack, permanent, forgedSignature })
            {
                FileSuretyStorage storage = new FileSuretyStorage();
                storage.Initialize("LorsaVan");
                storage.PersistSurety(Surety.SerializeSurety(surety, "LorsaVan"));
                Assert.True(File.Exists(_suretyPath));

                bool isTrial;
                int daysLeft;
                Assert.False(IsLicensed(out isTrial, out daysLeft));
                // A validator constructed fresh reads the stored surety on its own and must refuse
                // it too.
                Assert.False(new ClientSideValidator("LorsaVan", "LorsaVan", "YOUR_PK_STRING", "YOUR_SERVER_KEY").IsValidated);
            }
        }

        [Fact]
        public void LicenceServerRefuses_NothingIsStoredAndNeverLicensed()
        {
            using (ServiceHost host = LicenseValidatorStandIn.RefusingValidator.Start(new Uri(ServiceUrl)))
            {
                // The wizard's proxy reaches the server, which answers the request by name and refuses.
                Type proxyType = Internals.Wizard.GetType("DwmNative.ValidationServiceProxy`1", true).MakeGenericType(typeof(ServerTimeTransferObject));
                object proxy = Activator.CreateInstance(proxyType, new object[] { ServiceUrl });
                ValidatorRequest request = new ValidatorRequest() { RequestName = "ValidateSurety", RequestContent = Surety.SerializeSurety(NewSurety(false, 0, 0), "LorsaVan") };
                ValidatorResponse response = (ValidatorResponse)proxyType.GetMethod("ValidateRequest").Invoke(proxy, new object[] { request });
                Assert.Equal("ValidateSurety", response.ResponseName);
                // Any result other than Ok counts as a refusal.
                Assert.NotEqual(EnumValidateAgainstServerResult.Ok.ToString(), response.ResponseResult);

                Customer customer = new Customer() { CustomerName = "Jane Doe", CustomerCompany = "Example", CustomerSerialNo = "123" };
                List<Features> features = new List<Features>() { Features.FACTORY, Features.STANDARD_DEFAULT_FEATURES };

                // ValidateFeatures is not public, so it is called through Internals.
                bool validated = (bool)Internals.CallStatic("PRINENOR.LorsaVan.LicenseWizard.FeaturesManager.LorsaVanFeatures", "ValidateFeatures",
                    "ABCDEFGH ABCDEFGH ABCDEFGH ABCDEF12", features, customer, false);
                Assert.False(validated);

                ClientSideValidator validator = new ClientSideValidator("LorsaVan", "LorsaVan", "YOUR_PK_STRING", "YOUR_SERVER_KEY");
                Assert.False(validator.ValidateAgainstService("00000000 00000000 00000000 00000000", customer, features, false));
                int days = 0;
                // With the server refusing, a server-only check reports the trial as expired.
                Assert.True(validator.IsTrialExpired(EnumIsTrialMethodology.ServerOnly, ref days));

                // A refused validation must leave no surety file behind.
                Assert.False(File.Exists(_suretyPath));
                bool isTrial;
                int daysLeft;
                Assert.False(IsLicensed(out isTrial, out daysLeft));
                host.Close();
            }
        }

        private static Surety NewSurety(bool isTrial, long trialExpires, long lastUsed)
        {
            Surety surety = new Surety();
            surety.InstallGuid = Guid.NewGuid();
            surety.Keyset = "LorsaVan";
            surety.IsTrial = isTrial;
            surety.TrialExpiresTick = trialExpires;
            surety.LastUsedTick = lastUsed;
            surety.ValidationStatus = EnumValidationStatus.Ok;
            surety.ValidatedDateUtc = DateTime.UtcNow;
            // The FACTORY feature, so the surety claims a feature as a real licence would.
            surety.Properties.Add(new SuretyProperty("FACTORY", "Yes", "LorsaVanProductFeatures"));
            surety.PropertyBag.Add("Company", "Example");
            return surety;
        }
    }
}
