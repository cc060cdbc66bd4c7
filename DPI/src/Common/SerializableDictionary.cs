/*
 * Lets XmlSerializer read and write a generic Dictionary through IXmlSerializable. Each entry is
 * an item element holding a key element and a value element. Each of these is filled by an
 * XmlSerializer for its type, created on every call. Reading accepts repeated keys and keeps the
 * last value. Write failures are logged and rethrown, while a failure reading the closing tag is
 * logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Names the root element when the dictionary itself is serialized at the top level.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructor

        public SerializableDictionary()
        { }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        { }

        #endregion

        #region Operations

        public XmlSchema GetSchema()
        {

            // Null is the accepted return for IXmlSerializable types that supply no schema.
            return (null);

        }

        public void ReadXml(XmlReader reader)
        {
            Guard.ArgumentNotNull(reader, "reader");

            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Must be captured before Read() moves off the element. An empty wrapper such as
            // <dictionary /> gives no entries and leaves the reader past it.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Loops until the wrapper's end tag. Each pass must begin at an item element, or
            // ReadStartElement throws.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
               
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Duplicate keys do not throw. Two items for key "a" holding 1 then 2 leave a = 2.
                if (this.ContainsKey(key))
                {
                    this[key] = value;
                }
                else
                {
                    this.Add(key, value);
                }
                reader.ReadEndElement();
                // Skips whitespace so the loop test sees either the next item or the closing tag.
                reader.MoveToContent();
            }
            try
            {
                // Consumes the wrapper's end tag so the caller's reader continues after the
                // dictionary.
                reader.ReadEndElement();
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem Reading XML :",e);
                
                
            }

        }

        /// <summary>
        /// Writes only the items; the caller writes the wrapper element. Example: key "a" with
        /// value 1 becomes an item whose key holds a string element containing a, and whose value
        /// holds an int element containing 1.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            Guard.ArgumentNotNull(writer, "writer");

            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            try
            {

                // Iterates a copy of the keys, and each value is fetched by its key.
                foreach (TKey key in this.Keys.ToList())
                {

                    writer.WriteStartElement("item");

                    writer.WriteStartElement("key");
                    keySerializer.Serialize(writer, key);
                    writer.WriteEndElement();

                    writer.WriteStartElement("value");
                    TValue value = this[key];
                    valueSerializer.Serialize(writer, value);
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,"Writer failed for: " + writer.ToString(),e);   
                // Rethrown after logging so the serializer sees the failure.
                throw;
            }


        }
        #endregion
    }
}
