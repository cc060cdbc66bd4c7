using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Belreto.Lantavo.SEHAManager.Mediators;
using Belreto.Lantavo.SEHAManager.Mediators.Bluetooth;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.MVC;
using SecurityMediator = Belreto.Lantavo.SEHAManager.Mediators.Mediators.SecurityMediator;
using Belreto.Lantavo.SEHAManager.MVC.View;
using ChannelType = Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum.ChannelType;
using ExportationObjectType = Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum.ExportationObjectType;
using ImportExportResultState = Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum.ImportExportResultState;

namespace Belreto.Lantavo.SEHAManager.Assistant
{
    /// <summary>
    /// SEHA Manager: creates the mediators and runs their jobs from commands typed on the console
    /// (one command a line, "help" lists them). Settings come from Assistant.exe.config.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Kept between commands, so "connect N" indexes the list of the last search.
        /// </summary>
        private static IList<BaseBluetoothDevice> foundDevices = new List<BaseBluetoothDevice>();
        /// <summary>
        /// Break until "onerror" changes it. It is read each time Process builds a console
        /// interface.
        /// </summary>
        private static MVCErrorAction actionOnError = MVCErrorAction.Break;
        /// <summary>
        /// Starts unsignaled. The completion handler sets it, and "pcommand" resets it and waits on
        /// it.
        /// </summary>
        private static AutoResetEvent pCommandDone = new AutoResetEvent(false);

        public static int Main(string[] args)
        {
            StarterMediator starter = StarterMediator.Instance();
            CommunicationMediator communication = CommunicationMediator.Instance();
            CommandMediator commands = CommandMediator.Create();
            communication.ActuatorMessageEvent += message => Console.WriteLine("  " + message.Message);
            communication.ActuatorConnectedEvent += (serial, status) => Console.WriteLine("  [{0}] {1}", serial, status);
            communication.ActuatorDisconnectedEvent += status => Console.WriteLine("  " + status);
            commands.Mediator_LoggedInEvent += mode => Console.WriteLine("  logged in, control mode {0} {1}", mode.Code, mode.Description);
            commands.Mediator_ActualControlModeChanged += mode => Console.WriteLine("  control mode {0} {1}", mode.Code, mode.Description);
            commands.PCommandCompletedEvent += result =>
            {
                Console.WriteLine("  command {0}: {1} {2}", result.AdditionalInfo, result.ResultState, result.Message);
                // Releases the wait in "pcommand". As an AutoResetEvent, it wakes one wait and
                // then returns to unsignaled.
                pCommandDone.Set();
            };
            starter.EnterActuator();

            Console.WriteLine("SEHA Manager {0} - type help", starter.SoftwareRevision);
            string line;
            // ReadCommand returns null at end of input, such as the end of a redirected file,
            // which ends the loop just like quit.
            while ((line = ReadCommand()) != null)
            {
                string[] words = Split(line);
                // Blank lines and lines whose first word starts with # are skipped, so a command
                // script can hold comments.
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                if (words[0] == "quit" || words[0] == "exit")
                {
                    break;
                }
                // Any exception from a command is printed and the loop goes on. This includes a
                // missing argument (index out of range on w[1]), a failed parse, or First finding
                // no match.
                try
                {
                    Run(words);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }

            // Reached both after quit and at end of input.
            starter.ExitActuator();
            starter.DisposeCommunicationSystem();
            return 0;
        }

        private static string ReadCommand()
        {
            Console.Write("> ");
            string line = Console.ReadLine();
            // Echoes redirected input, so the output shows each command after its prompt.
            if (line != null && Console.IsInputRedirected)
            {
                Console.WriteLine(line);
            }
            return line;
        }

        /// <summary>
        /// Splits a line on spaces; double quotes keep spaces inside one word.
        /// </summary>
        private static string[] Split(string line)
        {
            List<string> words = new List<string>();
            // Null means no word has started. An empty string means a word was started by a quote,
            // so "" still yields an empty word.
            string current = null;
            bool quoted = false;
            // Only spaces separate words, so tabs stay inside a word. Quotes are dropped and an
            // unmatched quote runs to the end of the line. For example, ab"c d"e gives the single
            // word abc de.
            foreach (char c in line.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    current = current ?? "";
                }
                else if (c == ' ' && !quoted)
                {
                    if (current != null) words.Add(current);
                    current = null;
                }
                else
                {
                    current = (current ?? "") + c;
                }
            }
            if (current != null) words.Add(current);
            return words.ToArray();
        }

