#region Using Statements

using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using System.Text;


using System.IO;

#endregion
namespace SOLRELIO.Util
{
    public class Serializer<T>
        where T : class
    {
        /// <summary>
        /// Method to serialize the source data object to XML string.
        /// </summary>
        /// <param name="objectToSerialize">source data object of type T.</param>
        /// <returns>Returns XML string.</returns>
        public static string SerializeObject(T objectToSerialize)
        {
            try
            {
                string xmlString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(T));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, objectToSerialize);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                xmlString = UTF8Encoding.UTF8.GetString(memoryStream.ToArray());

                return xmlString;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Initializes the data object of type T with the properties of given XML string.
        /// </summary>
        /// <param name="pXmlizedString">XML string used to intialize the data object properties.</param>
        /// <returns>Returns data object of type T.</returns>
        public static T DeserializeObject(string pXmlizedString)
        {
            // Only null is rejected here; an empty string fails inside Deserialize.
            Guard.ArgumentNotNull(pXmlizedString, "pXmlizedString");

            XmlSerializer xs = new XmlSerializer(typeof(T));
            MemoryStream memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(pXmlizedString));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            return (T)xs.Deserialize(memoryStream);
        }

        /// <summary>
        /// Serializes an object
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <returns>The serialized object in string representation</returns>
        public static string Serialize(T objectToSerialize)
        {
            string serializedData = string.Empty;

            try
            {
                if (objectToSerialize == null)
                {
                    return serializedData;
                }

                // Default is to not omit the xml declaration header
                XmlWriterSettings writerSettings = new XmlWriterSettings() { Encoding = new UnicodeEncoding(false, false), Indent = false, CheckCharacters = false, OmitXmlDeclaration = false };

                using (StringWriter sw = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(sw, writerSettings))
                    {
                        // Uses the runtime type, so a derived instance serializes with its own
                        // members, not just those of T.
                        XmlSerializer serializer = new XmlSerializer(objectToSerialize.GetType());
                        serializer.Serialize(writer, objectToSerialize);
                        serializedData = sw.ToString();
                        writer.Close();
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return serializedData;
        }

        /// <summary>
        /// Deserializes a string into an object
        /// </summary>
        /// <param name="serializedData">The string representation of the object</param>
        /// <returns>The deserialized object</returns>
        public static T Deserialize(string serializedData)
        {
            T result = default(T);
            if (string.IsNullOrEmpty(serializedData))
            {
                return result;
            }

            try
            {
                // A few packets sent to us are particularly long, causing
                // a XmlReader.Create error (characters have not been checked.)
                XmlReaderSettings settings = new XmlReaderSettings() { CheckCharacters = false };
                using (XmlReader reader = XmlReader.Create(new StringReader(serializedData), settings))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(T));
                    object deserializedData = deserializer.Deserialize(reader);
                    if (deserializedData != null)
                    {
                        result = deserializedData as T;
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return result;
        }
    }
}
