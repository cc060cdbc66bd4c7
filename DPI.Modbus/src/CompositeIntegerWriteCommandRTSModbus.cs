/*
 * Writes one composite item by read-modify-write over the Modbus registers that hold its bits.
 * Write first has GetModbusItemCollection list each register once and reads them all through the
 * data source. It then turns the client value into a byte array according to the definition's
 * DataType, reorders it for big-endian devices, and copies its bits one by one into the bit ranges
 * each BitItemDefinition names. Finally the changed registers are written back in one batch or one
 * by one. The definition lookups, the preceding read and the bit copy must run in that order,
 * because each register's new value starts from its freshly read content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// This class holds the logic to perform CompositeIntegerWriteCommand.
    /// </summary>
    public class CompositeIntegerWriteCommandRTSModbus : WriteCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeIntegerWriteCommandRTSModbus"/> class.
        /// </summary>
        public CompositeIntegerWriteCommandRTSModbus( IModbusDataSource dataSource ) : base( dataSource )
        {
        }

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">Context object containing client request information</param>
        /// <param name="itemToWrite">Item that needs to be written.</param>
        /// <param name="result">Result of the write operation</param>
        /// <param name="diagnosticInfo">Diagnostic Information</param>
        /// <returns>status of operation</returns>
        public override StatusCode Write( OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo )
        {
            // Starts as Bad, so a ConfigurationException thrown before the read returns Bad, with
            // result and diagnosticInfo replaced from the exception.
            StatusCode statusCode = StatusCode.Bad;
            result = new ItemResult( new ItemIdentifier( itemToWrite.Name ), ResultID.COM_ERROR.Code ); ;
            diagnosticInfo = new DiagnosticInfo( ResultID.COM_ERROR.Code );
            ItemValueResultCollection values = new ItemValueResultCollection();
            ModbusItemResult modbusResult = null;
            try
            {

                // The out diagnosticInfo set here is what the caller receives if the read fails
                // below, because only the write paths replace it.
                ModbusItemCollection modbusReadCollection = this.GetModbusItemCollection( itemToWrite, out values, out diagnosticInfo );
                DiagnosticInfoCollection readDiagnosticInfos = null;
                //Get the collection of ModbusItem
                ModbusItemValueResultCollection modbusValues = null;

                //Read the item's content before write
                statusCode = this._DataSource.Read( context, modbusReadCollection, out modbusValues, out readDiagnosticInfos );
                // On a failed read nothing is written and result keeps COM_ERROR, since writing
                // registers back without their current content would overwrite the bits that are
                // not being set.
                if ( !StatusCode.IsGood( statusCode ) )
                {
                    Log.Error( 
                        Thread.CurrentThread.ManagedThreadId,
						Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format( "CompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", 
                        itemToWrite.Name ) );
                    return statusCode;
                }
                
                //As we are going to write the whole item back,start thinking as if you are writing the whole item from beginning
                //Below code is just an example.
                //There are other ways to compare the changes with old value and just the write the updated bits without modifying the unchanged bits.

                CompositeIntegerCommandDefinitionRTSModbus compIntCmdDefRTSModbus = this._DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeIntegerCommandDefinitionRTSModbus;

                // The `as` cast yields null when the name maps to another definition type, so that
                // case also ends here with Bad.
                if (compIntCmdDefRTSModbus == null || compIntCmdDefRTSModbus.BitItemDefinitions == null)
                {
                    Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format( "CompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.",
                        itemToWrite.Name ) );
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }

                byte[] dataToWrite;

                if (compIntCmdDefRTSModbus.DataType.Equals("KKSNumber"))
                {
                    // Gives a 10-byte array built by GetKKSNumber from the value's text.
                    dataToWrite = GetKKSNumber(itemToWrite.Value.ToString());
                }
                else if (compIntCmdDefRTSModbus.DataType.Equals("IPString"))
                {
                    dataToWrite = GetIPString(itemToWrite.Value.ToString());
                }
                else if (compIntCmdDefRTSModbus.DataType.Equals("UTCDateTime"))
                {
                    // The value is parsed with the invariant culture, turned to UTC and counted in
                    // whole seconds from 1970-01-01, and that count is cast to int.
                    DateTime date = System.Convert.ToDateTime(itemToWrite.Value, CultureInfo.InvariantCulture);
                    int time;
                    MemoryStream ms = new MemoryStream();
                    DateTime utcDate = date.ToUniversalTime();
                    TimeSpan ts = utcDate.Subtract(new DateTime(1970, 1, 1));
                    time = (int)ts.TotalSeconds;
                    // The four bytes go most significant first, so for time 0x11223344 data is
                    // [11,22,33,44]; the swaps below turn it into [22,11,44,33], the same order
                    // the big-endian step produces, which is why that step skips UTCDateTime.
                    ms.WriteByte((byte)(time >> 24));
                    ms.WriteByte((byte)((time >> 16) & 0xFF));
                    ms.WriteByte((byte)((time >> 8) & 0xFF));
                    ms.WriteByte((byte)(time & 0xFF));
                    byte[] data = ms.ToArray();

                    dataToWrite = new byte[data.Length];
                    dataToWrite[0] = data[1];
                    dataToWrite[1] = data[0];
                    dataToWrite[2] = data[3];
                    dataToWrite[3] = data[2];
                }
                else
                {
                    if(!string.IsNullOrEmpty(compIntCmdDefRTSModbus.ParameterType) && compIntCmdDefRTSModbus.ParameterType.Equals("Float"))
                    {
                        // Scales the value and stores it back into itemToWrite.Value, so the
                        // caller's item holds the scaled number afterwards; for example 1.5 with
                        // ScalingFactor 10 becomes 15. Convert.ToInt32 on the next line then
                        // rounds a fractional result to the nearest integer.
                        itemToWrite.Value = Convert.ToDouble(Convert.ToSingle(itemToWrite.Value) * Convert.ToDouble(compIntCmdDefRTSModbus.ScalingFactor));
                    }
                    // BitConverter uses the host's byte order, so on a little-endian host
                    // 0x11223344 gives [44,33,22,11].
                    dataToWrite = BitConverter.GetBytes( Convert.ToInt32( itemToWrite.Value ) );
                }

                if( compIntCmdDefRTSModbus.IsBigEndian && ( !compIntCmdDefRTSModbus.DataType.Equals("UTCDateTime")) )
                {
                    // Reversing the whole array and then swapping each byte pair puts the words
                    // most significant first and each word's bytes low first: [44,33,22,11]
                    // becomes [11,22,33,44] and then [22,11,44,33]. The pair loop steps by two and
                    // relies on the even lengths produced above (10 or 4 bytes).
                    dataToWrite = dataToWrite.Reverse().ToArray();
                    for( int i = 0; i < dataToWrite.Length; i++, i++ )
                    {
                        Array.Reverse( dataToWrite, i, 2 );
                    }
                }

                // BitArray numbers bits from the lowest bit of byte 0 upward, so source bit 8 is
                // the lowest bit of byte 1.
                BitArray bitArray = new BitArray( dataToWrite );

                // Shared by every BitItemDefinition, so each one takes the next Size source bits
                // after the bits used by the definitions before it.
                int bitArrayIndex = 0;

                List<ModbusItemValue> modbusItemValue = new List<ModbusItemValue>();

                // The order of BitItemDefinitions decides which source bits land in which
                // register.
                foreach( BitItemDefinition bitItemDefinition in compIntCmdDefRTSModbus.BitItemDefinitions )
                {
                    //Get the ModbusItemValue if alredy added to modbusItemValue
                    ModbusCommandDefinition modbusCmdDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition( bitItemDefinition.Register );

                    // Several bit items can live in one register; reusing the already created
                    // value makes their changes build on each other instead of restarting from the
                    // read content.
                    ModbusItemValue modbusItemVal = modbusItemValue
                                                        .Where(I => I.Tag.Name == bitItemDefinition.Register)
                                                        .FirstOrDefault();
                    
                    //If not create a new ModbusItemValue and add to modbusItemValue
                    if( modbusItemVal == null )
                    {
                        modbusItemVal = new ModbusItemValue( modbusCmdDef );
                        modbusItemValue.Add( modbusItemVal );

                    //Get the modbus items from ModbusItemValueResult set its value to ModbusItemValue
                    byte[] itemValue = modbusValues
                                                .Where(RC => RC.Tag.Name == bitItemDefinition.Register)
                                                .FirstOrDefault().Value as byte[];
                       // The register's current content is loaded only on first use, from the read
                       // result with the same register name.
                       modbusItemVal.Value = this.ConvertToInteger( itemValue );
                    }

                    //Assign bits from source to modbusItemVal
                    for( int i = bitItemDefinition.Index; i - bitItemDefinition.Index < bitItemDefinition.Size; i++ )
                    {

                        // Register bits Index through Index+Size-1 are set or cleared; for example
                        // Index 4 and Size 3 change bits 4, 5 and 6 from the next three source
                        // bits.
                        int mask = 0x01 << i;
                        int gets = Convert.ToInt32(modbusItemVal.Value);
                        modbusItemVal.Value = Convert.ToBoolean( bitArray.Get( bitArrayIndex ) ) ?
                                                gets | mask : gets & ~mask;

                        bitArrayIndex++;
                    }
                }

                // Continuous registers go out in one batched write. Otherwise each register is
                // written separately, and the first failed write keeps its status and result.
                if( compIntCmdDefRTSModbus.IsContinuous )
                {
                    // The batch holds each touched register once, in the order the bit items first
                    // named them.
                    ModbusItemValueCollection modbusWriteItemValueCollection = new ModbusItemValueCollection();
                    ModbusItemResultCollection modbusWriteItemResultCollection = null;
                    DiagnosticInfoCollection writeDiagnosticInfos = null;
                    foreach ( ModbusItemValue modbusItemVal in modbusItemValue )
                    {
                        modbusWriteItemValueCollection.Add( modbusItemVal );
                    }

                    //Write the updated item's complete content by using the calculated bit array
                    statusCode = this._DataSource.Write( context, modbusWriteItemValueCollection, out modbusWriteItemResultCollection, out writeDiagnosticInfos );
                    result.StatusCode = statusCode.Code;
                    // Only the first diagnostic of the batch is returned to the caller.
                    diagnosticInfo = writeDiagnosticInfos[0];
                }
                else
                {
                    foreach (ModbusItemValue modbusItemVal in modbusItemValue)
                    {
                        //Write the updated item's complete content by using the calculated bit array
                        DiagnosticInfo writeDiagnosticInfo;
                        StatusCode writeStatus = this._DataSource.Write(context, modbusItemVal, out modbusResult, out writeDiagnosticInfo);
                        // statusCode is Good after the read, so the first write's status is taken;
                        // once one write fails, later registers are still written but no longer
                        // change statusCode, result or diagnosticInfo.
                        if (StatusCode.IsGood(statusCode))
                        {
                            statusCode = writeStatus;
                            result.StatusCode = modbusResult.StatusCode;
                            diagnosticInfo = writeDiagnosticInfo;
                        }
                    }
                }

                if( !StatusCode.IsGood( statusCode ) )
                {
                    Log.Error( 
                        Thread.CurrentThread.ManagedThreadId,
						Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format( "CompositeIntegerWriteCommand::Write: Write is failed for {0}.", 
                        itemToWrite.Name ) );
                }
            }
            catch ( ConfigurationException err )
            {
                Log.ErrorException( 
                    Thread.CurrentThread.ManagedThreadId, 
					Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception Captured:", err );

                // The caller gets the exception's own status in result, while the returned code
                // stays what statusCode held when the exception was thrown.
                result.StatusCode = err.StatusCode;
                diagnosticInfo = err.DiagnosticInfo;
            }

            return statusCode;
        }

        /// <summary>
        /// Upper-cases the text and packs up to 15 characters into 10 bytes, three characters per
        /// 16-bit word; characters past the fifteenth are ignored and missing ones count as 0.
        /// </summary>
        private byte[] GetKKSNumber( string userEntry )
        {
            //convert to ascii
            byte[] asciiValues = System.Text.Encoding.ASCII.GetBytes( userEntry.ToUpper() );
            // Zero-filled by new, so positions past the end of a shorter entry keep 0.
            byte[] tmpByteValue = new byte[15];

            //zero padding to 15bytes and convert into GDS value
            for( int i = 0; i < tmpByteValue.Length; i++ )
            {
                if( i < asciiValues.Length )
                {
                    // Characters with codes 47 to 57 map to 0 to 10, for example '0' (48) becomes
                    // 1.
                    if( asciiValues[i] >= 47 && asciiValues[i] <= 57 )
                    {
                        tmpByteValue[i] = (byte)( asciiValues[i] - 47 );
                    }
                    else if( asciiValues[i] == 32 )
                    {
                        tmpByteValue[i] = 0;
                    }
                    else
                    {
                        // Any other character has 54 subtracted, so 'A' (65) becomes 11; the
                        // result is cast to byte.
                        tmpByteValue[i] = (byte)( asciiValues[i] - 54 );
                    }
                }
            }

            //Encode the value in GDS format
            byte[] dataToWrite = new byte[10];
            int index = 0;

            for( int i = 0; i < dataToWrite.Length; i += 2 )
            {
                // Combines three values as a*37*37 + b*37 + c; for 1, 11, 0 that is 1369 + 407 + 0
                // = 1776. Five words read indexes 0 to 14, exactly the 15 padded values.
                ushort value = (ushort)( tmpByteValue[index] * 37 * 37 + tmpByteValue[index + 1] * 37 + tmpByteValue[index + 2] );
                index += 3;
                byte[] val = BitConverter.GetBytes( value );
                // Stores the word in BitConverter's byte order, low byte first on a little-endian
                // host.
                dataToWrite[i + 1] = val[1];
                dataToWrite[i] = val[0];
            }
            return dataToWrite;
        }

        /// <summary>
        /// Returns four zero bytes for a null or empty string, or when the text does not split into
        /// exactly four parts.
        /// </summary>
        private byte[] GetIPString( string ipString )
        {
            byte[] dataToWrite = new byte[4];

            if( !string.IsNullOrEmpty( ipString ) )
            {
                // Each part goes through Convert.ToByte, which throws for text that is not a
                // number from 0 to 255; the Write method catches only ConfigurationException.
                byte[] bytes = ipString.Split( '.' ).Select( s => System.Convert.ToByte( s ) ).ToArray();
                if( bytes != null && bytes.Length == 4 )
                {
                    dataToWrite[0] = bytes[1];
                    dataToWrite[1] = bytes[0];
                    dataToWrite[2] = bytes[3];
                    dataToWrite[3] = bytes[2];
                }
            }
            return dataToWrite;
        }

        /// <summary>
        /// Lists each register that the composite item's children refer to once, and reports
        /// configuration errors through values and diagnosticInfo instead of throwing.
        /// </summary>
        private ModbusItemCollection GetModbusItemCollection( ItemValue itemToRead,out ItemValueResultCollection values,out DiagnosticInfo diagnosticInfo )
        {
            ModbusItemCollection workItems = new ModbusItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            // Children are taken from GetChildren here, while Write walks BitItemDefinitions, so
            // both have to name the same registers for every read value to be found later.
            ModbusCommandDefinition compIntDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition( itemToRead.Name );
            ItemValueResult value = new ItemValueResult( new ItemIdentifier( itemToRead.Name ), ResultID.S_OK.Code );
            DiagnosticInfo diagTemp = new DiagnosticInfo( ResultID.S_OK.Code );
            value.ClientHandle = itemToRead.ClientHandle;
            value.ServerHandle = itemToRead.ServerHandle;

            //we want to combine ModbusCommofDefinition registers into a ModbusItem only once hence we are doing this
            foreach ( BitItemDefinition bitItemDefinition in compIntDef.GetChildren() )
            {
                // A failure for one child is recorded and the loop continues, so the remaining
                // registers are still listed.
                try
                {
                    //this call could throw an exception if ModbusItemDefinition not found for a BitItemDefinition
                    ModbusCommandDefinition modbusCommDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition( bitItemDefinition.Register );

                    if ( modbusCommDef != null )
                    {
                        // Items with the same Tag are added only once, so a register shared by
                        // several bit items is read a single time.
                        ModbusItem modbusItem = new ModbusItem( modbusCommDef );
                        //get the bits for each register and store it with register name as Key
                        if( workItems.Find( p => p.Tag == modbusItem.Tag ) == null )
                        {
                            workItems.Add( modbusItem );
                        }
                    }
                    else
                    {
						Log.Debug( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format( "CompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", bitItemDefinition.Register ) );
                    }
                }
                catch( ConfigurationException err )
                {
                    Log.ErrorException( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:CompositeIntegerWriteCommand", err );
                    // When several children fail, the last failure's status and diagnostic remain.
                    value.StatusCode = err.StatusCode;
                    diagTemp = err.DiagnosticInfo;
                }
            }
            values.Add( value );
            // Stays S_OK unless a ConfigurationException was caught above.
            diagnosticInfo = diagTemp;
            return workItems;
        }

        //As there is no ToInteger in C#,converting "byte[]" to int
        private int ConvertToInteger( byte[] data )
        {
            // Reads the bytes most significant first: [0x12, 0x34] gives 0x1234.
            int conv = 0;
            // After four bytes, earlier bytes are shifted out of the 32-bit int, so only the last
            // four count.
            for( int i = 0; i < data.Count(); i++ )
            {
                conv <<= 8;
                conv |= data[i];
            }
            return conv;
        }
    }
}
