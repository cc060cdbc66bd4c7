/*
 * Builds a per-device copy of a register mapping XML by reading parameter metadata from a Modbus
 * device. ReadAndUpdateXML loads the template RegisterMapping.xml, with its schema, from the
 * Devices\RTS\RegisterMapping folder next to the assembly. If no file yet exists for the port and
 * device tag, ReadEntireModbusMap reads several register blocks in a fixed order and fills fields
 * of the loaded object, then SaveXML serializes it to port_tag_RegisterMapping.xml. The steps
 * share the data source and the loaded mapping through two fields, so ReadAndUpdateXML must set
 * them before any other method runs. GetSuperSetData reads each block with read holding registers
 * requests of at most 48 registers.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.RTSACP.XML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Dispose only drops the two references; it neither closes nor disposes the data source.
    /// </summary>
    public class RTSModbusMemoryClone : IDisposable
    {
        /// <summary>
        /// Set from the argument of ReadAndUpdateXML; it is null when that argument is not a
        /// ModbusDataSource, and then ReadRegistersInChunk sends no request.
        /// </summary>
        ModbusDataSource _RTSModbusDataSource;
        /// <summary>
        /// Template mapping loaded by Load, changed in place by each ReadAndUpdate step and then
        /// written out by SaveXML.
        /// </summary>
        RegisterMapping _XmlContentObject;

        /// <summary>
        /// Returns true when the device file already exists or was just created. It returns false
        /// when PORT or DEVICETAG is missing, the template does not load, a read step fails, saving
        /// fails, or an exception is caught here. The template is loaded before the existence
        /// check, so it loads even when the file is already there.
        /// </summary>
        public bool ReadAndUpdateXML(IModbusDataSource rtsModbusDataSource, NamedProperties connectionProperties)
        {
            _RTSModbusDataSource = rtsModbusDataSource as ModbusDataSource;
            bool isSaveSuccess = false;
            try
            {
                string FileDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (connectionProperties != null && connectionProperties.ContainsKey("PORT") && connectionProperties.ContainsKey("DEVICETAG") && Load(FileDir))
                {
                    string deviceTagName = connectionProperties["DEVICETAG"];
                    // Characters invalid in file names or paths are removed from the device tag so
                    // it can form part of the file name; on Windows, for example, "A/B" becomes
                    // "AB".
                    string allInvalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
                    for (int i = 0, n = allInvalidChars.Length; i < n; i++)
                    {
                        deviceTagName = deviceTagName.Replace(allInvalidChars[i].ToString(), "");
                    }
                    // An existing per-device file counts as success without any device traffic, so
                    // the device is read only the first time for each port and tag pair.
                    if (!System.IO.File.Exists(FileDir + @"\Devices\RTS\RegisterMapping\" + connectionProperties["PORT"] + "_" + deviceTagName + "_RegisterMapping.xml"))
                    {
                        if (ReadEntireModbusMap() && SaveXML(FileDir, deviceTagName, connectionProperties["PORT"]))
                        {
                            isSaveSuccess = true;
                        }
                    }
                    else
                    {
                        isSaveSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Read and Update information in RegisterMapping.xml file is not successful ", ex);
            }
            return isSaveSuccess;
        }

        private bool Load(string fileDirectory)
        {
            bool success = false;
            XML_Operation fileOp = new XML_Operation();
            // A null object from LoadDataFromXML is treated as a failed load, which makes
            // ReadAndUpdateXML return false.
            _XmlContentObject = fileOp.LoadDataFromXML(fileDirectory + @"\Devices\RTS\RegisterMapping\", "RegisterMapping.xml", "RegisterMappingSchema.xsd");
            if (_XmlContentObject != null)
            {
                success = true;
            }
            Thread.Sleep(100);
            return success;
        }

        private bool SaveXML(string fileDirectory, string deviceTagName, string portName)
        {
            bool success = false;
            if (_XmlContentObject != null)
            {
                XmlSerializer ser = new XmlSerializer(typeof(RegisterMapping));
                // FileMode.Create replaces any file of the same name; the path is built the same
                // way as the one checked in ReadAndUpdateXML, so a later call finds it.
                using (System.IO.FileStream writer = new System.IO.FileStream(fileDirectory + @"\Devices\RTS\RegisterMapping\" + portName + "_" + deviceTagName + "_" + "RegisterMapping.xml", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    ser.Serialize(writer, _XmlContentObject);
                    writer.Close();
                    success = true;
                    Thread.Sleep(100);
                }
            }
            return success;
        }

        /// <summary>
        /// Steps run in a fixed order, each only if the previous one returned true, with 100 ms
        /// pauses between them. The order matters because the format, minimum and maximum steps
        /// compute offsets from RegisterNumber − 1002 before the function permission step adds 1000
        /// to every parameter's RegisterNumber. The category visibility step also copies
        /// IsActivated values that the option mask step sets.
        /// </summary>
        private bool ReadEntireModbusMap()
        {
            bool success = false;
            Thread.Sleep(100);
            try
            {
                if (ReadAndUpdateFormatUnit())
                {
                    Thread.Sleep(100);
                    if (ReadAndUpdateMinimum())
                    {
                        Thread.Sleep(100);
                        if (ReadAndUpdateMaximum())
                        {
                            Thread.Sleep(100);
                            if (ReadAndUpdateFunctionPermission())
                            {
                                Thread.Sleep(100);
                                if (ReadAndUpdateOptionMask())
                                {
                                    Thread.Sleep(100);
                                    if (ReadAndUpdateParameterCategoryVisibility())
                                    {
                                        Thread.Sleep(100);
                                        if (ReadAndUpdateCommandPermission())
                                        {
                                            // Success also needs the mapping object to still be
                                            // loaded after all steps.
                                            if (_XmlContentObject != null)
                                            {
                                                success = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Reading and updating entire modbus map into XML object is not successful ", ex);
            }
            return success;
        }

        private bool ReadAndUpdateFormatUnit()
        {
            bool success = false;
            if (_XmlContentObject != null)
            {
                int index = 0;
                // Registers 5002 to 5511 make 510 registers, or 1020 bytes. A parameter's offset
                // is (RegisterNumber − 1002) × 2, so RegisterNumber 1010 gives index 16, with the
                // format code in byte 16 and the unit code in byte 17.
                int startReg = 5002;
                int endReg = 5511;

                byte[] superDataSet = GetSuperSetData(superSetStartAddress: startReg, superSetEndAddress: endReg);

                if (superDataSet != null)
                {
                    foreach (RegisterMappingParameter singleParam in _XmlContentObject.Parameters)
                    {
                        index = (singleParam.RegisterNumber - 1002) * 2;
                        // Parameters whose offset falls past the block are only logged and keep
                        // their template values.
                        if (index + 1 < superDataSet.Length)
                        {
                            SetFormatString(superDataSet[index], singleParam);
                            SetUnitString(superDataSet[index + 1], singleParam);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "superDataSet.Length: " + superDataSet.Length + ", index: " + index);
                        }
                    }
                }
                // True is returned even when the block read gave null, in which case no parameter
                // was updated.
                success = true;
            }
            return success;
        }

        private void SetUnitString(byte unitByte, RegisterMappingParameter singleParam)
        {
            // The first unit whose Value equals the byte sets the description; if none matches,
            // Unit keeps its template value.
            foreach (RegisterMappingUnit unitValue in _XmlContentObject.Units)
            {
                if (unitValue.Value == unitByte)
                {
                    singleParam.Unit = unitValue.Description;
                    break;
                }
            }
        }

        private void SetFormatString(byte formatByte, RegisterMappingParameter singleParam)
        {
            // The first matching format copies its data type, signedness, formatter and scaling
            // fields into the parameter; with no match, those fields stay unchanged.
            foreach (RegisterMappingFormat formatValue in _XmlContentObject.Formats)
            {
                if (formatValue.Value == formatByte)
                {
                    singleParam.DataType = formatValue.DataType;
                    singleParam.IsValueSigned = formatValue.IsValueSigned;
                    singleParam.FormatString = formatValue.FormatString;
                    singleParam.Formatter = formatValue.Formatter;
                    singleParam.IncrementBy = formatValue.IncrementBy;
                    singleParam.ScalingFactor = formatValue.ScalingFactor;
                    break;
                }
            }
        }

        private bool ReadAndUpdateMinimum()
        {
            bool outcome = false;
            if (_XmlContentObject != null)
            {
                int index = 0;
                // The minimum block covers registers 3002 to 3511 and uses the same offset rule as
                // the format block: (RegisterNumber − 1002) × 2.
                int startReg = 3002;
                int endReg = 3511;

                byte[] superDataSet = GetSuperSetData(superSetStartAddress: startReg, superSetEndAddress: endReg);

                if (superDataSet != null)
                {
                    foreach (RegisterMappingParameter singleParam in _XmlContentObject.Parameters)
                    {
                        try
                        {
                            index = (singleParam.RegisterNumber - 1002) * 2;
                            if(index + 1 < superDataSet.Length)
                            {
                                // Copies Length bytes from the parameter's offset. The guard
                                // checks only two bytes, so a value running past the block makes
                                // Array.Copy throw, and that is handled by the catch below.
                                byte[] readValue = new byte[singleParam.Length];
                                Array.Copy(superDataSet, index, readValue, 0, singleParam.Length);
                                string formatedValue = "0";
                                if (singleParam.Formatter.Equals("KKSCompactString"))
                                {
                                    // Reads the first two bytes in the machine's byte order and
                                    // divides by ScalingFactor.
                                    var floatVal = BitConverter.ToInt16(readValue, 0) / singleParam.ScalingFactor;
                                    singleParam.MinValue = floatVal.ToString();
                                }
                                else if (singleParam.DataType.Equals("IPString"))
                                {
                                    singleParam.MinValue = string.Join<byte>(".", readValue);
                                }
                                else
                                {
                                    if (singleParam.Length == 4)
                                    {
                                        // The four bytes are reversed so BitConverter reads the
                                        // big-endian register value; bytes 00 00 01 2C give 300,
                                        // and with ScalingFactor 10 the stored value is "30".
                                        byte[] value = new byte[4];
                                        if (readValue != null && readValue.Length == 4)
                                        {
                                            value[0] = readValue[3];
                                            value[1] = readValue[2];
                                            value[2] = readValue[1];
                                            value[3] = readValue[0];
                                        }
                                        if (singleParam.IsValueSigned)
                                        {
                                            formatedValue = (BitConverter.ToInt32(value, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                        else
                                        {
                                            formatedValue = ((float)BitConverter.ToUInt32(value, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                    }
                                    else if (singleParam.Length == 2)
                                    {
                                        // Two-byte values are reversed only on little-endian
                                        // hosts; bytes 01 F4 give 500, or "50" with ScalingFactor
                                        // 10.
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            Array.Reverse(readValue);
                                        }
                                        if (singleParam.IsValueSigned)
                                        {
                                            formatedValue = (BitConverter.ToInt16(readValue, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                        else
                                        {
                                            formatedValue = (BitConverter.ToUInt16(readValue, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                    }
                                    // Lengths other than 2 and 4 leave formatedValue as "0".
                                    singleParam.MinValue = formatedValue;
                                }
                            }
                            else
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "superDataSet.Length: " + superDataSet.Length + ", index: " + index);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "ReadAndUpdateMinimum not working for parameter: " + singleParam.Name, ex);
                            // One failing parameter ends the step with false. Parameters already
                            // processed keep their new values, and ReadEntireModbusMap stops its
                            // chain.
                            return outcome;
                        }
                    }
                    outcome = true;
                }
            }
            return outcome;
        }

        private bool ReadAndUpdateMaximum()
        {
            bool outcome = false;
            if (_XmlContentObject != null)
            {
                int index = 0;
                // The maximum block covers registers 4002 to 4511 and is decoded exactly like the
                // minimum block, but it fills MaxValue.
                int startReg = 4002;
                int endReg = 4511;

                byte[] superDataSet = GetSuperSetData(superSetStartAddress: startReg, superSetEndAddress: endReg);
                if (superDataSet != null)
                {
                    foreach (RegisterMappingParameter singleParam in _XmlContentObject.Parameters)
                    {
                        try
                        {
                            index = (singleParam.RegisterNumber - 1002) * 2;
                            if (index + 1 < superDataSet.Length)
                            {
                                byte[] readValue = new byte[singleParam.Length];
                                Array.Copy(superDataSet, index, readValue, 0, singleParam.Length);
                                string formatedValue = "0";
                                if (singleParam.Formatter.Equals("KKSCompactString"))
                                {
                                    var floatVal = BitConverter.ToInt16(readValue, 0) / singleParam.ScalingFactor;
                                    singleParam.MaxValue = floatVal.ToString();
                                }
                                else if (singleParam.DataType.Equals("IPString"))
                                {
                                    singleParam.MaxValue = string.Join<byte>(".", readValue);
                                }
                                else
                                {
                                    if (singleParam.Length == 4)
                                    {
                                        byte[] value = new byte[4];
                                        if (readValue != null && readValue.Length == 4)
                                        {
                                            value[0] = readValue[3];
                                            value[1] = readValue[2];
                                            value[2] = readValue[1];
                                            value[3] = readValue[0];
                                        }
                                        if (singleParam.IsValueSigned)
                                        {
                                            formatedValue = (BitConverter.ToInt32(value, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                        else
                                        {
                                            formatedValue = ((float)BitConverter.ToUInt32(value, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                    }
                                    else if (singleParam.Length == 2)
                                    {
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            Array.Reverse(readValue);
                                        }
                                        if (singleParam.IsValueSigned)
                                        {
                                            formatedValue = (BitConverter.ToInt16(readValue, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                        else
                                        {
                                            formatedValue = (BitConverter.ToUInt16(readValue, 0) / singleParam.ScalingFactor).ToString();
                                        }
                                    }
                                    singleParam.MaxValue = formatedValue.ToString();
                                }
                            }
                            else
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "SuperDataSet.Length: " + superDataSet.Length + ", index: " + index);
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "ReadAndUpdateMaximum not working for parameter: " + singleParam.Name, ex);
                            return outcome;
                        }
                    }
                    outcome = true;
                }
            }
            return outcome;
        }

        private bool ReadAndUpdateFunctionPermission()
        {
            bool outcome = false;
            if (_XmlContentObject != null)
            {
                int index = 0;
                // The function permission block covers registers 6002 to 6511 and uses the same
                // (RegisterNumber − 1002) × 2 offset.
                int startReg = 6002;
                int endReg = 6511;

                byte[] superDataSet = GetSuperSetData(superSetStartAddress: startReg, superSetEndAddress: endReg);

                if (superDataSet != null)
                {
                    foreach (RegisterMappingParameter singleParam in _XmlContentObject.Parameters)
                    {
                        try
                        {
                            index = (singleParam.RegisterNumber - 1002) * 2;
                            if (index + 1 < superDataSet.Length)
                            {
                                // RegisterNumber is raised by 1000 only after the offset is
                                // computed, and that raised number is what SaveXML writes.
                                singleParam.RegisterNumber = Convert.ToUInt16(singleParam.RegisterNumber + 1000);
                                // Only the second byte of each register (index + 1) is used. Bits
                                // 4–6 give the read level, bits 0–2 the write level and bit 3 the
                                // smart code flag, so 0x5B gives read 5, write 3 and flag true.
                                int valueFirstByte = Convert.ToInt16(superDataSet[index + 1]);

                                singleParam.ReadUserLevel = (byte)((valueFirstByte >> 4) & 0x07);
                                singleParam.WriteUserLevel = (byte)(valueFirstByte & 0x07);
                                singleParam.IsSmartCodeApplicable = Convert.ToBoolean((valueFirstByte >> 3) & 0x01);
                            }
                            else
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "superDataSet.Length: " + superDataSet.Length + ", index: " + index);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "ReadAndUpdateFunctionPermission not working for parameter: " + singleParam.Name, ex);
                            return outcome;
                        }
                    }
                    outcome = true;
                }
            }
            return outcome;
        }

        private bool ReadAndUpdateParameterMask()
        {
            bool outcome = false;
            if (_XmlContentObject != null)
            {
                int index = 0;
                int startReg = 8000;
                int endReg = 8014;

                byte[] superDataSet = GetSuperSetData(superSetStartAddress: startReg, superSetEndAddress: endReg);

                if (superDataSet != null)
                {
                    foreach (RegisterMappingParameter singleParam in _XmlContentObject.Parameters)
                    {
                        singleParam.UpdateMask = ((superDataSet[index] << 8) | superDataSet[index + 1]).ToString();
                        index = index + singleParam.Length;
                    }
                    outcome = true;
                }
            }
            return outcome;
        }

        private bool ReadAndUpdateOptionMask()
        {
            bool outcome = false;
            if (_XmlContentObject != null)
            {
                // The option block covers registers 8000 to 8014, which is 15 registers, or 30
                // bytes, read in one chunk.
                int firstAddress = 8000;
                int lastAddress = 8014;

                byte[] response = GetSuperSetData(firstAddress, lastAddress);

                if (response != null && response.Length > 0)
                {
                    int index = 0;
                    foreach (RegisterMappingFeature singleParam in _XmlContentObject.OptionMask)
                    {
                        singleParam.RegisterNumber = Convert.ToUInt16(singleParam.RegisterNumber + 1000);
                        // Each feature's RegisterNumber is raised by 1000 before it is offset from
                        // 8000; a stored 7003 becomes 8003, which gives index 6 and reads its flag
                        // from byte 7.
                        index = (singleParam.RegisterNumber - firstAddress) * 2;
                        if (index + 1 < response.Length)
                        {
                            // Any nonzero second byte marks the feature as active.
                            singleParam.IsActivated = Convert.ToBoolean(response[index + 1]);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "response.Length: " + response.Length + ", index: " + index);
                        }
                    }
                    outcome = true;
                }
            }
            return outcome;
        }

        private bool ReadAndUpdateParameterCategoryVisibility()
        {
            bool success = false;
            if (_XmlContentObject != null)
            {
                int index = 0;
                // The category block covers registers 9001 to 9053; as with the option mask,
                // RegisterNumber is raised by 1000 first and then offset from 9001.
                int firstAddress = 9001;
                int lastAddress = 9053;

                byte[] responseSet1 = GetSuperSetData(firstAddress, lastAddress);

                if (responseSet1 != null && responseSet1.Length > 0)
                {
                    foreach (RegisterMappingParameterCategory parameter in _XmlContentObject.ParameterCategories)
                    {
                        parameter.RegisterNumber = Convert.ToUInt16(parameter.RegisterNumber + 1000);
                        index = (parameter.RegisterNumber - firstAddress) * 2;

                        if (index + 1 < responseSet1.Length)
                        {
                            int value = Convert.ToInt32(responseSet1[index + 1]);
                            // Bits 0–2 of the register's second byte give parameter visibility and
                            // bits 4–6 give category visibility, so 0x31 gives 1 and 3.
                            parameter.ParametersVisibility = (byte)(value & 0x07);
                            parameter.CategoryVisibility = (byte)((value >> 4) & 0x07);
                            // A category tied to an option mask feature takes IsActivated from the
                            // first feature with that name, set earlier by
                            // ReadAndUpdateOptionMask; when no feature matches, FirstOrDefault
                            // gives false.
                            if (!parameter.OptionMaskReference.Equals("Default"))
                            {
                                parameter.IsActivated = _XmlContentObject.OptionMask.Where(x => x.Name.Equals(parameter.OptionMaskReference)).Select(x => x.IsActivated).FirstOrDefault();
                            }
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "responseSet1.Length: " + responseSet1.Length + ", index: " + index);
                        }
                    }
                    success = true;
                }
            }
            return success;
        }

        private bool ReadAndUpdateCommandPermission()
        {
            bool outcome = false;
            if (_XmlContentObject != null)
            {
                // The command block covers registers 9500 to 9536; each command's RegisterNumber
                // is raised by 1000 before it is offset from 9500.
                int firstAddress = 9500;
                int lastAddress = 9536;

                byte[] response = GetSuperSetData(firstAddress, lastAddress);

                if (response != null && response.Length > 0)
                {
                    int index = 0;
                    foreach (RegisterMappingCommand singleParam in _XmlContentObject.Commands)
                    {
                        singleParam.RegisterNumber = Convert.ToUInt16(singleParam.RegisterNumber + 1000);
                        index = (singleParam.RegisterNumber - firstAddress) * 2;
                        if (index + 1 < response.Length)
                        {                            
                            // Only bits 0–2 of the register's second byte are kept as the write
                            // level, so 0x0E gives 6.
                            singleParam.WriteUserLevel = (byte)(response[index + 1] & 0x07);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "response.Length: " + response.Length + ", index: " + index);
                        }

                    }
                    outcome = true;
                }
            }
            return outcome;
        }

        private byte[] GetSuperSetData(int superSetStartAddress, int superSetEndAddress)
        {
            // The buffer holds the whole inclusive range at two bytes per register, so 5002 to
            // 5511 needs 1020 bytes. A range whose start equals its end skips the loop and returns
            // this zeroed two-byte buffer.
            byte[] bytes = new byte[(superSetEndAddress - superSetStartAddress + 1) * 2];

            int arrayOffset = 0; // offset to represent the number of bytes already read in the response. 

            // Each pass asks for 48 registers while more than 48 remain past the start, and
            // otherwise for the rest of the range. For 5002 to 5511 that is ten chunks of 48 from
            // 5002 through 5481, then 30 registers from 5482 through 5511.
            while (superSetStartAddress < superSetEndAddress) // Here we loop because we cannot read more than 48 registers at a time
            {
                int readPerChunk = 0;
                if ((superSetEndAddress - superSetStartAddress) > 48)
                {
                    readPerChunk = 48;
                }
                else
                {
                    readPerChunk = (superSetEndAddress - superSetStartAddress) + 1;
                }
                ModbusFrame responseFrame = ReadRegistersInChunk(superSetStartAddress, readPerChunk);
                if (responseFrame != null && responseFrame.Data != null)
                {
                    // Each chunk is copied at twice the number of registers already read; a
                    // missing response for any chunk drops everything read so far and returns
                    // null.
                    responseFrame.Data.CopyTo(bytes, arrayOffset * 2);
                }
                else
                {
                    return null;
                }
                arrayOffset += readPerChunk;
                superSetStartAddress += readPerChunk;
            }
            return bytes;
        }

        private ModbusFrame ReadRegistersInChunk(int StartAddress, int RegisterChunksToRead)
        {
            ModbusFrame response = null;
            try
            {
                DiagnosticInfo diagnosticInfo = null;
                // A request is sent only when the data source has a parsable ADDRESS property.
                // Otherwise response stays null, which GetSuperSetData treats as a failed read.
                int address = 1;
                if (_RTSModbusDataSource != null && _RTSModbusDataSource.ConnectionProperties.ContainsKey("ADDRESS") && int.TryParse(_RTSModbusDataSource.ConnectionProperties["ADDRESS"], out address))
                {
                    ModbusFrame requestFrame = BuildFrame(address, StartAddress, RegisterChunksToRead);
                    // A status that is not good gives null; a good status returns the frame that
                    // Read filled in.
                    if (_RTSModbusDataSource != null && !StatusCode.IsGood(_RTSModbusDataSource.Read(new SOLRELIO.Common.OperationContext(), requestFrame, out response, out diagnosticInfo)))
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised while reading registers from start address." + StartAddress + " Number of registers to read-" + RegisterChunksToRead, ex);
                return null;
            }
            return response;
        }

        private ModbusFrame BuildFrame(int address, int startRegister, int noOfRegisters)
        {
            ModbusFrame request = new ModbusFrame();
            // The slave address and start register are cast to byte and short, so only their low 8
            // and 16 bits reach the frame.
            request.SlaveAddress = (byte)address;
            request.FunctionCode = ModbusFunctionCode.ReadHoldingRegisters;
            request.Address = (short)(startRegister & 0xffff);
            // The register count is added to the Quantity the new frame starts with.
            request.Quantity = (short)(request.Quantity + (short)noOfRegisters);
            return request;
        }

        public void Dispose()
        {
            if (_XmlContentObject != null)
            {
                _XmlContentObject = null;
            }
            if (_RTSModbusDataSource != null)
            {
                _RTSModbusDataSource = null;
            }
        }
    }
}
