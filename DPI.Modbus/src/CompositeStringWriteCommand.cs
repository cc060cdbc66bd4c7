/*
 * Writes a string to a composite item whose characters are spread over the bytes of one or more
 * Modbus registers. Write first reads the current contents of every register the item's children
 * refer to, using the list built by GetModbusItemCollection. It then walks the children in order,
 * copies each slice of the string into its register's bytes, and passes the bytes through
 * GetHostValue with the item's converter. A register shared by consecutive children is built up
 * across iterations, so child order matters. The registers are then written in one call when the
 * definition is continuous, and one call per register otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Inherited from WriteCommand to prepare responseCompositeStringWriteCommand
    /// </summary>
    public class CompositeStringWriteCommand : WriteCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeStringWriteCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public CompositeStringWriteCommand( IModbusDataSource dataSource )
            : base( dataSource )
        {
        }

        /// <summary>
        /// Writes Composite string items to the server.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The items to write.</param>
        /// <param name="result">Result of the item</param>
        /// <param name="diagnosticInfo">Result of the diagnostic information</param>
        /// <returns></returns>
        public override StatusCode Write( OperationContext context,
            ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Every output starts as Bad, so any early return reports failure unless a later step
            // overwrites it.
            StatusCode returnValue = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.Bad.Code);
            diagnosticInfo = new DiagnosticInfo(StatusCode.Bad.Code);

            ItemValueResultCollection values = new ItemValueResultCollection();
            ModbusItemResult itemResult = null;
            try
            {
                // The diagnosticInfo set here is replaced later by the diagnostics from the write
                // calls.
                ModbusItemCollection modbusItemCollection = GetModbusItemCollection(itemToWrite, out values, out diagnosticInfo);

                DiagnosticInfoCollection diagnosticInfoCollection = null;
                ModbusItemValueResultCollection itemValues;

                //read existing modbus value before writing any data.
                returnValue = _DataSource.Read(context, modbusItemCollection, out itemValues, out diagnosticInfoCollection);

                // If the read fails, the method returns before any register is written, and result
                // keeps its Bad status.
                if (!StatusCode.IsGood(returnValue))
                {
                    Log.Error( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeStringWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return returnValue;
                }

                List<ModbusItemValue> modbusItemList = new List<ModbusItemValue>();
                string StringToWrite = Convert.ToString(itemToWrite.Value);
                int StringIndx = 0;
                int valueIndx = 0;

                // This is used only on the BCDDate/BCDTime path. It starts at length minus 4 and
                // grows by 4 per child, so the second child is the one that sees it equal to the
                // string length.
                int maxValueIndex = StringToWrite.Length - 4;
                CompositeStringCommandDefinition commandDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeStringCommandDefinition;
                // A missing composite definition or a missing children list ends the write as Bad
                // without touching the device.
                if (commandDef == null || commandDef != null && commandDef.Children == null)
                {
                    Log.Error( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeStringWriteCommand::Write: ModbusCompositeStringDataItemDefinition is not defined for {0}.", itemToWrite.Name));
                    returnValue = StatusCode.Bad;
                    return returnValue;
                }

                #region parse String
                // This holds the raw bytes built for the previous child, so the next child can
                // merge into them when both share a register.
                byte[] value = null;
                foreach (ByteItemDefinition byteDefinition in commandDef.Children)
                {

                    ModbusCommandDefinition modbusDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(byteDefinition.Register);

                    // Children that name the same register share one ModbusItemValue, so each
                    // register is written once and carries all of its bytes.
                    ModbusItemValue resutl = modbusItemList.Where(I => I.Tag.Name == byteDefinition.Register).FirstOrDefault();

                    if (resutl == null)
                    {
                        resutl = new ModbusItemValue(modbusDefinition);
                        modbusItemList.Add(resutl);

                        // StringIndx points into the read results. It assumes they follow the
                        // order in which distinct registers first appear among the children, which
                        // is the order GetModbusItemCollection adds them.
                        byte[] byteArray = itemValues[StringIndx].Value as byte[];
                        if (byteArray != null)
                        {
                             // The read bytes are stored reversed. GetHostValue reverses them
                             // again before converting.
                             resutl.Value = byteArray.Reverse().ToArray();
                        }
                        value = null;
                    }
                    else
                    {
                        // This undoes the increment at the end of the loop, so StringIndx stays on
                        // the same read result while consecutive children share a register.
                        StringIndx--;
                        //In case of KKS commands, bytes from multiple bits will be written together.
                        byte[] byteArray = value as byte[];
                        // The shared register's value is replaced with the previous child's raw
                        // bytes, not its converted value, so this child's byte is merged into
                        // them.
                        if (byteArray != null)
                        {
                            resutl.Value = byteArray.ToArray();
                        }
                    }

                    byte[] valueToUpdate = null;
                    if (commandDef.DataType.Equals("BCDDate") || commandDef.DataType.Equals("BCDTime"))
                    {
                        // For a date or time, the first child takes everything except the last 5
                        // characters. For example, "12/31/24" (length 8) gives "12/".
                        string dtString = StringToWrite.Substring(0, StringToWrite.Length - 4 - 1);
                        // On the second child, maxValueIndex has reached the length, so this child
                        // takes the last 5 characters instead. In the "12/31/24" example that is
                        // "31/24".
                        if (maxValueIndex == StringToWrite.Length)
                            dtString = StringToWrite.Substring((StringToWrite.Length - 4) - 1, 5);

                        valueToUpdate = Encoding.UTF8.GetBytes(dtString);
                        maxValueIndex = maxValueIndex + 4;
                    }
                    else
                    {

                        if (valueIndx <= StringToWrite.Length)
                        {
                            // This takes at most byteDefinition.Length characters, capped at what
                            // remains. For "ABC" with two-byte children, the first child gets "AB"
                            // and the second gets "C".
                            int maxByteIndx = StringToWrite.Length - valueIndx >= byteDefinition.Length ? byteDefinition.Length : StringToWrite.Length - valueIndx;
                            string valueString = StringToWrite.Substring(valueIndx, maxByteIndx);
                            // An index exactly at the end yields an empty substring, which is
                            // padded to two spaces. An index past the end falls to the else branch
                            // and gets the same padding.
                            if (string.IsNullOrEmpty(valueString))
                                valueString = "  ";

                            valueToUpdate = Encoding.UTF8.GetBytes(valueString);
                        }
                        else valueToUpdate = Encoding.UTF8.GetBytes("  ");

                        if (valueToUpdate == null || valueToUpdate.Length == 0)
                            valueToUpdate = Encoding.UTF8.GetBytes("  "); 

                    }

                    value = resutl.Value as byte[];

                    if (!(commandDef.DataType.Equals("BCDDate") || commandDef.DataType.Equals("BCDTime")))
                    {
                        // A two-byte child replaces the whole register value with its encoded
                        // slice.
                        if (byteDefinition.Length == 2)
                        {
                            value = valueToUpdate as byte[];
                        }
                        else
                        {
                            if (valueToUpdate != null)
                            {
                                // A one-byte child overwrites only one byte of the register: byte
                                // 0 when Index is 0, otherwise byte 1. It keeps the byte already
                                // read or merged.
                                int ind = byteDefinition.Index == 0 ? 0 : 1;
                                value[ind] = valueToUpdate[0];
                            }
                        }
                    }
                    else
                    {
                        value = valueToUpdate;
                    }

                    // The converter named by HostToDeviceConverter turns the assembled bytes into
                    // the value that is written.
                    resutl.Value = GetHostValue(value, commandDef.HostToDeviceConverter);

                    // The position advances by characters, not by encoded byte count.
                    valueIndx += byteDefinition.Length;
                    StringIndx++;
                }
                #endregion

                // Continuous registers go out in one write call; otherwise each register is
                // written alone and the first failed call's status is what is returned.
                if (commandDef.IsContinuous)
                {
                    ModbusItemValueCollection ModbusItemValueCollection = new ModbusItemValueCollection();
                    ModbusItemResultCollection ModbusItemResultCollection = null;
                    DiagnosticInfoCollection DiagnosticInfoCollection = null;
                    foreach (ModbusItemValue mdbValue in modbusItemList)
                    {
                        ModbusItemValueCollection.Add(mdbValue);
                    }

                    // All registers go out in one call. The method's result takes the overall
                    // status, and the diagnostics come from the first entry.
                    returnValue = _DataSource.Write(context, ModbusItemValueCollection, out ModbusItemResultCollection, out DiagnosticInfoCollection);
                    result.StatusCode = (StatusCode)returnValue.Code;
                    diagnosticInfo = DiagnosticInfoCollection[0];
                }
                else
                {
                    foreach (ModbusItemValue mdbValue in modbusItemList)
                    {
                        //Using modbus write here
                        DiagnosticInfo writeDiagnosticInfo;
                        // Every register is still written after a failure; only the recorded
                        // status stops changing.
                        StatusCode writeStatus = _DataSource.Write(context, mdbValue, out itemResult, out writeDiagnosticInfo);
                        if (StatusCode.IsGood(returnValue))
                        {
                            returnValue = writeStatus;
                            result.StatusCode = (StatusCode)itemResult.StatusCode;
                            diagnosticInfo = writeDiagnosticInfo;
                        }
                    }
                }


                if (!StatusCode.IsGood(returnValue))
                {
                    Log.Error( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeStringWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
                }
            }
            catch (ConfigurationException e)
            {
                // A configuration error sets result and diagnostics from the exception, while the
                // returned status keeps its last value.
                Log.ErrorException( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:CompositeStringWriteCommand", e);
                result.StatusCode = (StatusCode)e.StatusCode;
                diagnosticInfo = e.DiagnosticInfo;
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the HostValue in the appropriate data type
        /// </summary>
        /// <param name="data">Bytes to convert</param>
        /// <param name="deviceToHostConverter">deviceToHostConverter</param>
        /// <returns>Device value converted in host type</returns>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            // The converter is looked up by name, and its output becomes the value that is
            // written.
            IDeviceToHostConverter dth = _DataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            ModbusItemValueResult modbusItem = new ModbusItemValueResult();

            if (data != null)
            {
                // The bytes are reversed before conversion, undoing the reversal applied when the
                // read bytes were stored.
                MemoryStream ms = new MemoryStream(data.Reverse().ToArray());
                dth.Convert(ms, ref modbusItem);

            }

            // With null data nothing is converted, and the value of a fresh result is returned.
            return modbusItem.Value;
        }

        /// <summary>
        /// Builds the list of registers to read, one per distinct register across the children.
        /// </summary>
        private ModbusItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            ModbusItemCollection modbusItemCollection = new ModbusItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            ModbusCommandDefinition commandDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToRead.Name);

            ItemValueResult value = new ItemValueResult(new ItemIdentifier(itemToRead.Name), StatusCode.Good.Code);
            DiagnosticInfo DiagInfo = new DiagnosticInfo(StatusCode.Good.Code);

            value.ClientHandle = itemToRead.ClientHandle;
            value.ServerHandle = itemToRead.ServerHandle;

            // Every child is cast to ByteItemDefinition.
            foreach (IConfigurationElement config in commandDef.GetChildren())
            {
                ByteItemDefinition item = (ByteItemDefinition)config;
                try
                {
                    ModbusCommandDefinition bitDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Register);

                    // A register with no definition is logged at debug level and skipped.
                    if (bitDef != null)
                    {
                        ModbusItem modbusItem = new ModbusItem(bitDef);
                        // The duplicate check compares Tag, so a register shared by several
                        // children is read once.
                        if (modbusItemCollection.Find(p => p.Tag == modbusItem.Tag) == null)
                        {
                            modbusItemCollection.Add(modbusItem);
                        }
                    }
                    else
                    {
                        Log.Debug( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeStringWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", item.Name));
                    }
                }
                catch (ConfigurationException e1)
                {
                    Log.ErrorException( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:CompositeStringWriteCommand", e1);
                    value.StatusCode = (StatusCode)e1.StatusCode;
                    DiagInfo = e1.DiagnosticInfo;
                }
            }
            values.Add(value);
            diagnosticInfo = DiagInfo;
            return modbusItemCollection;
        }

    }
}
