/*
 * Declares serializable subscription definitions. They are a collection with a publishing cycle
 * string, a subscription with interval, priority, name, update-once, includeIf and isDORTATRO
 * fields, and an item with only an includeIf field.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class SubscriptionCollctionDefinition : ElementDefinition
    {
        [ConfigXMLField("publishingCycle")]
        public string PublishingCycle { get; set; }
    }

    [Serializable]
    public class SubscriptionDefinition : ElementDefinition
    {
        /// <summary>
        /// PublishingInterval and Priority stay 0 until assigned, and UpdateOnce and IsDORTATRO
        /// stay false. This class applies no range checks to any of them.
        /// </summary>
        [ConfigXMLField("publishingInterval")]
        public int PublishingInterval { get; set; }

        [ConfigXMLField("updateOnce")]
        public bool UpdateOnce { get; set; }

        [ConfigXMLField("priority")]
        public int Priority { get; set; }

        [ConfigXMLField("publishingName")]
        public string PublishingName { get; set; }

        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }

        [ConfigXMLField("isDORTATRO")]
        public bool IsDORTATRO { get; set; }
    }

    [Serializable]
    public class SubscribeItemDefination : ElementDefinition
    {
        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }
    }
}
