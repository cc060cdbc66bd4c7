/*
 * Answers Modbus read requests from an in-memory register table rather than a device, and fills
 * that table from an imported text or XML file. An import clears the table and splits
 * "address,value" lines; XML REGISTER entries are first turned into such lines. It keeps only
 * addresses inside the ExportMap ranges of the device's Modbus configuration, pads absent ones
 * with zero, and stores each value as a two-byte array. Run takes queued queries, decodes the
 * address and quantity, copies the matching register bytes into a response ending in a CRC, and
 * completes the query's AsyncQueryResult. The register list is the state shared between the import
 * calls and that loop, and Shutdown ends the loop through the StopMaster flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SOLRELIO;
using SOLRELIO.Modbus;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;

using PRINENOR.Core;


namespace PRINENOR.Modbus
{
    /// <summary>
    /// This is Offline channel and its mock implementation of Modbus TCP and Modbus RTU protocol.
    /// </summary>
    public class VAModbusOfflineChannel : ChannelBase, IFFVAChannel
    {
        #region "Declarations"

        /// <summary>
        /// To stop the current request (master request)
        /// </summary>
        public bool StopMaster
        {
            // Run checks this flag on every pass of its loop. Setting it true ends the loop after
            // the request in progress, and Shutdown sets it for that purpose.
            get { return _StopMaster; }
            set { _StopMaster = value; }
        }

        /// <summary>
        /// Register table that every read request is answered from. An import clears and refills
        /// it, and WriteDataToRegisterMap keeps only the first entry for each address. Dispose sets
        /// it to null, after which GetRegister finds nothing until a write creates a new list.
        /// </summary>
        private List<VAModbusRegister> _VAModbusRegisters = null;

        /// <summary>
        /// True until the first non-blank line of a text import has been checked. ReadLinesFromFile
        /// resets it for each file, and CheckForValidData clears it.
        /// </summary>
        private bool _FirstLine = true;
        /// <summary>
        /// Separator used to split import lines. GetSplictChar picks it from the first text line
        /// and FFReadAndParseFFFile sets it to a comma. It keeps its last value across imports when
        /// neither of those sets it.
        /// </summary>
        private char _SplictChar = ',';

        #endregion Declarations

        #region "Constructors"

        /// <summary>
        /// constructor method, takes connection properties
        /// </summary>
        /// <param name="connectionProperties">Connection properties</param>
        public VAModbusOfflineChannel(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            // Both constructors start with an empty table, so a read request that arrives before
            // any import finds no register and is answered as invalid.
            _VAModbusRegisters = new List<VAModbusRegister>();
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public VAModbusOfflineChannel()
        {
            _VAModbusRegisters = new List<VAModbusRegister>();
        }

        #endregion Constructors

        #region "Public Methods"

        /// <summary>
        /// Creates the required resources for the serial port
        /// </summary>
        /// <param name="diagnosticInfo">Diagnostic information</param>
        /// <returns>Connect result success or failure</returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // Always reports Good, because nothing here opens a port or socket. The only work is
            // the base Startup call.
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Good;

            Startup();

            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// thread method, do the actual work for the master thread
        /// </summary>
        protected override void Run()
        {
            // _IsRunning lets Shutdown wait for this loop to end, and it is cleared only when the
            // loop exits.
            _IsRunning = true;
            while (!_StopMaster)
            {
                // GetNextRequest and IsValidRequest come from the base class. A null or rejected
                // query is skipped and the loop polls again at once, since the one-millisecond
                // sleep follows only a handled request.
                IChannelQuery query = GetNextRequest();

                if (query != null && IsValidRequest(query))
                {
                    // CurrentRequest must be set before ExecuteRequest runs, because
                    // ExecuteRequest takes the AsyncQueryResult from it rather than from the
                    // decoded frame.
                    CurrentRequest = query;
                    ModbusFrame requestFrame = DecodeRequestQuery(CurrentRequest);
                    ExecuteRequest(requestFrame);

                    Thread.Sleep(1);
                }
            }
            _IsRunning = false;
        }

        /// <summary>
        /// Shuts down the current connection
        /// </summary>
        public override void Shutdown()
        {
            // Setting the flag first makes Run leave its loop. The wait then polls every 10 ms for
            // at most one second, so Shutdown can return while Run is still finishing a request.
            _StopMaster = true;
            HiPerfTimer timer = new HiPerfTimer();
            timer.Start(1000); // wait for a maximum of 1 sec.
            while ((_IsRunning == true) && (timer.IsExpired == false))
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// For importing program files with OFFLINE channel
        /// This method decides on the validity of the import file as well as stores temporarily the information.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="checkinfo"></param>
        /// <param name="missingRegisterInFile"></param>
        /// <param name="addressValueMAPAsInFile"></param>
        /// <returns></returns>
        public bool ReadAndParseFile(string filePath, out bool checkinfo, out bool missingRegisterInFile, ref Dictionary<short, string> addressValueMAPAsInFile)
        {
            // Both outputs start at their success defaults. Every early return below sets
            // checkinfo to false and returns that value.
            checkinfo = true;
            missingRegisterInFile = false;

            // The table is emptied before parsing, so registers from an earlier import never
            // survive, even when this import fails.
            ClearModbusRegisters();

            Dictionary<short, string> inputMap = null;

            try
            {
                List<string> readLines = ReadLinesFromFile(filePath, out checkinfo);
                // Modified to avoid exceptions, if the file does not have EOF.
                if (!checkinfo)
                {
                    return checkinfo = false;
                }

                // ReadLinesFromFile returns null with checkinfo still true when reading throws.
                // This null test is what turns a read error into false, and it also rejects a file
                // that holds only blank lines.
                if (readLines == null || readLines.Count <= 0)
                {
                    return checkinfo = false;
                }

                // ValidateRegisterRange builds a DeviceIdentity from ConnectionProperties to find
                // the allowed register ranges, so the import cannot go on without the DEVICENAME
                // entry.
                if (ConnectionProperties == null || !ConnectionProperties.ContainsKey("DEVICENAME"))
                {
                    return checkinfo = false;
                }

                // ValidateRegisterRange sets checkinfo to false as its first step. Out parameters
                // alias the caller's variable, so an exception thrown inside it reaches the outer
                // catch with checkinfo already false, and the method returns false.
                inputMap = ValidateRegisterRange(readLines, out checkinfo, out missingRegisterInFile, out addressValueMAPAsInFile);
                if (checkinfo == false)
                {
                    return checkinfo = false;
                }
                else
                {
                    // Each map entry becomes one register. A value that Convert.ToUInt16 cannot
                    // parse, or one outside 0..65535, throws inside GetBytes. The import then
                    // stops with false and keeps the registers already added.
                    foreach (short address in inputMap.Keys)
                    {
                        try
                        {
                            WriteDataToRegisterMap(Convert.ToInt16(address), (1), GetBytes(inputMap[address]));
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                                System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                                MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodBase.GetCurrentMethod().Name, "Exception occurred while parsing the file ", ex);
                            return checkinfo = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                      System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                      MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                      MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            // Reached with true on success, or after a logged exception with whatever checkinfo
            // held at that point.
            return checkinfo;
        }

        /// <summary>
        /// Imports an XML file checked against schemaPath. PARAMETER entries go into
        /// parameterValueMapAsInFile under the key "VA_" plus their name. REGISTER entries are
        /// loaded into the register table through the same validation as a text file. The result is
        /// true only when at least one parameter was read, so a file with registers but no
        /// parameters still loads them yet returns false.
        /// </summary>
        public bool FFReadAndParseFFFile(string filePath, string schemaPath, out bool isObjectsMissingInFile, out bool isRegisterMissingInFile, ref Dictionary<object, object> parameterValueMapAsInFile, ref Dictionary<short, string> addressValueMAPAsInFile)
        {
            bool validFile = false;
            isObjectsMissingInFile = false;
            isRegisterMissingInFile = false;
            Dictionary<short, string> inputMap = null;

            ClearModbusRegisters();

            // Both ref maps are emptied in place when they already hold entries, and replaced
            // otherwise, so callers never see entries left from a previous import.
            // addressValueMAPAsInFile is replaced once more by ValidateRegisterRange when
            // registers are read.
            if (parameterValueMapAsInFile != null && parameterValueMapAsInFile.Count > 0)
            {
                parameterValueMapAsInFile.Clear();
            }
            else
            {
                parameterValueMapAsInFile = new Dictionary<object, object>();
            }

            if (addressValueMAPAsInFile != null && addressValueMAPAsInFile.Count > 0)
            {
                addressValueMAPAsInFile.Clear();
            }
            else
            {
                addressValueMAPAsInFile = new Dictionary<short, string>();
            }

            try
            {
                // Access XML data
                CONFIG parameteters = ValidateAndLoadDataFromXml(filePath, schemaPath) as CONFIG;
                // Null means the file does not exist or failed schema validation. Reader and
                // deserializer exceptions are rethrown and end up in the catch below, which
                // returns false.
                if (parameteters == null)
                {
                    return false;
                }
                if (parameteters.PARAMETERS != null && parameteters.PARAMETERS.Count() > 0)
                {
                    foreach (CONFIGPARAMETER eachparameter in parameteters.PARAMETERS)
                    {
                        // When a parameter name repeats, the first value is kept and later ones
                        // are ignored.
                        if (!parameterValueMapAsInFile.ContainsKey("VA_" + eachparameter.Name))
                        {
                            parameterValueMapAsInFile.Add("VA_" + eachparameter.Name, eachparameter.Value);
                        }
                    }
                }

                // Registers are skipped entirely when CurrentApplicationType.ISSNAPON is set,
                // which leaves the table empty after the clear above.
                if (parameteters.REGISTERS != null && parameteters.REGISTERS.Count() > 0
                    && !CurrentApplicationType.ISSNAPON)
                {
                    List<string> readLines = new List<string>();
                    // The lines below use a comma, so the separator is set to match them.
                    _SplictChar = ',';
                    foreach (CONFIGREGISTER register in parameteters.REGISTERS)
                    {
                        // Builds the same "address,value" lines a text file would give, so both
                        // paths share ValidateRegisterRange. The split uses _SplictChar, which is
                        // set to a comma above.
                        readLines.Add(register.Number.ToString() + ","+register.Value.ToString());
                    }
                    // readLines cannot be empty once the REGISTERS check above has passed, so in
                    // practice this guard tests for DEVICENAME.
                    if (readLines.Count == 0 || ConnectionProperties == null || !ConnectionProperties.ContainsKey("DEVICENAME"))
                    {
                        return false;
                    }
                    else
                    {
                        bool checkinfo = true;
                        // This call replaces the map created at the start of the method with one
                        // holding only the matched register lines.
                        inputMap = ValidateRegisterRange(readLines, out checkinfo, out isRegisterMissingInFile, out addressValueMAPAsInFile);
                        if (checkinfo == false)
                        {
                            return checkinfo = false;
                        }
                        // Same per-register write as in ReadAndParseFile; a value that fails to
                        // convert ends the import with false.
                        foreach (short address in inputMap.Keys)
                        {
                            try
                            {
                                WriteDataToRegisterMap(Convert.ToInt16(address), (1), GetBytes(inputMap[address]));
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                    MethodBase.GetCurrentMethod().Name, "Exception occurred while parsing the file ", ex);
                                return checkinfo = false;
                            }
                        }
                    }
                }
                if (parameterValueMapAsInFile != null && parameterValueMapAsInFile.Count > 0)
                {
                    validFile = true;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, "Exception occurred while Parsing imported file:", ex);
                validFile = false;
            }
            return validFile;
        }

        /// <summary>
        /// Returns a CONFIG deserialized from the file when ValidateSchema accepts it, and null
        /// when the file is missing or fails validation. The declared type is object, so callers
        /// cast the result. Exceptions from validation, file access or XmlSerializer pass to the
        /// caller unchanged.
        /// </summary>
        public static object ValidateAndLoadDataFromXml(string XML_FilePath, string schemaPath)
        {
            CONFIG parameters = null;
            try
            {
                if (ValidateSchema(XML_FilePath, schemaPath))
                {

                    // 3) Fill parameters object with data from XML document
                    using (FileStream stream = new FileStream(XML_FilePath, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(CONFIG));
                        parameters = (CONFIG)serializer.Deserialize(stream);
                        stream.Close();
                    }

                }
            }
            catch
            {

                throw;
            }
            return parameters;
        }

        /// <summary>
        /// Static, so it holds only the outcome of the most recent ValidateSchema run. Each run
        /// resets it to true before reading, and ValidationCallBack sets it to false.
        /// </summary>
        private static bool _isXMLValid = true;
        /// <summary>
        /// Reads the whole XML file through a schema-validating XmlReader and returns true only
        /// when no validation event was raised. A file that does not exist returns false without
        /// loading the schema.
        /// </summary>
        public static bool ValidateSchema(string XML_FilePath, string schemaFilePath)
        {
            bool validXml = false;
            _isXMLValid = true;
            try
            {
                
                if (File.Exists(XML_FilePath))
                {
                    // 2) Validate XML file according to xsd schema
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // With a null target namespace, XmlSchemaSet takes the namespace from the
                    // schema file itself.
                    settings.Schemas.Add(null, schemaFilePath);
                    settings.ValidationType = ValidationType.Schema;

                    // With a handler attached, schema violations go to ValidationCallBack instead
                    // of being thrown, so the reader runs to the end of the file. XML that is not
                    // well formed still throws, and that exception is rethrown.
                    settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                    XmlReader reader = XmlReader.Create(XML_FilePath, settings);

                    // Read the entire XML file.
                    while (reader.Read()) ;
                    if (_isXMLValid)
                    {
                        validXml = true;
                    }
                    else
                    {
                        validXml = false;
                    }

                }

            }
            catch
            {
                throw;
            }
            return validXml;
        }

        /// <summary>
        /// Any event passed to the handler marks the current validation as failed.
        /// </summary>
        private static void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            _isXMLValid = false;
        }

        #endregion "Public Methods"

        #region "Private Methods"

        /// <summary>
        /// function to read and decode the next available request for the timeslot
        /// </summary>
        /// <param name="query">Channel Query</param>
        /// <returns>Modbus Frame</returns>
        private ModbusFrame DecodeRequestQuery(IChannelQuery query)
        {
            ModbusFrame requestFrame = new ModbusFrame();
            byte[] frame = query.Data as byte[];

            // query.Data must be a byte array laid out as slave address, function code and two
            // address bytes. For the four read functions, two quantity bytes follow, and a
            // two-byte checksum sits at the end.
            requestFrame.SlaveAddress = frame[0];
            requestFrame.FunctionCode = frame[1];
            requestFrame.Address = (short)ModbusHelper.ConvertRtuToInt(frame, 2, 2);

            // Function codes other than the four reads keep Quantity and CheckSum at their
            // defaults, and ExecuteRequest then answers them as invalid.
            switch (requestFrame.FunctionCode)
            {
                case ((byte)FunctionCode.ReadCoils):
                case ((byte)FunctionCode.ReadDiscreteInputs):
                case ((byte)FunctionCode.ReadHoldingRegisters):
                case ((byte)FunctionCode.ReadInputRegisters):
                    {
                        requestFrame.Quantity = (short)ModbusHelper.ConvertRtuToInt(frame, 4, 2);
                        requestFrame.CheckSum = ModbusHelper.ConvertRtuToInt(frame, frame.Length - 2, 2);
                        break;
                    }
                default:
                    break;
            }

            return requestFrame;
        }

        /// <summary>
        /// method to execute the given request
        /// The request should be a legal data request else this method will raise an error
        /// </summary>
        /// <param name="request">ModbusFrame</param>
        private void ExecuteRequest(ModbusFrame request)
        {
            try
            {
                // The response echoes the request's slave address and function code. Its data
                // comes from the register table or the coil stub.
                ModbusFrame responseFrame = new ModbusFrame
                {
                    SlaveAddress = request.SlaveAddress,
                    FunctionCode = request.FunctionCode
                };

                byte[] data = null;
                // Stays InvalidRequest for any function code not handled by the switch below.
                FrameProcessStatus result = FrameProcessStatus.InvalidRequest;

                switch (request.FunctionCode)
                {
                    case ((byte)FunctionCode.ReadCoils):
                    case ((byte)FunctionCode.ReadDiscreteInputs):
                        {
                            // ReadDataFromCoilMap reports success but leaves data null, so a coil
                            // read produces a response without data.
                            result = ReadDataFromCoilMap(request.Address, request.Quantity, ref data);
                            break;
                        }
                    case ((byte)FunctionCode.ReadHoldingRegisters):
                    case ((byte)FunctionCode.ReadInputRegisters):
                        {
                            result = ReadDataFromRegisterMap(request.Address, request.Quantity, ref data);
                            break;
                        }
                }

                // On InvalidRequest the response carries no data and a zero count.
                if (result == FrameProcessStatus.InvalidRequest)
                {
                    request.IsErrorFrame = true;
                    responseFrame.Data = null;
                    responseFrame.DataCount = 0;
                }
                else
                {
                    responseFrame.Data = data;
                    // ReadDataFromRegisterMap always sizes data at quantity times two. The byte
                    // cast therefore holds the exact count only up to 127 registers (254 bytes).
                    responseFrame.DataCount = data != null ? (byte)data.Length : (byte)0;
                }

                byte[] binaryResp = GetBinaryResponse(responseFrame);

                AsyncQueryResult asyncResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                asyncResult.Response.Data = binaryResp;
                asyncResult.Response.StatusCode = StatusCode.Good;

                //if retries are exhausted (means there is something wrong)
                if (asyncResult.Response.Data == null || asyncResult.Response.Data.Length < 5)
                {
                    // A response without data is four bytes: slave, function and two CRC bytes. It
                    // fails the length test, so invalid requests and coil reads are reported as
                    // BadTimeout. Reading two registers gives 2 + 1 + 4 + 2 = 9 bytes and stays
                    // Good.
                    asyncResult.Response.DiagnosticInfo = new DiagnosticInfo((uint)StatusCode.BadTimeout);
                    asyncResult.Response.StatusCode = StatusCode.BadTimeout;
                    asyncResult.Response.DiagnosticInfo.AdditionalInfo = string.Format("Failed to perform Modbus IO Operation : Number of retries {0}",
                        asyncResult.RetryCount);
                }


                // Completing the result is the last step, so the waiting side finds Data and
                // StatusCode already set. If an exception is thrown earlier, it is logged and
                // IsCompleted is not set here.
                asyncResult.IsCompleted = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                   System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                   MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                   MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reports success for any coil number and quantity without assigning data, so data stays
        /// as the caller passed it.
        /// </summary>
        private FrameProcessStatus ReadDataFromCoilMap(Int16 coilNO, Int32 quantity, ref byte[] data)
        {
            return FrameProcessStatus.StoredInstructionAvailable;
        }

        /// <summary>
        /// Linear search that returns the first register with the given address. It returns null
        /// when none matches or when Dispose has set the table to null.
        /// </summary>
        private VAModbusRegister GetRegister(short address)
        {
            if (_VAModbusRegisters != null)
            {
                return (from R in _VAModbusRegisters
                        where R.Address == address
                        select R).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Returns null for every coil number, so GetCoilData always yields false.
        /// </summary>
        private VAModbusCoil GetCoil(short coilNo)
        {
            return null;
        }

        private bool GetCoilData(short coilNo)
        {
            VAModbusCoil coil = this.GetCoil(coilNo);

            if (coil != null)
            {
                return coil.Value.Value;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies consecutive registers, starting at address, into data at two bytes per register.
        /// It stops with InvalidRequest at the first address that has no register or no bytes.
        /// Example: address 100, quantity 3 allocates 6 bytes and copies registers 100, 101 and 102
        /// to offsets 0, 2 and 4. If 101 is missing, the result is InvalidRequest and bytes 2..5
        /// stay zero.
        /// </summary>
        private FrameProcessStatus ReadDataFromRegisterMap(short address, Int32 quantity, ref byte[] data)
        {
            FrameProcessStatus status = FrameProcessStatus.StoredInstructionAvailable;
            data = new byte[quantity * 2];

            int offset = 0;

            try
            {
                while (quantity > 0)
                {
                    VAModbusRegister register = GetRegister(address);
                    if (register == null || register.Data == null)
                    { 
                        status = FrameProcessStatus.InvalidRequest;
                        break;
                    }

                    // The whole byte array of the register is copied while the offset advances by
                    // two, which matches the two-byte arrays that GetBytes produces.
                    Array.Copy(register.Data, 0, data, offset, register.Data.Length);

                    offset += 2;
                    address++;
                    quantity--;

                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                   System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                   MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                   MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return status;
        }

        /// <summary>
        /// Adds a register only when none exists at that address, so a later value for the same
        /// address is ignored. If Dispose set the table to null, a new list is created first.
        /// </summary>
        private void WriteDataToRegisterMap(short address, int quantity, byte[] data)
        {
            if (GetRegister(address) == null)
            {
                if (_VAModbusRegisters == null)
                {
                    _VAModbusRegisters = new List<VAModbusRegister>();
                }

                _VAModbusRegisters.Add(new VAModbusRegister(address, data));
            }
        }

        /// <summary>
        /// Writes the slave address, then the function code, or 0xFF for an error frame. Reads add
        /// the byte count when nonzero, then the data. Single writes add the address high byte then
        /// low byte, then any data. A CRC over all preceding bytes closes the frame.
        /// </summary>
        private byte[] GetBinaryResponse(ModbusFrame responseFrame)
        {
            MemoryStream response = new MemoryStream();
            response.WriteByte(responseFrame.SlaveAddress);
            response.WriteByte(responseFrame.IsErrorFrame ? (byte)0xFF : responseFrame.FunctionCode);

            try
            {
                if (responseFrame.FunctionCode == (byte)FunctionCode.ReadCoils ||
                    responseFrame.FunctionCode == (byte)FunctionCode.ReadDiscreteInputs ||
                    responseFrame.FunctionCode == (byte)FunctionCode.ReadHoldingRegisters ||
                    responseFrame.FunctionCode == (byte)FunctionCode.ReadInputRegisters)
                {
                    if (responseFrame.DataCount > 0)
                    {
                        response.WriteByte(responseFrame.DataCount);
                    }

                    if (responseFrame.Data != null)
                    {
                        response.Write(responseFrame.Data, 0, (responseFrame.Data).Length);
                    }
                }
                else if (responseFrame.FunctionCode == (byte)FunctionCode.WriteSingleCoils ||
                         responseFrame.FunctionCode == (byte)FunctionCode.WriteSingleRegister)
                {
                    response.WriteByte((byte)(responseFrame.Address >> 8));
                    response.WriteByte((byte)(responseFrame.Address & 0xFF));

                    if (responseFrame.Data != null)
                    {
                        response.Write(responseFrame.Data, 0, (responseFrame.Data).Length);
                    }
                }


                // ModbusComputeRTUCRC covers every byte written so far. The result is masked to 16
                // bits and appended high byte first.
                int crc = ModbusHelper.ModbusComputeRTUCRC(response.ToArray(), 0, (int)response.Length);
                crc &= 0xFFFF;

                response.WriteByte((byte)(crc >> 8));
                response.WriteByte((byte)(crc & 0xFF));
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                           System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                           MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            // After an exception, the bytes written before it are returned without a CRC.
            return response.ToArray();
        }

        /// <summary>
        /// Does nothing, so coil writes leave no state behind.
        /// </summary>
        private void WriteDataToCoilMap(short coilNO, int quantity, byte[] data)
        {

        }

        /// <summary>
        /// clears the existing modbus registers
        /// </summary>
        public void ClearModbusRegisters()
        {
            // The null check covers a table that Dispose has already released.
            if (_VAModbusRegisters != null)
            {
                _VAModbusRegisters.Clear();
            }
        }

        /// <summary>
        /// Finds which addresses an import may set by reading the device's Modbus configuration.
        /// The device definition for ConnectionProperties yields a data source, and the
        /// configuration at its ConfigurationPath is loaded. The first child of taskSection named
        /// ExportMap supplies the register ranges. ReadValidRangeData then filters the lines
        /// against those addresses.
        /// </summary>
        private Dictionary<short, string> ValidateRegisterRange(List<string> readLines, out bool checkinfo, out bool missingRegisterInFile,
            out Dictionary<short, string> addressValueMAPAsInFile)
        {
            // Set before any lookup, so if the configuration lookup throws, the caller's flag is
            // already false.
            checkinfo = false;
            DeviceIdentity deviceID = new DeviceIdentity(ConnectionProperties);
            DataSourceDefinition modbusDataSourceDefinition =
                DeviceRegistry.Configuration.GetDeviceDefinition(deviceID).GetDataSource(deviceID.ConnectionType);
            ModbusDeviceConfiguration m_Configuration = new ModbusDeviceConfiguration(modbusDataSourceDefinition.ConfigurationPath);
            // Initialize the  system.
            ModbusDataSource m_DataSource = Activator.CreateInstance(TypeLoader.LoadType(modbusDataSourceDefinition.Type)) as ModbusDataSource;
            m_DataSource.ConfigurationPath = modbusDataSourceDefinition.ConfigurationPath;
            m_Configuration.Load(m_DataSource.ConfigurationPath);

            ExportMapTaskDefinition TaskDefinition = null;

            Section _Settings = m_Configuration.GetSection("taskSection");
            if (_Settings != null && _Settings.Children.Count > 0)
            {
                foreach (IConfigurationElement configElement in _Settings.Children)
                {
                    ConfigurationElement taskElement = (ConfigurationElement)configElement;
                    if (taskElement.Name.Equals("ExportMap"))
                    {
                        // If there is no ExportMap element, or it is not an
                        // ExportMapTaskDefinition, TaskDefinition stays null.
                        // GetListRegisterInfoToRead then throws on it, and the importing callers
                        // catch and log that.
                        TaskDefinition = taskElement as ExportMapTaskDefinition;
                        break;
                    }
                }
            }

            List<int> RegisterInfoListToImport = GetListOfRegistersToImport(TaskDefinition);
            return ReadValidRangeData(RegisterInfoListToImport, readLines, out checkinfo, out missingRegisterInFile, out addressValueMAPAsInFile);
        }

        /// <summary>
        /// Expands each range into every address from StartAddress to EndAddress inclusive. A range
        /// whose end is not above its start contributes only its start. Example: 100..103 gives
        /// 100, 101, 102 and 103, while 5..5 gives 5 and 10..8 gives 10.
        /// </summary>
        private List<int> GetListOfRegistersToImport(ExportMapTaskDefinition TaskDefinition)
        {
            List<int> registerList = new List<int>();
            List<RegisterInfoToRead> listregisterInfoToRead = GetListRegisterInfoToRead(TaskDefinition);
            if (listregisterInfoToRead != null && listregisterInfoToRead.Count > 0)
            {
                foreach (RegisterInfoToRead regInfo in listregisterInfoToRead)
                {
                    if ((regInfo.EndAddress - regInfo.StartAddress) > 0)
                    {
                        registerList.AddRange(Enumerable.Range(regInfo.StartAddress, regInfo.EndAddress - regInfo.StartAddress + 1));
                    }
                    else
                    {
                        registerList.Add(regInfo.StartAddress);
                    }
                }
            }
            return registerList;
        }

        /// <summary>
        /// Every child of the ExportMap task is cast to ModbusRegisterRangeDefinition, so any other
        /// child type throws InvalidCastException. TotalRegisterCount is inclusive: start 100 and
        /// end 103 give 4.
        /// </summary>
        private List<RegisterInfoToRead> GetListRegisterInfoToRead(ExportMapTaskDefinition TaskDefinition)
        {
            List<RegisterInfoToRead> listRangeInfoToRead = new List<RegisterInfoToRead>();
            foreach (IConfigurationElement configElement in TaskDefinition.Children)
            {
                ModbusRegisterRangeDefinition mRangeDef = (ModbusRegisterRangeDefinition)configElement;
                listRangeInfoToRead.Add
                    (new RegisterInfoToRead
                    {
                        RangeName = mRangeDef.Name,
                        StartAddress = mRangeDef.StartAddress,
                        EndAddress = mRangeDef.EndAddress,
                        RegisterPerTransaction = mRangeDef.RegistersPerTransaction,
                        TotalRegisterCount = ((mRangeDef.EndAddress - mRangeDef.StartAddress) + 1)
                    });
            }
            return listRangeInfoToRead;
        }

        /// <summary>
        /// Keeps lines whose first cell parses as an integer found in RegisterInfoListToImport,
        /// mapping that address to the second cell's text. Other lines are dropped silently, and
        /// lines that throw are logged and skipped.
        /// </summary>
        private Dictionary<short, string> ReadValidRangeData(List<int> RegisterInfoListToImport, List<string> readLines, out bool checkinfo, out bool missingRegisterInFile,
            out Dictionary<short, string> addressValueMAPAsInFile)
        {
            checkinfo = false;
            missingRegisterInFile = false;
            Dictionary<short, string> inputMap = new Dictionary<short, string>();
            addressValueMAPAsInFile = new Dictionary<short, string>();
            if (RegisterInfoListToImport != null && RegisterInfoListToImport.Count > 0)
            {
                foreach (string eachLine in readLines)
                {
                    // A line with a single cell makes cells[1] throw IndexOutOfRangeException,
                    // which the catch logs with "No value".
                    string[] cells = eachLine.Split(_SplictChar);
                    try
                    {
                        Int32 address;
                        if (Int32.TryParse(cells[0], out address)
                            && RegisterInfoListToImport.Contains(address))
                        {
                            ushort register;
                            ushort.TryParse(cells[1], out register);
                            if (register <= 65535)
                            {
                                // Dictionary.Add throws on a repeated address, so the first line
                                // for an address wins and later ones are logged as invalid.
                                // Convert.ToInt16 also throws for addresses above 32767.
                                inputMap.Add(Convert.ToInt16(address), cells[1]);
                                addressValueMAPAsInFile.Add(Convert.ToInt16(address), cells[1]);
                            }
                        }
                    }
                    catch
                    {
                        if (cells.Length > 1)
                            Log.Info(string.Format("LoadConfiguration :: Invalid address - {0} & data - {1} ", cells[0], cells[1]));
                        else
                            Log.Info(string.Format("LoadConfiguration :: Invalid address - {0} & data - {1} ", cells[0], "No value"));
                        continue;
                    }
                }
            }

            // When no line matched, checkinfo stays false and the empty map is returned, which the
            // callers treat as a failed import.
            if (inputMap == null || inputMap.Count <= 0)
            {
                return inputMap;
            }
            else if (inputMap.Count() != RegisterInfoListToImport.Count())
            {
                // A count mismatch means some listed address had no line. Example: a list of
                // 100..103 with lines only for 100 and 102 gives 2 against 4.
                missingRegisterInFile = true;
            }

            if (missingRegisterInFile)
            {
                foreach (int address in RegisterInfoListToImport)
                {
                    short reg = Convert.ToInt16(address);
                    if (!inputMap.ContainsKey(reg))
                    {
                        Log.Info(string.Format("LoadConfiguration :: Address {0} is missing", address));
                        // Missing addresses get "00000", which GetBytes turns into a zero
                        // register. They are added to inputMap only, so addressValueMAPAsInFile
                        // still shows just what the file held.
                        inputMap.Add(reg, "00000");
                    }
                }
            }

            checkinfo = true;
            return inputMap;
        }

        /// <summary>
        /// Range-based variant of the filter. It accepts lines whose address lies between
        /// minAddress and maxAddress inclusive and is not 99999, with a non-empty value that
        /// converts to UInt16. Absent addresses are padded with "00000" and set
        /// missingRegisterInFile.
        /// </summary>
        private Dictionary<short, string> ReadValidRangeData(short minAddress, short maxAddress, List<string> readLines, out bool checkinfo, out bool missingRegisterInFile,
            out Dictionary<short, string> addressValueMAPAsInFile)
        {
            //No Input File
            checkinfo = false;

            missingRegisterInFile = false;
            Dictionary<short, string> inputMap = new Dictionary<short, string>();
            addressValueMAPAsInFile = new Dictionary<short, string>();
           
            foreach (string eachLine in readLines)
            {
                string[] cells = eachLine.Split(_SplictChar);
                try
                {
                        // Conversion
                        Int32 address;
                        // Convert.ToInt16 and Convert.ToUInt16 throw for non-numeric or
                        // out-of-range cells. Such a line goes to the catch and is logged, instead
                        // of simply failing the condition.
                        if (Int32.TryParse(cells[0], out address)
                            && address >= minAddress
                            && address != 99999
                            && Convert.ToInt16(address) <= maxAddress
                            && !string.IsNullOrEmpty(cells[1])
                            && Convert.ToUInt16(cells[1])<=65535

                            )
                        {
                            inputMap.Add(Convert.ToInt16(address), cells[1]);
                            addressValueMAPAsInFile.Add(Convert.ToInt16(address), cells[1]);
                        }
                }
                catch
                {
                    if (cells.Length > 1)
                        Log.Info(string.Format("LoadConfiguration :: Invalid address - {0} & data - {1} ", cells[0], cells[1]));
                    else
                        Log.Info(string.Format("LoadConfiguration :: Invalid address - {0} & data - {1} ", cells[0], "No value"));
                    continue;
                }
            }

            if (inputMap == null || inputMap.Count <= 0)
            {
                return inputMap;
            }

            // The padding loop stops before maxAddress, so maxAddress itself is never padded.
            for (short address = minAddress; address < maxAddress; address++)
            {
                if (!inputMap.Keys.Contains(address) || string.IsNullOrEmpty(inputMap[address]))
                {
                    Log.Info(string.Format("LoadConfiguration :: Address {0} is missing", address));
                    inputMap.Add(address, "00000");
                    missingRegisterInFile = true;
                }
            }

            checkinfo = true;
            return inputMap;
        }

        /// <summary>
        /// Converts decimal text to a 16-bit value and returns its two bytes high byte first on a
        /// little-endian machine, the order Modbus uses for registers. Example: "258" is 0x0102;
        /// BitConverter gives {0x02, 0x01}, reversed to {0x01, 0x02}. Empty text gives null, which
        /// ReadDataFromRegisterMap treats as a missing register.
        /// </summary>
        private byte[] GetBytes(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            byte[] values = null;
            // Convert.ToUInt16 throws for negative, non-numeric or above-65535 text, and callers
            // turn that into a failed import.
            values = BitConverter.GetBytes(Convert.ToUInt16(value));
            Array.Reverse(values);

            return values;
        }

        /// <summary>
        /// Returns every non-blank line untrimmed. The first non-blank line also sets the separator
        /// and must pass CheckForValidData; if it fails, checkInfo is false and an empty list is
        /// returned. A read error, including an exception from CheckForValidData, is logged and
        /// yields null with checkInfo left true.
        /// </summary>
        private List<string> ReadLinesFromFile(string filePath, out bool checkInfo)
        {
            List<string> readLines = new List<string>();
            // _FirstLine is reset for each file so that only the first non-blank line of this file
            // is checked.
            _FirstLine = checkInfo = true;
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    while (reader.Peek() >= 0)
                    {
                        string readLine = reader.ReadLine();
                        // Lines that are empty or only whitespace are skipped and never count as
                        // the first line.
                        if (!string.IsNullOrEmpty(readLine.Trim()))
                        {
                            if (_FirstLine && !CheckForValidData(readLine))
                            {
                                checkInfo = false;
                                return readLines;
                            }
                            readLines.Add(readLine);
                            Thread.Sleep(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" +
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, "Exception occurred while reading the file", ex);
                return null;
            }
            return readLines;
        }

        /// <summary>
        /// Clears _FirstLine, picks the separator from this line, and accepts the line only when
        /// its first two cells are entirely letters and digits. Example: "100,2500" passes, but
        /// "100, 2500" fails because its second cell starts with a space. A header such as
        /// "Address,Value" passes here and is dropped later because it is not numeric. A
        /// single-cell line makes cells[1] throw.
        /// </summary>
        private bool CheckForValidData(string readLine)
        {
            _FirstLine = false;
            GetSplictChar(readLine);
            string[] cells = readLine.Split(_SplictChar);

            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.
               Regex("^[A-Za-z0-9]+$");

            if (r.IsMatch(cells[0]) && r.IsMatch(cells[1]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A comma takes precedence over a space. A line with neither leaves _SplictChar at its
        /// previous value, which may come from an earlier import.
        /// </summary>
        private void GetSplictChar(string readLine)
        {
            if (readLine.Contains(','))
            {
                _SplictChar = ',';
                return;
            }
            if ((readLine.Contains(' ')))
            {
                _SplictChar = ' ';
                return;
            }
        }

        /// <summary>
        /// Each release lowers the reference count. At zero or below, the channel is removed from
        /// the ObjectRegistry entry kept under _Name for IChannel.
        /// </summary>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            _ReferenceCount--;

            if (_ReferenceCount <= 0)
            {
                ObjectRegistry.GetInstance().RemoveComponentInstance(_Name, typeof(IChannel));
            }
        }

        #endregion "Private Methods"

        #region IDisposable Methods

        /// <summary>
        /// Represents the method to dispose the resources
        /// </summary>
        /// <param name="isDisposable">Flag to indicate whether the object should be disposed or not</param>
        protected override void Dispose(bool isDisposable)
        {
            // Only the register table is released here. Afterwards every register read is answered
            // as invalid until WriteDataToRegisterMap creates a new table.
            if (isDisposable && _VAModbusRegisters != null)
            {
                _VAModbusRegisters.Clear();
                _VAModbusRegisters = null;
            }
        }

        #endregion IDisposable Methods
    }
}
