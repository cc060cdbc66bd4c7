/*
 * Describes one device through scalar attributes on ConfigXMLField-tagged properties, plus child
 * elements that are fetched by fixed key. Each child accessor first calls ContainsElement and then
 * casts GetElement's result with as. It therefore yields null both when the child is absent and
 * when the child has another type. GetDataSource and GetReportTemplate build on those accessors to
 * look up a named entry one level deeper, and they also return null rather than throwing when
 * nothing matches.
 */
namespace SOLRELIO.Common
{
    using System;
    using SOLRELIO.Configuration;

    [Serializable]
    public class DeviceDefinition : ElementDefinition
    {
        public DeviceDefinition()
        {
            // A new definition starts in simulation mode. Any later assignment to IsSimulation
            // replaces this default.
            IsSimulation = true;
        }

        /// <summary>
        /// Get Device Type
        /// </summary>
        [ConfigXMLField("deviceType")]
        public string DeviceType { get; set; }

        [ConfigXMLField("simulation")]
        public bool IsSimulation { get; set; }

        /// <summary>
        /// Stored as integers, separate from the string Version. This class never compares
        /// MinVersion, MaxVersion and Version with one another.
        /// </summary>
        [ConfigXMLField("minVersion")]
        public int MinVersion { get; set; }

        [ConfigXMLField("maxVersion")]
        public int MaxVersion { get; set; }

        [ConfigXMLField("version")]
        public string Version { get; set; }

        [ConfigXMLField("vendorCode")]
        public string VendorCode { get; set; }

        [ConfigXMLField("deviceTypeCode")]
        public string DeviceTypeCode { get; set; }

        [ConfigXMLField("iconPath")]
        public string IconPath { get; set; }

        [ConfigXMLField("smallImagePath")]
        public string SmallImagePath { get; set; }

        [ConfigXMLField("mediumImagePath")]
        public string MediumImagePath { get; set; }

        [ConfigXMLField("imagePath")]
        public string ImagePath { get; set; }

        [ConfigXMLField("vendor")]
        public string Vendor { get; set; }

        [ConfigXMLField("busCategory")]
        public string BusCategory { get; set; }

        [ConfigXMLField("busCategoryName")]
        public string BusCategoryName { get; set; }
        
        [ConfigXMLField("deviceCode")]
        public string DeviceCode { get; set; }


        /// <summary>
        /// Looks up the child again on every access rather than caching it, so each read repeats
        /// the ContainsElement and GetElement calls.
        /// </summary>
        public DataSourcesDefinition DataSources
        {
            get
            {
                if (ContainsElement("DataSources"))
                    return GetElement("DataSources") as DataSourcesDefinition;

                return null;
            }
        }

        public DataSourceDefinition GetDataSource(string name)
        {
            // The name goes through the Guard null-or-empty check before any lookup. After that,
            // the method returns null if there is no DataSources child, if the name is missing, or
            // if the entry is not a DataSourceDefinition.
            SOLRELIO.Util.Guard.ArgumentNotNullOrEmptyString(name, "name");

            if (DataSources != null && DataSources.ContainsElement(name))
                return DataSources.GetElement(name) as DataSourceDefinition;

            return null;
        }

        public ServerDeviceDefinition SeverDeviceDefinition
        {
            get
            {
                if (ContainsElement("ServerDevice"))
                    return GetElement("ServerDevice") as ServerDeviceDefinition;

                return null;
            }
        }

        public ClientDeviceDefinition ClientDeviceDefinition
        {
            get
            {
                if (ContainsElement("ClientDevice"))
                    return GetElement("ClientDevice") as ClientDeviceDefinition;

                return null;
            }
        }

        public UIDeviceDefinition UIDeviceDefinition
        {
            get
            {
                if (ContainsElement("UIDevice"))
                    return GetElement("UIDevice") as UIDeviceDefinition;

                return null;
            }
        }

        /// <summary>
        /// The lookup key DeviceRegisterMapping differs from the property name. When changing a
        /// key, edit the string here rather than the property.
        /// </summary>
        public DeviceRegisterMappingDefinition DeviceRegistryMappingDefinition
        {
            get
            {
                if (ContainsElement("DeviceRegisterMapping"))
                    return GetElement("DeviceRegisterMapping") as DeviceRegisterMappingDefinition;

                return null;
            }
        }

        public ReportTemplatesDefinition ReportTemplates
        {
            get
            {
                if (ContainsElement("ReportTemplates"))
                    return GetElement("ReportTemplates") as ReportTemplatesDefinition;

                return null;
            }
        }

        public ReportTemplateDefinition GetReportTemplate(string name)
        {
            // Follows the same steps as GetDataSource. ReportTemplates is evaluated up to three
            // times, and each evaluation repeats its own child lookup.
            SOLRELIO.Util.Guard.ArgumentNotNullOrEmptyString(name, "name");

            if (ReportTemplates != null && ReportTemplates.ContainsElement(name))
                return ReportTemplates.GetElement(name) as ReportTemplateDefinition;

            return null;
        }
    }




}