        private static void Run(string[] w)
        {
            StarterMediator starter = StarterMediator.Instance();
            CommunicationMediator communication = CommunicationMediator.Instance();
            CommandMediator commands = CommandMediator.Create();
            switch (w[0])
            {
                case "help":
                    Console.WriteLine(Help);
                    break;
                case "settings":
                    ShowSettings();
                    break;
                case "channel":
                    SetChannel(w[1]);
                    break;
                case "offline-password":
                    ConfigurationMediator.Create().ChangeOfflinePassword(w[1]);
                    Console.WriteLine("offline password changed");
                    break;
                case "search":
                    foundDevices = BluetoothManagerFactory.Current.Search();
                    for (int i = 0; i < foundDevices.Count; i++)
                    {
                        Console.WriteLine("{0}: {1} ({2})", i, foundDevices[i].DeviceName, foundDevices[i].BluetoothDeviceAddress);
                    }
                    break;
                case "connect":
                    // On Bluetooth with no earlier search, the search is done now. If it finds
                    // nothing, foundDevices[0] throws, and Main prints the error.
                    if (communication.CurrentChannelType == ChannelType.Bluetooth && foundDevices.Count == 0)
                    {
                        foundDevices = BluetoothManagerFactory.Current.Search();
                    }
                    // Exit then Enter starts a fresh session before connecting.
                    starter.ExitActuator();
                    starter.EnterActuator();
                    bool connected = communication.CurrentChannelType == ChannelType.Bluetooth
                        ? communication.ConnectToBluetoothDevice(foundDevices[w.Length > 1 ? int.Parse(w[1]) : 0])
                        : communication.ConnectToSerial();
                    // The "not connected" text has no placeholders, so the arguments are ignored
                    // there.
                    Console.WriteLine(connected ? "online, serial {0}, {1}" : "not connected", communication.OnLine ? communication.SerialNumber : "", communication.ConnectionStatus);
                    break;
                case "users":
                    PrintUsers("user", communication.GetUsersList());
                    PrintUsers("special", communication.GetSpecialUsersList());
                    PrintUsers("special RW", communication.GetSpecialUsersRWList());
                    break;
                case "login":
                    // "special" is recognised only as the fourth word, so the password must be
                    // given before it: login USER PWD special.
                    bool special = w.Length > 3 && w[3] == "special";
                    if (communication.Login(w[1], w.Length > 2 ? w[2] : "", special))
                    {
                        // A special user may be in either the special list or the special RW list,
                        // so both are searched.
                        IList<UserInfoDTO> users = special
                            ? communication.GetSpecialUsersList().Concat(communication.GetSpecialUsersRWList()).ToList()
                            : communication.GetUsersList();
                        // First throws if the name is not in the list, even after the actuator
                        // accepted the login.
                        starter.RegisterUserLoggedIn(users.First(u => u.UserName == w[1]));
                        Console.WriteLine("login done, serial {0}", communication.SerialNumber);
                    }
                    else
                    {
                        Console.WriteLine("login refused");
                    }
                    break;
                case "logout":
                case "disconnect":
                    starter.ExitActuator();
                    starter.EnterActuator();
                    Console.WriteLine("disconnected");
                    break;
                case "structure":
                    ShowStructure();
                    break;
                case "read":
                    Read(w);
                    break;
                case "write":
                    // Words after the ID are rejoined with single spaces. To keep double spaces
                    // the value must be quoted, for example write 5 "a  b".
                    Write(w[1], string.Join(" ", w.Skip(2)));
                    break;
                case "writeall":
                    ProcessDataResult all = Process(new StandardView(MVCActionType.Update, SecurityMediator.Create().PrepareMVCDictionaryForWriteAllData()));
                    // Counts the failures answered with Ignore or Break too, because Process adds
                    // them to ActuatorDataErrors.
                    Console.WriteLine(all.ValidationDataErrors.Count + all.ActuatorDataErrors.Count == 0 ? "written" : "not all written");
                    break;
                case "command":
                    ObjectInfoDTO command = Object(w[1]);
                    // Without VALUE, the object's Default is sent.
                    command.Value = w.Length > 2 ? w[2] : command.Default;
                    CommandResult result = commands.SendCommand(command);
                    Console.WriteLine("command {0}: {1} {2}", command.ID, result.ResultState, result.Message);
                    break;
                case "pcommand":
                    ObjectInfoDTO pCommand = Object(w[1]);
                    pCommand.Value = w.Length > 2 ? w[2] : pCommand.Default;
                    // Clears a signal left by an earlier completion, so WaitOne waits for this
                    // command only.
                    pCommandDone.Reset();
                    commands.StartSendPCommand(pCommand);
                    // 60000 ms is one minute. On timeout the command is not stopped, and its later
                    // completion still prints and sets the event.
                    if (!pCommandDone.WaitOne(60000))
                    {
                        Console.WriteLine("command {0} still running", pCommand.ID);
                    }
                    break;
                case "modes":
                    foreach (ControlModeInfoDTO mode in commands.GetControlModeList())
                    {
                        Console.WriteLine("{0}: {1}", mode.Code, mode.Description);
                    }
                    break;
                case "mode":
                    // Throws if no listed mode has that code.
                    ControlModeInfoDTO wanted = commands.GetControlModeList().First(m => m.Code == short.Parse(w[1]));
                    commands.SetActualControlMode(wanted);
                    break;
                case "table":
                    // The object is read first, and the same w[1] is used as the object ID for the
                    // read and as the int for the table.
                    Process(new StandardView(MVCActionType.Refresh, SecurityMediator.Create().PrepareMVCDictionaryForReadObjectData(Object(w[1]))));
                    PrintTable(commands.CalculateStringTableObject(int.Parse(w[1])).TableData);
                    break;
                case "logs":
                    foreach (ObjectLightInfoDTO log in commands.CalculateLogIdObjectList())
                    {
                        Console.WriteLine("{0}: {1}", log.ID, log.Description);
                    }
                    break;
                case "graphs":
                    foreach (ObjectLightInfoDTO graph in commands.CalculateGraphIdObjectList())
                    {
                        Console.WriteLine("{0}: {1}", graph.ID, graph.Description);
                    }
                    break;
                case "curves":
                    foreach (ObjectLightInfoDTO curve in commands.CalculateCurveIndexList(short.Parse(w[1])))
                    {
                        Console.WriteLine("{0}: {1}", curve.ID, curve.Description);
                    }
                    break;
                case "curve":
                    GraphCurvesContainerDataDTO container = commands.ReadGraphCurveDetail(int.Parse(w[1]), int.Parse(w[2]));
                    foreach (GraphCurveDTO curve in container.Curves)
                    {
                        Console.WriteLine("{0} [{1}] / {2} [{3}]: {4} points", curve.X_Label, curve.X_UM, curve.Y_Label, curve.Y_UM, curve.Points.Count);
                    }
                    if (container.TableData != null) PrintTable(container.TableData);
                    break;
                case "export":
                    ExportResultDTO export;
                    StandardView values = new StandardView(MVCActionType.Refresh, SecurityMediator.Create().PrepareMVCDictionaryForReadAllAllowedData());
                    // All allowed values are read before either kind of export. In txt mode the
                    // graphs are read as well, and both sets are passed.
                    Process(values);
                    if (w.Length > 2 && w[2] == "txt")
                    {
                        Dictionary<string, object> curves = SecurityMediator.Create().PrepareMVCDictionaryForReadSelectedGraphsData(new List<ExportationObjectDTO> { new ExportationObjectDTO { ExportationObjectType = ExportationObjectType.ALL_GRAPH } });
                        Process(new GraphCurveView(MVCActionType.Refresh, new Dictionary<string, object>(curves)));
                        export = ImportExportMediator.Instance().ExportCurrentActuatorToFile(w[1], new ObjectsSelectionMVCStructure(values.ViewData, curves), ImportExportMediator.ExportFileFormat.Txt);
                    }
                    else
                    {
                        export = ImportExportMediator.Instance().ExportCurrentActuatorToFile(w[1]);
                    }
                    Console.WriteLine("export {0} {1}", export.ResultState, export.Message);
                    break;
                case "import":
                    ConfigurationFileDTO file = ImportExportMediator.Instance().ParseConfigurationFile(w[1]);
                    PrintImport(ImportExportMediator.Instance().ImportConfigurationFile(file));
                    break;
                case "offline":
                    Offline(w[1], w[2]);
                    break;
                case "onerror":
                    // Case is ignored, so "IGNORE" also works. An unknown name throws
                    // ArgumentException, which Main prints.
                    actionOnError = (MVCErrorAction)Enum.Parse(typeof(MVCErrorAction), w[1], true);
                    break;
                case "filename":
                    Console.WriteLine(starter.CalculateInitialExportationFileName());
                    break;
                case "undo":
                    StandardView undo = new StandardView(MVCActionType.Undo, SecurityMediator.Create().PrepareMVCDictionaryForUndoAllData());
                    Process(undo);
                    // After the undone values are put back, each object is marked as not modified.
                    SecurityMediator.Create().FillWithMVCDictionaryForAllData(undo.ViewData);
                    foreach (KeyValuePair<string, object> pair in undo.ViewData)
                    {
                        Object(pair.Key).IsModified = false;
                        Console.WriteLine("{0,4} back to {1}", pair.Key, Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                    }
                    break;
                case "defaults":
                    ConfigurationMediator.Create().RestoreDefaultSettings();
                    ShowSettings();
                    break;
                case "language":
                    ActuatorConfigurationDTO configuration = ConfigurationMediator.Create().LoadConfiguration();
                    configuration.Lang = w[1];
                    ConfigurationMediator.Create().SaveConfiguration(configuration);
                    Console.WriteLine("language {0}", ConfigurationMediator.Create().Localization);
                    break;
                case "grant":
                    // Any second word other than "read" is taken as write. For example, "grant x
                    // off" revokes write permission.
                    bool off = w.Length > 2 && w[2] == "off";
                    if (w[1] == "read" && !off) starter.TemporaryGrantReadPermissionOnEverything();
                    else if (w[1] == "read") starter.RevokeTemporaryReadPermissionOnEverything();
                    else if (!off) starter.TemporaryGrantWritePermissionOnEverything();
                    else starter.RevokeTemporaryWritePermissionOnEverything();
                    Console.WriteLine("{0} permission on everything {1}", w[1], off ? "revoked" : "granted");
                    break;
                default:
                    Console.WriteLine("unknown command, type help");
                    break;
            }
        }

        /// <summary>
        /// The command words listed here must match the cases in Run.
        /// </summary>
        private const string Help =
@"settings                      show the communication settings
channel bluetooth|rs232|rs485 choose the link and save it
offline-password PWD          set the password of the offline session
search                        search the actuators over Bluetooth
connect [N]                   connect (to device N of the search, over Bluetooth)
users                         list the users read from the actuator
login USER PWD [special]      log in (special: a special user)
logout | disconnect           end the session
structure                     list blocks, tabs and objects
read ID... | read tab BLOCK TAB | read all    read values
write ID VALUE                write a value
writeall                      write every allowed value held in memory
command ID [VALUE]            send a command
pcommand ID [VALUE]           send a P-command and wait for its result
modes | mode CODE             list / change the control mode
table ID | logs | graphs | curves ID | curve ID INDEX
export FILE [txt]             export the configuration (txt: readable dump)
import FILE                   import a configuration file (then writeall to send it)
offline FILE PWD              open an offline session on an exported file
onerror break|ignore|retry    answer to a failed read or write
filename                      suggested export file name
undo                          put back the values typed but not written
defaults                      restore the default settings
language en|it                choose the language and save it
grant read|write [off]        read/write permission on everything, given before login (off: revoke it)
quit";

        private static void ShowSettings()
        {
            ActuatorConfigurationDTO configuration = ConfigurationMediator.Create().LoadConfiguration();
            Console.WriteLine("channel {0}, COM{1} {2}/{3} baud, data bits {4}, parity {5}, stop bits {6}, language {7}, channel timeout {8} ms",
                configuration.Channel.DisplayName, configuration.Com_Port, configuration.Baud_Rate_232, configuration.Baud_Rate_485,
                configuration.Com_DataBits, configuration.Com_Parity, configuration.Com_StopBits, configuration.Lang, configuration.Channel_Timeout);
        }

        private static void SetChannel(string name)
        {
            ConfigurationMediator configurationMediator = ConfigurationMediator.Create();
            ActuatorConfigurationDTO configuration = configurationMediator.LoadConfiguration();
            // Any name other than rs232 or rs485 selects Bluetooth. First throws if the
            // configuration holds no channel of that type.
            ChannelType type = name == "rs232" ? ChannelType.SerialPort232 : name == "rs485" ? ChannelType.SerialPort485 : ChannelType.Bluetooth;
            configuration.Channel = configuration.Channels.First(c => c.ChannelType == type);
            configurationMediator.SaveConfiguration(configuration);
            Console.WriteLine("channel {0}", configuration.Channel.DisplayName);
        }

        private static void PrintUsers(string kind, IList<UserInfoDTO> users)
        {
            // A null list prints nothing.
            if (users == null) return;
            foreach (UserInfoDTO user in users)
            {
                Console.WriteLine("{0} {1}", kind, user.UserName);
            }
        }

        private static void ShowStructure()
        {
            foreach (BlockInfoDTO block in StarterMediator.Instance().CurrentActuatorStructure.Blocks)
            {
                Console.WriteLine("{0}", block.Name);
                foreach (TabInfoDTO tab in block.Tabs)
                {
                    Console.WriteLine("  {0}", tab.Name);
                    foreach (ObjectInfoDTO obj in tab.Objects)
                    {
                        Console.WriteLine("    {0,4} {1,-22} {2,-14} {3,-9} [{4} .. {5}] {6} read:{7} write:{8}{9}",
                            obj.ID, obj.Name, obj.DataType, obj.ParamType, obj.MinString, obj.MaxString, obj.UnitMeasure,
                            obj.FlagCanRead, obj.FlagCanWrite, obj.Hidden ? " hidden" : "");
                    }
                }
            }
        }

        /// <summary>
        /// Throws instead of returning null, so any command given an unknown ID stops with "error:
        /// no object ...".
        /// </summary>
        private static ObjectInfoDTO Object(string id)
        {
            ObjectInfoDTO obj = StarterMediator.Instance().GetObjectInfo(id);
            if (obj == null)
            {
                throw new ArgumentException("no object " + id);
            }
            return obj;
        }

        private static void Read(string[] w)
        {
            SecurityMediator security = SecurityMediator.Create();
            Dictionary<string, object> data;
            // "read" with no IDs reads nothing. "read tab X" with fewer than four words falls
            // through to the ID branch and fails on "tab".
            if (w.Length > 1 && w[1] == "all")
            {
                data = security.PrepareMVCDictionaryForReadAllAllowedData();
            }
            else if (w.Length > 3 && w[1] == "tab")
            {
                TabInfoDTO tab = StarterMediator.Instance().CurrentActuatorStructure.Tabs.First(t => t.BlockInfo.Name == w[2] && t.Name == w[3]);
                data = security.PrepareMVCDictionaryForReadTabData(tab);
            }
            else
            {
                data = new Dictionary<string, object>();
                foreach (string id in w.Skip(1))
                {
                    Dictionary<string, object> one = security.PrepareMVCDictionaryForReadObjectData(Object(id));
                    if (one.Count == 0)
                    {
                        Console.WriteLine("  {0}: read not allowed", id);
                    }
                    foreach (KeyValuePair<string, object> pair in one)
                    {
                        // The indexer, not Add, is used, so an ID repeated on the line is read
                        // once.
                        data[pair.Key] = pair.Value;
                    }
                }
            }
            StandardView view = new StandardView(MVCActionType.Refresh, data);
            Process(view);
            foreach (KeyValuePair<string, object> pair in view.ViewData)
            {
                ObjectInfoDTO obj = Object(pair.Key);
                string text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                // Codes are compared as invariant text. For example, a value of 3 that matches
                // code 3 prints "3 (description)".
                ObjectPossibleValueInfoDTO listed = obj.PossibleValues.FirstOrDefault(p => text == p.Code.ToString(CultureInfo.InvariantCulture));
                // Trailing NUL and newline characters are removed for display only.
                Console.WriteLine("{0,4} {1,-22} = {2}{3} {4}", obj.ID, obj.Name, text.TrimEnd('\0', '\n'), listed != null ? " (" + listed.Description + ")" : "", obj.UnitMeasure);
            }
        }

        private static void Write(string id, string value)
        {
            ObjectInfoDTO obj = Object(id);
            obj.Value = value;
            obj.IsModified = true;
            Dictionary<string, object> data = SecurityMediator.Create().PrepareMVCDictionaryForWriteObjectData(obj);
            if (data.Count == 0)
            {
                Console.WriteLine("  {0}: write not allowed", id);
                return;
            }
            ProcessDataResult result = Process(new StandardView(MVCActionType.Update, data));
            // The object stays marked modified whenever any validation or actuator error occurred,
            // and is cleared only on success.
            obj.IsModified = result.ValidationDataErrors.Count + result.ActuatorDataErrors.Count > 0;
            Console.WriteLine(obj.IsModified ? "not written" : "written");
        }

        private static ProcessDataResult Process(IView view)
        {
            // A new interface per call means CommunicationErrors starts empty and takes the
            // current "onerror" choice.
            ConsoleUserInterface ui = new ConsoleUserInterface(new List<IView> { view }, actionOnError);
            ProcessDataResult result = MVCMediator.Create().ProcessData(ui);
            // Failures answered with Ignore or Break are added here, so callers that count errors
            // see them.
            result.ActuatorDataErrors = result.ActuatorDataErrors.Concat(ui.CommunicationErrors).ToList();
            return result;
        }

        private static void PrintTable(DataTable table)
        {
            Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
            {
                // Uses the current culture, unlike "read", which uses the invariant culture. A
                // DBNull cell prints as empty.
                Console.WriteLine(string.Join(" | ", row.ItemArray.Select(v => Convert.ToString(v).Trim())));
            }
        }

        private static void PrintImport(ImportResultDTO result)
        {
            Console.WriteLine("import {0} {1}", result.ResultState, result.FailureMessage);
            foreach (ObjectExceptionToLogDTO error in result.ExceptionsOnObjects)
            {
                Console.WriteLine("  {0}: {1}", error.ObjectID, error.ObjectEvent);
            }
        }

        private static void Offline(string path, string password)
        {
            StarterMediator starter = StarterMediator.Instance();
            CommunicationMediator communication = CommunicationMediator.Instance();
            ConfigurationFileDTO file = ImportExportMediator.Instance().ParseConfigurationFile(path);
            Console.WriteLine("file of {0}, software {1}, exported {2}, {3} objects", file.Actuator, file.SoftRev, file.ExportationDate, file.RawVals.Count);
            // The current session ends only after the file has parsed, so a file that fails to
            // parse leaves it untouched.
            starter.ExitActuator();
            starter.EnterActuator();
            // When this is refused, the previous session has already been ended.
            if (!communication.ConnectOffLine(file.AdsFileLines, password, file.RawVals))
            {
                Console.WriteLine("offline session refused");
                return;
            }
            // The file's values are imported into the offline session that was just opened.
            PrintImport(ImportExportMediator.Instance().ImportConfigurationFile(file));
            Console.WriteLine("offline session on {0}", starter.CurrentActuatorSerial);
        }
    }
}
