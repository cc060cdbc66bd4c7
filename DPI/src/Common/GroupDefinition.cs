/*
 * Declares two serializable definitions whose string auto-properties are each bound to a
 * ConfigXMLField name. One is a group with nine default PV slots; the other is a group item with
 * nine PV priority values.
 */
namespace SOLRELIO.Common
{
    using System;
    using SOLRELIO.Configuration;

    [Serializable]
    public class GroupDefinition : ElementDefinition
    {
        /// <summary>
        /// The first three slots are named DefaultPV1 to DefaultPV3, while the other six follow the
        /// Row/Column pattern. All nine are strings and stay null until assigned.
        /// </summary>
        [ConfigXMLField("defaultPV1")]
        public string DefaultPV1 { get; set; }

        [ConfigXMLField("defaultPV2")]
        public string DefaultPV2 { get; set; }

        [ConfigXMLField("defaultPV3")]
        public string DefaultPV3 { get; set; }

        [ConfigXMLField("defaultRow2Column1PV")]
        public string DefaultRow2Column1PV { get; set; }

        [ConfigXMLField("defaultRow2Column2PV")]
        public string DefaultRow2Column2PV { get; set; }

        [ConfigXMLField("defaultRow2Column3PV")]
        public string DefaultRow2Column3PV { get; set; }

        [ConfigXMLField("defaultRow3Column1PV")]
        public string DefaultRow3Column1PV { get; set; }

        [ConfigXMLField("defaultRow3Column2PV")]
        public string DefaultRow3Column2PV { get; set; }

        [ConfigXMLField("defaultRow3Column3PV")]
        public string DefaultRow3Column3PV { get; set; }

    }

    [Serializable]
    public class GroupItemDefinition : ElementDefinition
    {

        /// <summary>
        /// Priorities are stored as strings, not numbers, so this class applies no numeric or
        /// ordering check. The property names keep the same lower camel case as their field names.
        /// </summary>
        [ConfigXMLField("pv1Priority")]
        public string pv1Priority { get; set; }

        [ConfigXMLField("pv2Priority")]
        public string pv2Priority { get; set; }

        [ConfigXMLField("pv3Priority")]
        public string pv3Priority { get; set; }

        [ConfigXMLField("pv4Priority")]
        public string pv4Priority { get; set; }

        [ConfigXMLField("pv5Priority")]
        public string pv5Priority { get; set; }

        [ConfigXMLField("pv6Priority")]
        public string pv6Priority { get; set; }

        [ConfigXMLField("pv7Priority")]
        public string pv7Priority { get; set; }

        [ConfigXMLField("pv8Priority")]
        public string pv8Priority { get; set; }

        [ConfigXMLField("pv9Priority")]
        public string pv9Priority { get; set; }
    }
}
