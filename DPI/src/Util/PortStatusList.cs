using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace SOLRELIO.Util
{
    public class PortStatusList : List<PortStatus>
    {
        #region Private Static

        /// <summary>
        /// Convert a byte array of UTF8 encoded characters to a Unicode string
        /// </summary>
        /// <param name="characters">UTF8 encoded characters</param>
        /// <returns>Unicode string</returns>
        private static string UTF8ByteArrayToString(byte[] characters)
        {
            Guard.ArgumentNotNull(characters, "characters");
            // GetString does not strip a byte order mark, so the U+FEFF written by the serializer
            // stays in the returned text.
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        #endregion

        #region Public Static

        /// <summary>
        /// Convert a string to XML encoded in UTF8
        /// </summary>
        /// <param name="portStatusList">Serial Port List</param>
        /// <returns>XML Encoded to UTF8 Format</returns>
        public static string ToXmlString(PortStatusList portStatusList)
        {
            // Throws on a null or empty list rather than producing an empty XML document.
            Guard.CollectionNotNullOrEmpty(portStatusList, @"portStatusList");
            // Remains null only until the try finishes. After that it always holds either XML or
            // string.Empty.
            string xmlString = null;
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(PortStatusList));
                // XmlTextWriter with Encoding.UTF8 writes a byte order mark, so the decoded string
                // starts with U+FEFF.
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, portStatusList);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                xmlString = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
                // Serialization failure yields an empty string, not null.
                xmlString = string.Empty;
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, @"Exception raised in ToXmlString", ex);
            }
            return xmlString;
        }

        /// <summary>
        /// Coverts a string to UTF8 encoded bytes
        /// </summary>
        /// <param name="pXmlString">XML String</param>
        /// <returns>UTF8 Encoded Byte Array</returns>
        private static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            // Null or empty input throws before any deserialization, so ToPortStatusList("")
            // raises ArgumentException rather than returning null.
            Guard.ArgumentNotNullOrEmptyString(pXmlString, "pXmlString");
            UTF8Encoding encoding = new UTF8Encoding();
            // GetBytes writes no preamble, so a leading U+FEFF in the text is encoded as an
            // ordinary character. The XML reader then treats those bytes as the encoding mark.
            return encoding.GetBytes(pXmlString);
        }

        /// <summary>
        /// Initializes the instance using properties of the specified string.
        /// </summary>
        /// <param name="xmlizedString">string to parse.</param>
        /// <returns>PortStatusList Populated with the string props.</returns>
        public static PortStatusList ToPortStatusList(string xmlizedString)
        {
            PortStatusList o = null;

            XmlSerializer xs = new XmlSerializer(typeof(PortStatusList));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(xmlizedString));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            // Malformed XML surfaces as InvalidOperationException from XmlSerializer. Nothing here
            // catches it, unlike ToXmlString.
            o =  (PortStatusList)xs.Deserialize(memoryStream);

            return o;

        }
        #endregion
    }
}
