using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.WCFClient;
using SOLRELIO.WCFService;
using Xunit;

namespace LorsaVanService.Tests
{
    /// <summary>
    /// Preferences read and saved through the client's preference model, kept in
    /// PreferenceSetting.xml, and the communication settings added, refused, updated and deleted.
    /// </summary>
    public class PreferenceTests
    {
        [Fact]
        public void PreferencesAreSavedAndReadBack()
        {
            // Start deletes PreferenceSetting.xml first, so the values checked below (English,
            // 100) are the service's defaults.
            using (TestService service = TestService.Start())
            {
                WcfNetworkService client = new WcfNetworkService();
                try
                {
                    IPreferenceSettingModel model = client.PreferenceSettingModel;
                    Preference preference = model.GetPreferenceSetting();
                    Assert.Equal(Language.English.ToString(), preference.LanguageSetting.DefaultLanguage);
                    Assert.Equal(100, preference.AuditLogSetting.MaxSize);

                    preference.AuditLogSetting.MaxSize = 250;
                    preference.LanguageSetting.DefaultLanguage = "es-ES";
                    Assert.True(StatusCode.IsGood(model.SavePreferenceSetting(preference).StatusCode));

                    Assert.Equal(250, model.GetPreferenceSetting().AuditLogSetting.MaxSize);
                    Assert.True(File.Exists(TestService.PreferenceFile));
                    // A new PreferenceSettingModel reads the file itself rather than asking the
                    // service, so this proves the save reached the disk.
                    Preference fromFile = new PreferenceSettingModel().GetPreferenceSetting();
                    Assert.Equal(250, fromFile.AuditLogSetting.MaxSize);
                    Assert.Equal("es-ES", fromFile.LanguageSetting.DefaultLanguage);
                }
                finally
                {
                    client.Dispose();
                }
            }
        }

        [Fact]
        public void CommunicationSettingsAreAddedRefusedUpdatedAndDeleted()
        {
            using (TestService service = TestService.Start())
            {
                WcfNetworkService client = new WcfNetworkService();
                try
                {
                    IPreferenceSettingModel model = client.PreferenceSettingModel;
                    ModbusSetting master = new ModbusSetting { ID = "m1", ComPort = "COM3", Mode = (int)Mode.ModbusRTU, BaudRate = "19200", State = State.New };
                    // The second argument is empty when adding and is the setting's current port
                    // ("COM3") when editing or deleting.
                    Assert.True(StatusCode.IsGood(model.SaveModbusCommunicationSetting(master, string.Empty).StatusCode));

                    // The ID differs but the port is the same, so the refusal is by port, not by
                    // ID.
                    ModbusSetting samePort = new ModbusSetting { ID = "m2", ComPort = "COM3", Mode = (int)Mode.ModbusRTU, State = State.New };
                    DiagnosticInfo refused = model.SaveModbusCommunicationSetting(samePort, string.Empty);
                    Assert.False(StatusCode.IsGood(refused.StatusCode));
                    Assert.Equal("res_CommunicationSettingExist", refused.AdditionalInfo);

                    master.BaudRate = "9600";
                    master.State = State.Edit;
                    Assert.True(StatusCode.IsGood(model.SaveModbusCommunicationSetting(master, "COM3").StatusCode));
                    // Single() also checks that the edit replaced the entry instead of adding a
                    // second one.
                    Assert.Equal("9600", new PreferenceSettingModel().GetPreferenceSetting().CommunicationSetting.ModbusSettings.Single().BaudRate);

                    RTSACPSetting rts = new RTSACPSetting { ID = "r1", ComPort = "COM5", Mode = (int)Mode.RTSACP, State = State.New };
                    Assert.True(StatusCode.IsGood(model.SaveRTSACPCommunicationSetting(rts, string.Empty).StatusCode));
                    // RTSACP settings are refused on a port already in use in the same way.
                    Assert.False(StatusCode.IsGood(model.SaveRTSACPCommunicationSetting(new RTSACPSetting { ID = "r2", ComPort = "COM5", Mode = (int)Mode.RTSACP, State = State.New }, string.Empty).StatusCode));

                    master.State = State.Delete;
                    Assert.True(StatusCode.IsGood(model.SaveModbusCommunicationSetting(master, "COM3").StatusCode));
                    // Deleting the same setting a second time finds nothing and reports
                    // res_CommunicationSettingNotDeleteExist.
                    DiagnosticInfo missing = model.SaveModbusCommunicationSetting(master, "COM3");
                    Assert.Equal("res_CommunicationSettingNotDeleteExist", missing.AdditionalInfo);
                    Assert.Empty(model.GetPreferenceSetting().CommunicationSetting.ModbusSettings);

                    // A fieldbus interface saved in a state the model does not handle is refused, not failed.
                    PreferenceSettingModel store = new PreferenceSettingModel();
                    Assert.False(StatusCode.IsGood(store.SaveNICardCommunicationSetting(new FieldBusNICardSetting { ID = "n1", State = State.Edit }).StatusCode));
                    Assert.False(StatusCode.IsGood(store.SaveVelledexFieldbusCommunicationSetting(new VelledexFieldbusInterfaceSetting { ID = "v1", State = State.Delete }).StatusCode));
                }
                finally
                {
                    client.Dispose();
                }
            }
        }
    }
}
