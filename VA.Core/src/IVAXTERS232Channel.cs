namespace PRINENOR.Core
{
    using System;
    using System.Collections.Generic;
    using SOLRELIO.Common;
    using SOLRELIO.Network;

    /// <summary>
    ///  Interface for XTE RS232
    /// </summary>
    public interface IVAXTERS232Channel : IChannel
    {
        /// <summary>
        /// Reads and parses XML file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="schemaPath">The schema path.</param>
        /// <param name="result">if set to <c>true</c> [result].</param>
        /// <param name="IsObjectsMissingInFile">if set to <c>true</c> [is objects missing in file].</param>
        /// <param name="IsThirdPartyFile">if set to <c>true</c> [is third party file].</param>
        /// <param name="ObjectValues">The object values.</param>
        /// <returns></returns>
        bool ReadAndParseXMLFile(String filePath, String schemaPath, out bool result, out bool IsObjectsMissingInFile, out bool IsThirdPartyFile, ref Dictionary<object, object> ObjectValues);

        /// <summary>
        /// Clears the XT er s232 objects.
        /// </summary>
        void clearXTERS232Objects();
    }//End of interface
}//End of namespace
