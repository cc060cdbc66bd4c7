using System;
using System.Collections.Generic;
using System.IO;
using Belreto.Lantavo.SEHAManager.Assistant;
using Belreto.Lantavo.SEHAManager.Mediators;
using Belreto.Lantavo.SEHAManager.Mediators.Bluetooth;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.MVC;
using Belreto.Lantavo.SEHAManager.MVC.View;
using SehaActuatorStandIn;
using Xunit;

namespace Belreto.Lantavo.SEHAManager.Tests
{
    /// <summary>
    /// An actuator (the stand-in) on 127.0.0.1 reached through the Bluetooth stand-in, and the
    /// program's mediators, as the Assistant start creates them.
    /// </summary>
    public sealed class ActuatorSession : IDisposable
    {
        /// <summary>
        /// Serves the actuator protocol on a local TCP port; it is disposed last, in Dispose.
        /// </summary>
        private readonly ActuatorServer server;

        public ActuatorSession()
        {
            // The port passed is 0; the device entry below uses server.Port, the port the server
            // reports.
            server = new ActuatorServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "seha-memory.txt"), 0);
            // Device entries are address|name|port, with several joined by ';' as the connect test
            // does. The entry needs the server's port, so it is written only after the server
            // exists.
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", "00A0B1C2D3E4|LANTAVO SEHA 01|" + server.Port);
            StarterMediator.Instance();
            CommunicationMediator.Instance();
            CommandMediator.Create();
        }

        /// <summary>
        /// A new actuator, connected over Bluetooth to the first actuator found.
        /// </summary>
        public void Connect()
        {
            // Leaving and entering again gives a fresh actuator, so a login from an earlier test
            // in the shared collection does not carry over. Callers must fetch
            // Actuator.CurrentActuator again afterwards.
            StarterMediator.Instance().ExitActuator();
            StarterMediator.Instance().EnterActuator();
            // Throws if the search finds no device, since devices[0] is taken without a check.
            IList<BaseBluetoothDevice> devices = BluetoothManagerFactory.Current.Search();
            Assert.True(CommunicationMediator.Instance().ConnectToBluetoothDevice(devices[0]));
        }

        public void ConnectAndLogin(string user, string password, bool special)
        {
            Connect();
            Assert.True(CommunicationMediator.Instance().Login(user, password, special));
        }

        /// <summary>
        /// Runs one view through the MVC layer with the program's console user interface, breaking on errors.
        /// </summary>
        public static ProcessDataResult Process(MVCActionType action, Dictionary<string, object> data, out IView view)
        {
            view = new StandardView(action, data);
            return MVCMediator.Create().ProcessData(new ConsoleUserInterface(new List<IView> { view }, MVCErrorAction.Break));
        }

        /// <summary>
        /// Runs Assistant.exe on the given command lines (then quit) and returns what it wrote.
        /// </summary>
        public static string RunAssistant(params string[] commands)
        {
            // The console is redirected for Main and restored in finally, so a failing run does
            // not leave later tests reading from or writing to these buffers.
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            // quit is appended so that Main finishes after the given commands.
            Console.SetIn(new StringReader(string.Join("\n", commands) + "\nquit\n"));
            Console.SetOut(written);
            try
            {
                Program.Main(new string[0]);
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return written.ToString();
        }

        public static object Read(string id)
        {
            IView view;
            // A null value asks for a read; the value read lands in the view's ViewData under the
            // same id.
            Process(MVCActionType.Refresh, new Dictionary<string, object> { { id, null } }, out view);
            return view.ViewData[id];
        }

        public static ProcessDataResult Write(string id, string value)
        {
            IView view;
            // The result is returned so that callers can tell a validation rejection from an
            // actuator error.
            return Process(MVCActionType.Update, new Dictionary<string, object> { { id, value } }, out view);
        }

        public void Dispose()
        {
            StarterMediator.Instance().ExitActuator();
            // The offline password set by a test goes back to the settings of the config file.
            ConfigurationMediator.Create().RestoreDefaultSettings();
            server.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one ActuatorSession for all classes in the "actuator" collection and disposes
    /// it after the last test, so tests share the server and must not rely on state left by
    /// another.
    /// </summary>
    [CollectionDefinition("actuator")]
    public class ActuatorCollection : ICollectionFixture<ActuatorSession>
    {
    }
}
