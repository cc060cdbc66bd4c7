using System;
using System.Collections;
using System.Collections.Generic;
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
    public class CompositeIntegerWriteCommand : WriteCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeIntegerWriteCommand"/> class.
        /// </summary>
        public CompositeIntegerWriteCommand( IModbusDataSource dataSource ) : base( dataSource )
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
            // Result and diagnostics start as COM_ERROR. They are only replaced once a device
            // write has been attempted.
            StatusCode statusCode = StatusCode.Bad;
            result = new ItemResult( new ItemIdentifier( itemToWrite.Name ), ResultID.COM_ERROR.Code );
            diagnosticInfo = new DiagnosticInfo( ResultID.COM_ERROR.Code );
            ItemValueResultCollection values = new ItemValueResultCollection();
            ModbusItemResult modbusResult = null;
            try
            {
                // diagnosticInfo is replaced here by the collection's diagnostic. That diagnostic
                // is S_OK unless a child definition raised a configuration error.
                ModbusItemCollection modbusReadCollection = this.GetModbusItemCollection( itemToWrite, out values, out diagnosticInfo );
                DiagnosticInfoCollection readDiagnosticInfos = null;
                //Get the collection of ModbusItem
                ModbusItemValueResultCollection modbusValues = null;

                //Read the item's content before write
                statusCode = this._DataSource.Read( context, modbusReadCollection, out modbusValues, out readDiagnosticInfos );
                // The pre-write read supplies the bits outside the fields, which are written back
                // unchanged.
                if( !StatusCode.IsGood( statusCode ) )
                {
                    Log.Error( 
                        Thread.CurrentThread.ManagedThreadId,
						Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
						string.Format( "CompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.",  
                        itemToWrite.Name ) );
                    // The result is still COM_ERROR here, and the read's own status is returned.
                    return statusCode;
                }
                
                //As we are going to write the whole item back,start thinking as if you are writing the whole item from beginning
                //Below code is just an example.
                //There are other ways to compare the changes with old value and just the write the updated bits without modifying the unchanged bits.

                //Take item's value into a bit array
                BitArray bitArray = new BitArray( BitConverter.GetBytes( Convert.ToInt32( itemToWrite.Value ) ) );

                // Source bits are taken from bit 0 of the lowest byte upward. On a little-endian
                // host a value of 6 gives 0, 1 and 1 to the first three field bits.
                int bitArrayIndex = 0;

                List<ModbusItemValue> modbusItemValue = new List<ModbusItemValue>();

                CompositeIntegerCommandDefinition compIntCmdDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition( itemToWrite.Name ) as CompositeIntegerCommandDefinition;

                // Without child bit definitions there is nothing to map, so nothing is written.
                if( compIntCmdDef == null || ( compIntCmdDef != null && compIntCmdDef.GetChildren() == null ) )
                {
                    Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format( "CompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.",
                        itemToWrite.Name ) );
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }

                // Fields consume consecutive source bits in the order GetChildren returns them.
                // Their total size must stay within 32.
                foreach( BitItemDefinition bitItemDefinition in compIntCmdDef.GetChildren() )
                {
                    //Get the ModbusItemValue if alredy added to modbusItemValue
                    ModbusCommandDefinition modbusCmdDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition( bitItemDefinition.Register );

                    // A register shared by several fields is fetched once. Later fields build on
                    // the value already modified by earlier ones.
                    ModbusItemValue modbusItemVal = modbusItemValue.Where(I => I.Tag.Name == bitItemDefinition.Register).FirstOrDefault();

                    //If not create a new ModbusItemValue and add to modbusItemValue
                    if( modbusItemVal == null )
                    {
                        // Registers are kept in the order their first field appears, and that is
                        // also the order in which they are written.
                        modbusItemVal = new ModbusItemValue( modbusCmdDef );
                        modbusItemValue.Add( modbusItemVal );

                        //Get the modbus items from ModbusItemValueResult set its value to ModbusItemValue
                        byte[] itemValue = modbusValues.Where(RC => RC.Tag.Name == bitItemDefinition.Register).FirstOrDefault().Value as byte[];
                        
                        // The register's current value comes from the pre-write read. The lookup
                        // above assumes that read returned an entry for this register.
                        modbusItemVal.Value = this.ConvertToInteger( itemValue );
                    }

                    //Assign bits from source to modbusItemVal
                    for( int i = bitItemDefinition.Index; i - bitItemDefinition.Index < bitItemDefinition.Size; i++ )
                    {

                        // C# masks an int shift count to 5 bits, so positions at or above 32 wrap
                        // onto low bits.
                        int mask = 0x01 << i;
                        // A field with Index 4 and Size 2 changes bits 4 and 5, using masks 0x10
                        // and 0x20, and takes the next two source bits.
                        int temp = Convert.ToInt32( modbusItemVal.Value );
                        // Only the addressed bit changes. All other register bits keep the value
                        // read before the write.
                        modbusItemVal.Value = Convert.ToBoolean( bitArray.Get( bitArrayIndex ) ) ?
                                                temp | mask : temp & ~mask;

                        // This index runs across all fields. A total field size above 32 makes
                        // bitArray.Get throw ArgumentOutOfRangeException.
                        bitArrayIndex++;
                    }
                }

                // One batched write for continuous registers. Otherwise there are separate writes,
                // where the first failed write keeps its status and result.
                if( compIntCmdDef.IsContinuous )
                {
                    // All registers go into one collection, in the order their fields first
                    // appeared.
                    ModbusItemValueCollection modbusWriteItemValueCollection = new ModbusItemValueCollection();
                    ModbusItemResultCollection modbusWriteItemResultCollection = null;
                    DiagnosticInfoCollection writeDiagnosticInfos = null;
                    foreach( ModbusItemValue modbusItemVal in modbusItemValue )
                    {
                        modbusWriteItemValueCollection.Add( modbusItemVal );
                    }

                    //Write the updated item's complete content by using the calculated bit array
                    statusCode = this._DataSource.Write( context, modbusWriteItemValueCollection, out modbusWriteItemResultCollection, out writeDiagnosticInfos );
                    // The status of the whole batch becomes the item's result code.
                    result.StatusCode = statusCode.Code;
                    // Only the first diagnostic of the batch is reported.
                    diagnosticInfo = writeDiagnosticInfos[0];
                }
                else
                {
                    foreach( ModbusItemValue modbusItemVal in modbusItemValue )
                    {
                        //Write the updated item's complete content by using the calculated bit array
                        DiagnosticInfo writeDiagnosticInfo;
                        StatusCode writeStatus = this._DataSource.Write( context, modbusItemVal, out modbusResult, out writeDiagnosticInfo );
                        // statusCode still holds the good read status until a write fails.
                        // Registers after a failed write are still written, but their outcome is
                        // not reported.
                        if( StatusCode.IsGood( statusCode ) )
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
            catch( ConfigurationException err )
            {
                Log.ErrorException( 
                    Thread.CurrentThread.ManagedThreadId, 
					Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
					"Exception Captured:", err );

                // The returned status keeps whatever value statusCode had when the exception was
                // raised.
                result.StatusCode = err.StatusCode;
                diagnosticInfo = err.DiagnosticInfo;
            }

            return statusCode;
        }
        
        /// <summary>
        /// Returns one read item per distinct register. A configuration error on a child is
        /// recorded in the result, and collection goes on with the other children.
        /// </summary>
        private ModbusItemCollection GetModbusItemCollection( ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo )
        {
            ModbusItemCollection workItems = new ModbusItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            ModbusCommandDefinition compIntDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition( itemToRead.Name );
            ItemValueResult value = new ItemValueResult( new ItemIdentifier( itemToRead.Name ), ResultID.S_OK.Code );
            DiagnosticInfo diagTemp = new DiagnosticInfo( ResultID.S_OK.Code );
            value.ClientHandle = itemToRead.ClientHandle;
            value.ServerHandle = itemToRead.ServerHandle;

            //we want to combine ModbusCommofDefinition registers into a ModbusItem only once hence we are doing this
            foreach( BitItemDefinition bitItemDefinition in compIntDef.GetChildren() )
            {
                try
                {
                    //this call could throw an exception if ModbusItemDefinition not found for a BitItemDefinition
                    ModbusCommandDefinition modbusCommDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition( bitItemDefinition.Register );

                    if( modbusCommDef != null )
                    {
                        ModbusItem item = new ModbusItem( modbusCommDef );
                        //get the bits for each register and store it with register name as Key
                        if( workItems.Find( p => p.Tag == item.Tag ) == null )
                        {
                            workItems.Add( item );
                        }
                    }
                    else
                    {
						// A missing register definition is only logged. The item status stays
						// S_OK, and that register is left out of the read.
						Log.Debug( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format( "CompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", bitItemDefinition.Register ) );
                    }
                }
                catch( ConfigurationException err )
                {
                    Log.ErrorException( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:CompositeIntegerWriteCommand", err );
                    // When several children fail, the status and diagnostics of the last error are
                    // the ones kept.
                    value.StatusCode = err.StatusCode;
                    diagTemp = err.DiagnosticInfo;
                }
            }
            // values always holds exactly one result, for the composite item itself.
            values.Add( value );
            diagnosticInfo = diagTemp;
            return workItems;
        }

        //As there is no ToInteger in C#,converting "byte[]" to int
        private int ConvertToInteger( byte[] data )
        {
            int conv = 0;
            // Bytes are combined most significant first, so 12 34 gives 0x1234. With more than
            // four bytes, the earliest bytes are shifted out. Each byte is unsigned, so no sign
            // extension occurs.
            for( int i = 0; i < data.Count(); i++ )
            {
                conv <<= 8;
                conv |= data[i];
            }
            return conv;
        }

    }
}
