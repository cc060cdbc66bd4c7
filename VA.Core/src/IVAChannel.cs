namespace PRINENOR.Core
{
    using System;
    using System.Collections.Generic;
    using SOLRELIO.Common;
    using SOLRELIO.Network;

    /// <summary>
    /// VA Channel Intrface
    /// </summary>
    public interface IVAChannel : IChannel
    {
        /// <summary>
        /// Reads and parses file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="result">if set to <c>true</c> [result].</param>
        /// <param name="missingRegisterInFile">if set to <c>true</c> [missing register in file].</param>
        /// <param name="addressValue">The address value.</param>
        /// <returns></returns>
        bool ReadAndParseFile(string filePath, out bool result, out bool missingRegisterInFile, ref Dictionary<Int16, string> addressValue);

        /// <summary>
        /// Clears the modbus registers.
        /// </summary>
        void ClearModbusRegisters();
    }//End of interface
}//End of namespace
