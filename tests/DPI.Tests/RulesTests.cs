using System.IO;
using System.Threading;
using SOLRELIO.Application;
using SOLRELIO.Common;
using SOLRELIO.Util;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// Rules the core jobs rest on: program paths, the request timer, version lookup of devices
    /// and diagnostic text.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Features A, B and C are enabled, every other feature is not.
        /// </summary>
        private class ThreeFeatures : SOLRELIO.Client.IFeatureManager
        {
            /// <summary>
            /// Any name other than A, B or C is disabled, D included.
            /// </summary>
            public bool IsFeatureEnabled(string name) { return name == "A" || name == "B" || name == "C"; }
            public bool IsFeatureSetMatch(string expressionString) { return new SOLRELIO.Feature.FeatureExpression(this).Evaluate(expressionString); }
            public void InitializeFeatures() { }
            public void Clear() { }
            public bool IsFeatureInitialized() { return true; }
            public void Dispose() { }
        }

        [Fact]
        public void ProgramPathsAreUsableFilePaths()
        {
            // App.Path must be a plain file system path, not a file: URI.
            Assert.DoesNotContain("file:", App.Path);
            // A leading backslash still resolves inside the program folder.
            Assert.True(File.Exists(App.GetAbsoultePath(@"\Repositories\FrameworkConfiguration.xml")));
            Assert.True(File.Exists(App.GetAbsoultePath("Languages/en-US/Application.lang")));

            // A relative configuration name with backslashes is found in the program folder.
            SOLRELIO.Client.DeviceConfiguration framework = new SOLRELIO.Client.DeviceConfiguration();
            Assert.True(framework.Load(@"Repositories\FrameworkConfiguration.xml"));
            Assert.NotNull(framework.GetSection("featureSection"));
        }

        [Fact]
        public void TimerExpiresAfterItsTimeAndWhenStopped()
        {
            HiPerfTimer timer = new HiPerfTimer();
            // A timer that was never started counts as expired.
            Assert.True(timer.IsExpired);
            timer.Start(300);
            Assert.False(timer.IsExpired);
            // 400 ms leaves a 100 ms margin over the 300 ms time.
            Thread.Sleep(400);
            Assert.True(timer.IsExpired);
            timer.Start(10000);
            // Stop expires the timer at once, even with time left.
            timer.Stop();
            Assert.True(timer.IsExpired);
        }

        [Fact]
        public void DeviceVersionIsScaledDownUntilARangeMatches()
        {
            DeviceRegistryConfiguration registry = DeviceRegistry.Configuration;
            // 1234 is taken as 123, then counted down to 100, the Generic device's maxVersion.
            Assert.Equal("Generic", registry.GetDeviceDefinition("0", "0", "1234", "Generic").Name);
            // No device matches this type, so the result is null rather than an exception.
            Assert.Null(registry.GetDeviceDefinition("0", "0", "5", "OtherType"));
        }

        [Fact]
        public void FeatureExpressionsGroupAndBeforeOr()
        {
            ThreeFeatures features = new ThreeFeatures();
            // A Or (B And C And D), not ((A Or (B And C)) And D).
            Assert.True(features.IsFeatureSetMatch("A Or B And C And D"));
            // (A And D) Or D, not A Or (D And D).
            Assert.False(features.IsFeatureSetMatch("(A And D) Or D"));
            // D is disabled, so (false Or true) And Not false is true.
            Assert.True(features.IsFeatureSetMatch("(D Or A) And Not D"));
        }

        [Fact]
        public void DiagnosticInfoFormatsInCompositeFormatting()
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo(0, "No answer");
            // The composite {0} uses the text followed by a colon.
            Assert.StartsWith("No answer:", string.Format("{0}", diagnosticInfo));
            // Any format specifier throws FormatException, so callers must pass none.
            Assert.Throws<System.FormatException>(() => string.Format("{0:X}", diagnosticInfo));
        }
    }
}
