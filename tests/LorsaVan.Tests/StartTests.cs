using System;
using System.IO;
using Microsoft.Practices.Composite.Events;
using PRINENOR;
using PRINENOR.Controls.Events;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Localization;
using Xunit;

namespace LorsaVan.Tests
{
    /// <summary>
    /// The parts of the start that run without WPF: the licence check of all three start
    /// paths and the shell's title, refresh and close.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void WithoutALicenceTheProgramIsNeitherLicensedNorInTrial()
        {
            // The wizard keeps the licence in LorsaVan.dat beside DPI.dll; there is none here.
            Assert.False(File.Exists(SOLRELIO.Application.App.GetAbsoultePath("LorsaVan.dat")));
            Assert.False(LicenseManager.IsLicensed);
            Assert.False(LicenseManager.IsTrialValid);
        }

        [Fact]
        public void TheShellTitleFollowsTheSelectedDeviceAndTheWindowEvents()
        {
            var resources = new ResourceProvider();
            var events = new EventAggregator();
            var shell = new ShellViewModel(new SOLRELIOContainer(), resources, events);
            int refreshed = 0, closed = 0;
            shell.Refresh += () => refreshed++;
            shell.Close += () => closed++;
            UpdateControlEvent update = events.GetEvent<UpdateControlEvent>();

            // With no resources loaded, the title shows the resource key itself.
            Assert.Equal("res_ApplicationTitle", shell.ApplicationTitle);
            update.Publish(new WidgetInfo { EventName = "OnUpdateUIEvent", ObjectNode = new DeviceNode { DeviceInfo = new DeviceIdentity { DeviceTag = "FV-101" } } });
            // Selecting a DeviceNode appends " - " and its DeviceTag. Any other node gives the
            // bare title again.
            Assert.Equal("res_ApplicationTitle - FV-101", shell.ApplicationTitle);
            update.Publish(new WidgetInfo { EventName = "OnUpdateUIEvent", ObjectNode = "database" });
            Assert.Equal("res_ApplicationTitle", shell.ApplicationTitle);

            update.Publish(new WidgetInfo { EventName = "OnTaskBarEvent" });
            update.Publish(new WidgetInfo { EventName = "OnWindowCloseEvent" });
            update.Publish(new WidgetInfo { EventName = "OnWindowSizeChangeEvent" });
            // Three window events give one Refresh and one Close, so one of the three raises
            // neither.
            Assert.Equal(1, refreshed);
            Assert.Equal(1, closed);
        }
    }
}
