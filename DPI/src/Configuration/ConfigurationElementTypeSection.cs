/*
 * Reads a section of type definitions from an XML reader and builds them into a tree of elements
 * under that section. Process finds or registers the section in the shared configuration and
 * records the reader's current depth as the section's depth, which is the root level that every
 * element's depth is compared against. It then hands the reader to ProcessDataItems, which reads
 * on until the reader ends. Each accepted element has its attribute-mapped properties filled by
 * reflection and its named type loaded. It is then placed under the nearest earlier element, or
 * the section, with a smaller depth.
 */
using System;
using SOLRELIO.Util;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.Configuration
{
    public class ConfigurationElementTypeSection : Section
    {

        public ConfigurationElementTypeSection(string name, IConfiguration configuration) : base(name, configuration) { }

        /// <summary>
        /// Turns each "add" element into an ElementTypeDefinition and attaches it to the tree by
        /// XML depth. An add whose typeof is not "type" is passed over. Any exception ends the loop
        /// and is only logged, so definitions read before it stay in place.
        /// </summary>
        private void ProcessDataItems(IConfigurationElement parentConfigElement, ConfigXmlReader configXmlReader)
        {
            try
            {
                Guard.ArgumentNotNull(parentConfigElement, "parentConfigElement");
                Guard.ArgumentNotNull(configXmlReader, "configXmlReader");

                while (configXmlReader.Read())
                {
                    if (configXmlReader.IsStartElement() && configXmlReader.Name.Equals("add"))
                    {
                        string type = configXmlReader.GetAttribute("typeof");

                        ElementTypeDefinition element = null;
                        if (type == "type")
                        {
                            element = new ElementTypeDefinition();
                        }
                        else
                        {
                            continue;
                        }
                        element.Parent = parentConfigElement;
                        Type t = element.GetType();

                        PropertyInfo[] properties = t.GetProperties();
                        foreach (PropertyInfo property in properties)
                        {
                            // Only properties carrying a ConfigXMLFieldAttribute are filled, and
                            // only the first such attribute's Name is used as the XML attribute to
                            // read.
                            object[] propertyAttributes = property.GetCustomAttributes(typeof(ConfigXMLFieldAttribute), false);
                            ConfigXMLFieldAttribute[] configXMLFieldAttributes = propertyAttributes as ConfigXMLFieldAttribute[];
                            if (configXMLFieldAttributes != null && configXMLFieldAttributes.Length > 0)
                            {
                                string attributeName = configXMLFieldAttributes[0].Name;
                                string attributeValue = configXmlReader.GetAttribute(attributeName);
                                // A missing or empty XML attribute leaves the property at whatever
                                // value the new ElementTypeDefinition already had.
                                if (!string.IsNullOrEmpty(attributeValue))
                                {
                                    property.SetValue(element, attributeValue, null);
                                }
                            }
                        }

                        // Load the Type
                        try
                        {
                            // A type that cannot be loaded is only logged, and the element is
                            // still added to the tree without its TargetType set.
                            element.TargetType = TypeLoader.LoadType(element.Type);
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while loading the type " + element.Type, ex);
                        }

                        element.Depth = configXmlReader.Depth;

                        // Navigate through the parents while locating the parent based on the section depth
                        while (parentConfigElement != null && parentConfigElement.Depth >= element.Depth)
                        {
                            parentConfigElement = parentConfigElement.Parent;
                        }

                        // A later add with the same Name under the same parent replaces the
                        // earlier one, so the last definition wins.
                        if (parentConfigElement.ContainsElement(element.Name))
                        {
                            parentConfigElement.RemoveElement(element.Name);
                        }

                        // Add the element to its parent
                        parentConfigElement.AddElement(element);

                        // Set the created configuration element as parent so the next lower level (if any) can be added as child to it
                        parentConfigElement = element;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }
        #region Section Members

        public override void Process(ConfigXmlReader configXmlReader)
        {
            Guard.ArgumentNotNull(configXmlReader, "configXmlReader");

            // Locate the section

            Section configSection = null;
            // Reusing an already registered section under this Name lets several occurrences of
            // the section merge into one tree; otherwise this instance becomes the registered
            // section.
            if (_Configuration.HasSection(Name))
            {
                configSection = _Configuration.GetSection(Name);
            }
            else
            {
                configSection = this;
                _Configuration.AddSection(configSection);
            }

            configSection.Depth = configXmlReader.Depth;
            ProcessDataItems(configSection, configXmlReader);
        }

        #endregion
    }
}
