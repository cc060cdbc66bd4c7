/*
 * Declares a method page layout whose View, Subscriptions and Mediators properties fetch child
 * elements by key, and a method widget with a default method path field.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class MethodPageDefinition : LayoutDefinition
    {        
        public ViewDefinition View
        {
            // Unlike the accessors in DeviceDefinition, these call GetElement without first
            // checking ContainsElement.
            get { return GetElement("View") as ViewDefinition; }
        }

        public SubscriptionCollctionDefinition Subscriptions
        {
            // The key here is lower-case subscriptions, unlike View and Mediators, so the child
            // must be stored under exactly this name.
            get { return GetElement("subscriptions") as SubscriptionCollctionDefinition; }
        }

        public WidgetMediatorsDefinition Mediators
        {
            get { return GetElement("Mediators") as WidgetMediatorsDefinition; }
        }
    }



    [Serializable]
    public class MethodWidgetDefinition : WidgetDefinition
    {
        [ConfigXMLField("defaultMethodPath")]
        public string DefaultMethodPath { get; set; }
    }
}
