using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
namespace SOLRELIO.Print
{
    /// <summary>
    /// Contains methods to generate xml template based on the sourcemodel in the workset
    /// and generate a template with data and call a print API.
    /// </summary>
    public interface IDeviceReport : IDisposable
    {
        /// <summary>
        /// Initializes the source of the xml report.
        /// </summary>
        /// <param name="templatePath">Filename containing a valid xml template</param>
        /// <returns>True if initialized</returns>
        bool Initialize(string templatePath);

        /// <summary>
        /// Builds the report based on the users demand.
        /// </summary>
        /// <param name="printGroup">Print definition to be built</param>
        /// <returns></returns>
        string Build(PrintDefinition printGroup);
    }
}
