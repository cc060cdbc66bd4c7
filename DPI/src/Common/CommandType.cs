namespace SOLRELIO.Common
{
    /// <summary>
    /// It specifies the types of command
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Specifies that the command is for reading data from Adapter
        /// </summary>
        Read,
        /// <summary>
        /// Specifies that the command is for writing data to Adapter
        /// </summary>
        Write
    }
}
