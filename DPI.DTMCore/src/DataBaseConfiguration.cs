using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{ 
    /// <summary>
    /// This class gets the data available in database configuration file object Model 
    /// </summary>
    public class DataBaseConfiguration : SOLRELIO.Configuration.Configuration
    {
        /// <summary>
        /// Initializes a new instance of the DataBaseConfiguration class
        /// </summary>
        public DataBaseConfiguration()           
        {

        }

        /// <summary>
        /// Gets the file path of the specified file in a DataBaseConfiguration.xml file 
        /// </summary>
        /// <param name="name">Specifies file name to get the file path in a Database Configuration</param>
        /// <returns> string filePath </returns>
        public string GetFilePath(string name)
        {
            // Every failure path returns string.Empty, so an empty result is the only failure
            // signal callers get.
            string filePath = string.Empty;

            // File paths come from the element's value in the dtmConfigFiles section, looked up by
            // name.
            Section section = GetSection("dtmConfigFiles");
            if (section != null)
            {
                // The "as" cast makes an element of another type look the same as a missing one.
                ElementDefinition elementFile = section.GetElement(name) as ElementDefinition;
                if (elementFile != null)
                {
                    // A missing element or section yields an empty string rather than null.
                    filePath = elementFile.Value;
                }
                else
                {
                    Log.Error(string.Format("DataBaseConfiguration::GetFilePath: Couldn't get the filePath for the file {0}",name));
                }
            }
            else
            {
                // section is null on this path, so the message shows an empty name.
                Log.Error( string.Format("DataBaseConfiguration::GetFilePath: Failed to get Files from {0} Section", section));
            }

            return filePath;
        }
    }
}
