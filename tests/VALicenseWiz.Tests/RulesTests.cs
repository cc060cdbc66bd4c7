using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PRINENOR.LorsaVan.LicenseWizardUtility;
using Xunit;
using ZenvoRix.InstallKey.ClientSide;
using ZenvoRix.InstallKey.Common;

namespace VALicenseWiz.Tests
{
    /// <summary>
    /// Trial, key-format and machine-binding rules the licence check rests on.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// SuretyContent has no public constructor, so it is built through reflection from the
        /// surety and a KeysetFactor for the same keyset name.
        /// </summary>
        private static SuretyContent Content(Surety surety)
        {
            return (SuretyContent)Activator.CreateInstance(typeof(SuretyContent),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new object[] { surety, new KeysetFactor("LorsaVan", null) }, null);
        }

        [Fact]
        public void TrialWithoutExpiryThrows_NonTrialNeverExpires()
        {
            Surety trial = new Surety() { Keyset = "LorsaVan", IsTrial = true, TrialExpiresTick = 1, LastUsedTick = 42 };
            // A trial must throw on TrialExpires even with TrialExpiresTick set to 1, while its
            // LastUsedTick is passed through unchanged.
            Assert.Throws<InvalidOperationException>(() => Content(trial).TrialExpires);
            Assert.Equal(42, Content(trial).LastUsedTick);

            Surety permanent = new Surety() { Keyset = "LorsaVan", IsTrial = false, TrialExpiresTick = 5, LastUsedTick = 42 };
            // A non-trial always reports DateTime.MaxValue.Date ticks and a LastUsedTick of 0,
            // whatever the stored fields hold.
            Assert.Equal(DateTime.MaxValue.Date.Ticks, Content(permanent).TrialExpires);
            Assert.Equal(0, Content(permanent).LastUsedTick);
        }

        [Fact]
        public void IdentifierQuorum_NeedsTheRequiredNumberOfMatches()
        {
            List<InstallIdentifier> stored = new List<InstallIdentifier>()
            {
                new InstallIdentifier("DiskSerial", "A"), new InstallIdentifier("ProcessorID", "B"), new InstallIdentifier("MACAddress", "C")
            };
            List<InstallIdentifier> now = new List<InstallIdentifier>()
            {
                new InstallIdentifier("ProcessorID", "B"), new InstallIdentifier("MACAddress", "X"), new InstallIdentifier("MACAddress", "C")
            };
            // Worked count: ProcessorID B and MACAddress C match, DiskSerial A has no partner, and
            // the extra MACAddress X adds nothing, so two matches pass a quorum of 2 but not 3.
            Assert.True(Matches(2, stored, now));
            Assert.False(Matches(3, stored, now));
            // An equal value under a different identifier name does not count as a match.
            Assert.False(Matches(1, stored, new List<InstallIdentifier>() { new InstallIdentifier("DiskSerial", "B") }));
            // An empty current list fails even when zero matches are required.
            Assert.False(Matches(0, stored, new List<InstallIdentifier>()));
        }

        private static bool Matches(int required, IList<InstallIdentifier> stored, IList<InstallIdentifier> now)
        {
            // The matcher type is internal, so it is created by name with the quorum as its only
            // argument.
            object matcher = Internals.Create("DwmNative.ThresholdMatcher", required);
            return (bool)matcher.GetType().GetMethod("IdentifiersMatch").Invoke(matcher, new object[] { stored, now });
        }

        [Fact]
        public void FeatureCode_DecodesSingleBitsAndOneTagSize()
        {
            List<Features> features = new List<Features>();
            // Expected order is FACTORY, TAG_UNLIMITED, SERVICE, whatever order the bits are
            // combined in.
            Utilities.GetLicensedFeatures(0xA0 | 0x01 | 0x1000, ref features);
            Assert.Equal(new[] { Features.FACTORY, Features.TAG_UNLIMITED, Features.SERVICE }, features.ToArray());

            features = new List<Features>();
            Utilities.GetLicensedFeatures(0x60, ref features);
            Assert.Equal(new[] { Features.TAG_50 }, features.ToArray());
        }

        [Fact]
        public void RegistrationCode_HasFourGroupsAndTheSameMachineFragments()
        {
            StringBuilder first = new StringBuilder();
            StringBuilder second = new StringBuilder();
            Dictionary<string, string> values = new Dictionary<string, string>() { { "Contact Name", "Jane Doe" }, { "Company", "Example" } };
            string code1 = Utilities.ExportRegistrationDetailsAsString(ref first, values, true);
            string code2 = Utilities.ExportRegistrationDetailsAsString(ref second, values, true);

            // 44 characters are four groups of 11, 11, 11 and 8 plus three dashes.
            Assert.Equal(44, code1.Length);
            string[] groups = code1.Split('-');
            Assert.Equal(new[] { 11, 11, 11, 8 }, Array.ConvertAll(groups, g => g.Length));
            Assert.True(char.IsDigit(code1[0]));
            Assert.Contains("Registration code: " + code1, first.ToString());
            Assert.Contains("Company: Example", first.ToString());
            // Two codes made on one machine must carry identical machine fragments.
            Assert.Equal(Fragments(code1), Fragments(code2));

            values["Registration code"] = code1;
            // With false, an existing "Registration code" entry is returned as it is rather than
            // regenerated.
            Assert.Equal(code1, Utilities.ExportRegistrationDetailsAsString(ref second, values, false));
        }

        /// <summary>
        /// The computer fragments where the wizard's key page reads them (by the parity of the
        /// first digit).
        /// </summary>
        private static string Fragments(string code)
        {
            string[] g = code.Split('-');
            // The first digit's parity selects the offsets, 5/4/4 when even and 7/6/6 when odd;
            // either way 4 + 5 + 5 = 14 characters are taken.
            bool even = (code[0] - '0') % 2 == 0;
            return even
                ? g[0].Substring(5, 4) + g[1].Substring(4, 5) + g[2].Substring(4, 5)
                : g[0].Substring(7, 4) + g[1].Substring(6, 5) + g[2].Substring(6, 5);
        }

        [Fact]
        public void ServerTransferObject_ChangedOrForeignAnswerIsRefused()
        {
            string text = TransferObjectHasher.Serialize(new ServerTimeTransferObject() { Keyset = "LorsaVan", Value = 1234 }, "secret");
            Assert.Equal(1234, TransferObjectHasher.Deserialize<ServerTimeTransferObject>(text, "secret").Value);

            Assert.Throws<InstallKeyException>(() => TransferObjectHasher.Deserialize<ServerTimeTransferObject>(text, "other"));
            string[] parts = text.Split('.');
            byte[] content = Convert.FromBase64String(parts[0]);
            // One flipped bit in the payload, with the original second part kept, must be refused.
            content[content.Length / 2] ^= 1;
            Assert.Throws<InstallKeyException>(() => TransferObjectHasher.Deserialize<ServerTimeTransferObject>(Convert.ToBase64String(content) + "." + parts[1], "secret"));
            Assert.Throws<InstallKeyException>(() => TransferObjectHasher.Deserialize<ServerTimeTransferObject>(string.Empty, "secret"));
        }

        [Fact]
        public void DiagnosticsDump_WritesDiagnosticsLog()
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\" + "Diagnostics.Log";
            // Deleting first means File.Exists can only pass if this call wrote the log.
            File.Delete(path);
            Assert.True((bool)Internals.CallStatic("DwmNative.DiagnosticsCapture", "WriteDiagnosticsLog"));
            Assert.True(File.Exists(path));
            File.Delete(path);
        }
    }
}
