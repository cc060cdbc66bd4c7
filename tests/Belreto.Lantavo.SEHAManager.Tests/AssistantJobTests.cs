using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Belreto.Lantavo.SEHAManager.Assistant;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Mediators;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum;
using Belreto.Lantavo.SEHAManager.MVC;
using Belreto.Lantavo.SEHAManager.MVC.View;
using Xunit;
using SecurityMediator = Belreto.Lantavo.SEHAManager.Mediators.Mediators.SecurityMediator;

namespace Belreto.Lantavo.SEHAManager.Tests
{
    /// <summary>
    /// The jobs of the SEHA Manager, through the mediators against the actuator stand-in.
    /// </summary>
    [Collection("actuator")]
    public class AssistantJobTests
    {
        private readonly ActuatorSession session;

        public AssistantJobTests(ActuatorSession session)
        {
            this.session = session;
        }

        [Fact]
        public void OnlineSessionLogsInWithTheRightPasswordOnlyAndReadsAndWritesParameters()
        {
            session.Connect();
            Assert.True(CommunicationMediator.Instance().OnLine);
            // A wrong password must fail and leave no user logged in; the right one then succeeds
            // on the same connection.
            Assert.False(CommunicationMediator.Instance().Login("admin", "wrong", false));
            Assert.False(CommunicationMediator.Instance().IsUserLoggedIn);
            Assert.True(CommunicationMediator.Instance().Login("admin", "adm456", false));
            Assert.Equal("SEHA00012345", CommunicationMediator.Instance().SerialNumber);

            Assert.Empty(ActuatorSession.Write("11", "-25").ActuatorDataErrors);
            Assert.Empty(ActuatorSession.Write("12", "PUMP-7").ActuatorDataErrors);
            Assert.Empty(ActuatorSession.Write("10", "62.5").ActuatorDataErrors);
            // 150 is refused as a validation error. The read of 10 below still gives 62.5, so
            // nothing reached the actuator.
            Assert.Single(ActuatorSession.Write("10", "150").ValidationDataErrors);

            Assert.Equal(-25.0, ActuatorSession.Read("11"));
            // String values come back padded with NUL characters to their size, hence the trim.
            Assert.Equal("PUMP-7", ActuatorSession.Read("12").ToString().TrimEnd('\0'));
            Assert.Equal(62.5, ActuatorSession.Read("10"));
        }

        [Fact]
        public void CommandsAndPCommandsReachTheActuator()
        {
            session.ConnectAndLogin("admin", "adm456", false);
            CommandMediator commands = CommandMediator.Create();
            ObjectInfoDTO reset = StarterMediator.Instance().GetObjectInfo("30");
            reset.Value = 1;
            Assert.Equal(CommandResult.CommandResultState.Ok, commands.SendCommand(reset).ResultState);

            CommandResult result = null;
            // The P-command completes through an event; the handler sets this event, and the wait
            // is bounded at 30 s.
            ManualResetEvent done = new ManualResetEvent(false);
            CommandMediator.PCommandCompleted handler = r => { result = r; done.Set(); };
            commands.PCommandCompletedEvent += handler;
            try
            {
                ObjectInfoDTO calibration = StarterMediator.Instance().GetObjectInfo("31");
                calibration.Value = 1;
                commands.StartSendPCommand(calibration);
                Assert.True(done.WaitOne(30000));
            }
            finally
            {
                // Removed even when the wait times out, so the handler does not outlive the test.
                commands.PCommandCompletedEvent -= handler;
            }
            Assert.Equal(CommandResult.CommandResultState.Ok, result.ResultState);
            Assert.Equal("Calibration done: stroke 90.0 deg", result.Message.TrimEnd('\0'));
        }

        [Fact]
        public void AnOrdinaryCommandIsNotPolledAsAPCommand()
        {
            session.ConnectAndLogin("admin", "adm456", false);
            ObjectInfoDTO reset = StarterMediator.Instance().GetObjectInfo("30");
            reset.Value = 1;
            // Only P-commands can be started this way; an ordinary command is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => CommandMediator.Create().StartSendPCommand(reset));
        }

        [Fact]
        public void ErrorsOfEveryViewAreKeptAndALogListedBeforeAllParametersIsExportedOnce()
        {
            session.ConnectAndLogin("admin", "adm456", false);
            IView[] views = { new StandardView(MVCActionType.Update, new Dictionary<string, object> { { "10", "150" } }), new StandardView(MVCActionType.Update, new Dictionary<string, object> { { "11", "x" } }) };
            // Break does not drop the errors of later views: both the out-of-range 150 and the
            // non-numeric "x" are counted.
            Assert.Equal(2, MVCMediator.Create().ProcessData(new ConsoleUserInterface(views, MVCErrorAction.Break)).ValidationDataErrors.Count);

            ExportationObjectDTO log = new ExportationObjectDTO { ExportationObjectType = ExportationObjectType.LOG_X, ObjectInfo = CommandMediator.Create().CalculateLogIdObjectList()[0] };
            // The log is listed before ALL_PARAM. The dictionary keeps one entry per key, so log
            // 40 appears once and 10 is still present.
            Dictionary<string, object> data = SecurityMediator.Create().PrepareMVCDictionaryForReadSelectedObjectsData(new List<ExportationObjectDTO> { log, new ExportationObjectDTO { ExportationObjectType = ExportationObjectType.ALL_PARAM } });
            Assert.Contains("40", data.Keys);
            Assert.Contains("10", data.Keys);
        }

