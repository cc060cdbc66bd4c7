namespace PRINENOR.Core
{
    using System;
    using System.Collections.Generic;
    using SOLRELIO.Network;

    /// <summary>
    /// Interface for ffvachannel
    /// </summary>
    public interface IFFVAChannel : IVAChannel, IChannel
    {
        /// <summary>
        /// Reads the and parses ff file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="schemaPath">The schema path.</param>
        /// <param name="isObjectsMissingInFile">if set to <c>true</c> [is objects missing in file].</param>
        /// <param name="isRegisterMissingInFile">if set to <c>true</c> [is register missing in file].</param>
        /// <param name="parameterValueMapAsInFile">The parameter value map as in file.</param>
        /// <param name="addressValueMAPAsInFile">The address value m a pas in file.</param>
        /// <returns></returns>
        bool FFReadAndParseFFFile(string filePath, string schemaPath, out bool isObjectsMissingInFile, out bool isRegisterMissingInFile, ref Dictionary<object, object> parameterValueMapAsInFile, ref Dictionary<Int16, string> addressValueMAPAsInFile);
    }
}
