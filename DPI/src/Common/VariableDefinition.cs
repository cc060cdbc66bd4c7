/*
 * Declares serializable element definitions for object info, a Modbus register range and parameter
 * info. Each exposes ConfigXMLField-tagged auto-properties that hold exactly what is assigned,
 * with no validation or derived values.
 */
namespace SOLRELIO.Common
{
    using System;
    using SOLRELIO.Configuration;

    [Serializable]
    public class ObjectInfoDefinition : ElementDefinition
    {
        /// <summary>
        /// Number and Length stay 0, and IsConfigurationObject stays false, until assigned.
        /// </summary>
        [ConfigXMLField("number")]
        public int Number { get; set; }

        [ConfigXMLField("length")]
        public int Length { get; set; }

        [ConfigXMLField("subset")]
        public string Subset { get; set; }

        [ConfigXMLField("isConfigurationObject")]
        public bool IsConfigurationObject { get; set; }        
    }

    [Serializable]
    public class ModbusRegisterRangeDefinition : ElementDefinition
    {
        /// <summary>
        /// StartAddress, EndAddress and RegistersPerTransaction are independent ints that default
        /// to 0. This class does not check that the start address is at most the end address or
        /// that the per-transaction count is positive.
        /// </summary>
        [ConfigXMLField("startAddress")]
        public int StartAddress
        {
            get;
            set;
        }

        [ConfigXMLField("endAddress")]
        public int EndAddress
        {
            get;
            set;
        }

        [ConfigXMLField("registersPerTransaction")]
        public int RegistersPerTransaction
        {
            get;
            set;
        }

        [ConfigXMLField("registerType")]
        public string RegisterType
        {
            get;
            set;
        }

        /// <summary>
        /// The property is named LocationType but is bound to the location field.
        /// </summary>
        [ConfigXMLField("location")]
        public string LocationType
        {
            get;
            set;
        }

    }

    [Serializable]
    public class ParameterInfoDefinition : ElementDefinition
    {
        [ConfigXMLField("parameterName")]
        public string ParameterName
        {
            get;
            set;
        }

        [ConfigXMLField("commandName")]
        public string CommandName
        {
            get;
            set;
        }
    }
}
