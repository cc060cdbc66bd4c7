namespace SOLRELIO.Modbus
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Command definition of an indexed item: the index is written first, then the data item
    /// (child element "DataItem") is read or written.
    /// </summary>
    public class IndexCommandDefinition : ModbusCommandDefinition
    {
        /// <summary>
        /// Gets or sets the index written before the data item is accessed.
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; }

        /// <summary>
        /// Indexed items default to the indexed read and write commands, named by string.
        /// </summary>
        public IndexCommandDefinition()
        {
            ReadCommand = "IndexedReadCommand";
            WriteCommand = "IndexedWriteCommand";
        }
    }
}
