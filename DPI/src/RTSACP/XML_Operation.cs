using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SOLRELIO.RTSACP.XML
{
    /// <summary>
    /// Reads a register map file.
    /// </summary>
    public class XML_Operation
    {
        /// <summary>
        /// Loads the register map <paramref name="fileName"/> from <paramref name="directory"/>,
        /// checked against the schema <paramref name="schemaFileName"/> of the same folder when that
        /// file is there. Returns null when the map is missing, invalid or unreadable.
        /// </summary>
        public RegisterMapping LoadDataFromXML(string directory, string fileName, string schemaFileName)
        {
            // A null directory or file name counts as empty, because Path.Combine throws on null.
            string filePath = Path.Combine(directory ?? string.Empty, fileName ?? string.Empty);
            try
            {
                if (!File.Exists(filePath))
                {
                    // A missing map is logged and gives null, the same result as an invalid one.
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Register mapping file not found: " + filePath);
                    return null;
                }

                XmlReaderSettings settings = new XmlReaderSettings();
                string schemaPath = string.IsNullOrEmpty(schemaFileName) ? null : Path.Combine(directory ?? string.Empty, schemaFileName);
                // Without the schema file the map is read without validation. A missing schema
                // does not stop the load.
                if (schemaPath != null && File.Exists(schemaPath))
                {
                    // No ValidationEventHandler is set, so a schema error throws
                    // XmlSchemaValidationException from the reader. The catch below turns it into
                    // a null result.
                    settings.Schemas.Add(null, schemaPath);
                    settings.ValidationType = ValidationType.Schema;
                }

                // The using block closes the file even when deserialization throws.
                using (XmlReader reader = XmlReader.Create(filePath, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(RegisterMapping));
                    // A document whose root element is not RegisterMapping makes Deserialize throw
                    // InvalidOperationException, which is caught below.
                    return (RegisterMapping)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                // Any error while reading is logged with the full path and gives null. Callers
                // cannot tell a bad file from a missing one by the return value.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while loading register mapping file " + filePath, ex);
                return null;
            }
        }
    }
}
