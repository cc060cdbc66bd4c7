using System;
using PRINENOR.RTSACP;
using RTSACPSlaveStandIn;
using SOLRELIO.Common;
using SOLRELIO.Data;
using Xunit;

namespace DPI.RTSACP.Tests
{
    /// <summary>
    /// Error paths of the Bluetooth session: a refused login and a register the actuator does not have.
    /// </summary>
    public class SessionErrorTests : IDisposable
    {
        private readonly RtsAcpSlave _Slave = TestSetup.Slave();
        private VARTSACPDataSource _DataSource;

        public void Dispose()
        {
            // A test may fail before its data source is made, so there is nothing to disconnect
            // then.
            if (_DataSource != null)
            {
                _DataSource.Disconnect();
            }
            _Slave.Dispose();
        }

        [Fact]
        public void WrongPasswordFailsTheUserLevelAndWritesAreRefused()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "WRONG1"), out info);

            // A wrong password still starts encryption, but setting the user level fails, so
            // Initialize reports the encryption status.
            Assert.Equal(StatusCode.DeviceCommunicationEncryptionNotWorking.Code, info.StatusCode.Code);
            Assert.Equal("res_FailedToSetCurrentUserLevel", info.AdditionalInfo);
            Assert.True(_DataSource.EncryptionStarted);
            // The slave stays at level 0, so the write below is refused and register 100 keeps
            // 1234, the value set in Slave().
            Assert.Equal(0, _Slave.UserLevel);
            Assert.False(StatusCode.IsGood(TestSetup.Write(_DataSource, "Setpoint", 1)));
            Assert.Equal(1234, _Slave.GetRegister(100));
        }

        [Fact]
        public void MissingConfigurationFailsTheInitialize()
        {
            // Without user level and password no session is started, so Initialize can fail only
            // on the configuration path.
            _DataSource = new VARTSACPDataSource(TestSetup.BluetoothProperties(null, null));
            _DataSource.ConfigurationPath = TestSetup.ConfigurationPath + ".missing";
            Assert.False(StatusCode.IsGood(_DataSource.Initialize().StatusCode));
        }

        [Fact]
        public void UnknownRegisterIsReportedBad()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));

            StatusCode status;
            ItemValueResult[] values = TestSetup.Read(_DataSource, out status, "Unmapped");
            Assert.False(StatusCode.IsGood(status));
            // The unknown name gets no result at all, not a result with a bad status.
            Assert.Null(values[0]);
            // After the failed read the session still answers: register 200 holds 4321, the value
            // set in Slave().
            Assert.Equal(4321, Convert.ToInt32(TestSetup.Read(_DataSource, out status, "Position")[0].Value));
        }
    }
}
