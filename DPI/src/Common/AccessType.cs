namespace SOLRELIO.Common
{
    /// <summary>
    /// Represents Access Types: Read, Write, ReadWrite
    /// </summary>
    public enum AccessType
    {
        /// <summary>
        /// If property is readable
        /// </summary>
        Read = 0x00,
        /// <summary>
        /// If property is writable
        /// </summary>
        Write = 0x01,
        /// <summary>
        /// If property is readable and writable
        /// </summary>
        ReadWrite = 0x02,
        /// <summary>
        /// Read straight from the device instead of a cached value (OPC reads through AMS)
        /// </summary>
        ByDevice = 0x03
    } 
}
