using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace PRINENOR.XTERS232
{
    /// <summary>
    /// Writes the parts of the exported object map: CONFIG/HEADER (ACT, SOFTREV, EXPDATEHOUR) and,
    /// inside OBJLIST, one OBJ (ID, VALUE) per object, VALUE being the bytes as ';'-separated
    /// decimals, the layout the actuator object exports use.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Writes HEADER: the device tag (ACT), this program's version (SOFTREV) and the time of the export.
        /// </summary>
        public static void WriteHeaderTag(XmlWriter xmlWriter, IDataSource dataSource)
        {
            xmlWriter.WriteStartElement("HEADER");
            // A missing data source or identity still writes an empty ACT, so HEADER always holds
            // its three elements.
            string deviceTag = (dataSource != null && dataSource.Identity != null) ? dataSource.Identity.DeviceTag : null;
            xmlWriter.WriteElementString("ACT", deviceTag ?? string.Empty);
            // GetEntryAssembly is null when there is no managed entry point, as under some hosts.
            // This assembly's version is used then.
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            xmlWriter.WriteElementString("SOFTREV", program.GetName().Version.ToString());
            // This is local time without a zone offset. The invariant culture keeps the digits and
            // separators fixed across machines.
            xmlWriter.WriteElementString("EXPDATEHOUR", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The objects of the task definition (its ObjectInfoDefinition children), in their order.
        /// </summary>
        public static List<ObjectInfo> GetObjectList(PRINENOR.Core.ExportMapTaskDefinition taskDefinition)
        {
            // Children of other types are skipped; the rest keep their order.
            return taskDefinition.GetChildren().OfType<ObjectInfoDefinition>().Select(definition => new ObjectInfo()
            {
                Name = definition.Name,
                ObjectNumber = definition.Number,
                ObjectLength = definition.Length,
                ObjectSubset = definition.Subset,
                IsConfigurableObject = definition.IsConfigurationObject
            }).ToList();
        }

        /// <summary>
        /// Writes one OBJ with the object number and its bytes.
        /// </summary>
        public static void WriteObjectNode(XmlWriter xmlWriter, ObjectInfo objectInfo)
        {
            xmlWriter.WriteStartElement("OBJ");
            xmlWriter.WriteElementString("ID", objectInfo.ObjectNumber.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteStartElement("VALUE");
            // Missing bytes give an empty VALUE. The bytes {1, 255} become "1;255".
            xmlWriter.WriteString(string.Join(";", (objectInfo.Databytes ?? new byte[0]).Select(b => b.ToString(CultureInfo.InvariantCulture))));
            // An explicit end tag is written, so an empty VALUE appears as <VALUE></VALUE> rather
            // than <VALUE />.
            xmlWriter.WriteFullEndElement();
            xmlWriter.WriteEndElement();
        }
    }
}