        [Fact]
        public void ControlModeLogsStringTablesAndGraphCurvesAreReadFromTheActuator()
        {
            session.ConnectAndLogin("admin", "adm456", false);
            CommandMediator commands = CommandMediator.Create();
            IList<ControlModeInfoDTO> modes = commands.GetControlModeList();
            Assert.Equal(new short[] { 0, 1, 4 }, modes.Select(m => m.Code).ToArray());

            commands.SetActualControlMode(modes[2]);
            // modes[2] has code 4, per the list asserted above.
            Assert.Equal((short)4, Actuator.CurrentActuator.ActualControlMode.Value);
            commands.SetActualControlMode(modes[1]);

            Assert.Equal(new short[] { 40 }, commands.CalculateLogIdObjectList().Select(l => l.ID).ToArray());
            // The string table is built from the value read, so 40 is read first.
            ActuatorSession.Read("40");
            Assert.Equal(2, commands.CalculateStringTableObject(40).TableData.Rows.Count);

            Assert.Equal(new short[] { 50 }, commands.CalculateGraphIdObjectList().Select(g => g.ID).ToArray());
            Assert.Equal(new short[] { 1, 2 }, commands.CalculateCurveIndexList(50).Select(c => c.ID).ToArray());
            GraphCurveDTO curve = Assert.Single(commands.ReadGraphCurveDetail(50, 2).Curves);
            Assert.Equal(new[] { "Position", "Torque", "%", "Nm" }, new[] { curve.X_Label, curve.Y_Label, curve.X_UM, curve.Y_UM });
            Assert.Equal(new double?[] { 30, 90, 140 }, curve.Points.Select(p => p.Y).ToArray());
        }

        [Fact]
        public void ExportedConfigurationImportsBackAndOpensAnOfflineSession()
        {
            session.ConnectAndLogin("admin", "adm456", false);
            Assert.Empty(ActuatorSession.Write("10", "75.5").ActuatorDataErrors);
            string path = Path.GetTempFileName();
            try
            {
                Assert.Equal(ImportExportResultState.Ok, ImportExportMediator.Instance().ExportCurrentActuatorToFile(path).ResultState);
                // Overwrites the exported value, so the import below has something to put back.
                ActuatorSession.Write("10", "20");
                Assert.Equal(20.0, ActuatorSession.Read("10"));

                ConfigurationFileDTO file = ImportExportMediator.Instance().ParseConfigurationFile(path);
                Assert.Contains(file.RawVals, raw => raw.ID == 10);
                // Importing only loads the file; the values reach the actuator through the
                // write-all update that follows.
                Assert.Equal(ImportExportResultState.Ok, ImportExportMediator.Instance().ImportConfigurationFile(file).ResultState);
                IView view;
                Assert.Empty(ActuatorSession.Process(MVCActionType.Update, SecurityMediator.Create().PrepareMVCDictionaryForWriteAllData(), out view).ActuatorDataErrors);
                Assert.Equal(75.5, ActuatorSession.Read("10"));

                ConfigurationMediator.Create().ChangeOfflinePassword("Off1ne!");
                // The offline session needs a new, unconnected actuator.
                StarterMediator.Instance().ExitActuator();
                StarterMediator.Instance().EnterActuator();
                // The offline session opens only with the offline password just set; Dispose
                // restores the configured one.
                Assert.False(CommunicationMediator.Instance().ConnectOffLine(file.AdsFileLines, "wrong", file.RawVals));
                Assert.True(CommunicationMediator.Instance().ConnectOffLine(file.AdsFileLines, "Off1ne!", file.RawVals));
                // The values are loaded into the offline actuator, and the serial number comes
                // from the file, not from a connection.
                Assert.Equal(ImportExportResultState.Ok, ImportExportMediator.Instance().ImportConfigurationFile(file).ResultState);
                Assert.False(CommunicationMediator.Instance().OnLine);
                Assert.Equal(75.5, ActuatorSession.Read("10"));
                Assert.Equal("SEHA00012345", StarterMediator.Instance().CurrentActuatorSerial);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ConnectAfterAFailedConnectReachesTheActuator()
        {
            // Starting and stopping a listener on port 0 yields a loopback port with nothing
            // listening, so device 1 fails to connect.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            string devices = Environment.GetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES");
            // The second device is appended, so index 0 stays the reachable actuator.
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", devices + ";00A0B1C2D3E5|LANTAVO SEHA 02|" + ((IPEndPoint)closed.LocalEndpoint).Port);
            try
            {
                // The failed connect must not leave state that keeps connect 0 from working.
                string output = ActuatorSession.RunAssistant("search", "connect 1", "connect 0");
                Assert.Contains("not connected", output);
                Assert.Contains("online, serial", output);
            }
            finally
            {
                // Restored so that other tests see only the working device.
                Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", devices);
            }
        }

        [Fact]
        public void UndoPutsBackTheValueOfAWriteNotDone()
        {
            // write 10 150 is rejected, so undo puts back 40, the value of the last write that was
            // done.
            string output = ActuatorSession.RunAssistant("search", "connect 0", "login admin adm456", "write 10 40", "write 10 150", "undo");
            Assert.Contains("10 back to 40", output);
        }
    }
}
