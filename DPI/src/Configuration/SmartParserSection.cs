/*
 * Builds a configuration section's element tree from XML, merging every occurrence of the same
 * section name into one Section object. Process finds or registers the section, records its depth
 * and hands the reader to Parse. Parse visits start tags, finds each tag's parent by comparing
 * stored Depth values with the reader's depth, and then creates, refines, removes or inserts an
 * element from a template, depending on the tag. New elements come from CreateElementDefinition,
 * which resolves a type key through the section named configurationElementTypeSection. Their XML
 * attributes are copied onto properties marked with ConfigXMLFieldAttribute, using a static
 * per-type cache, and _AddElementToParent places each element among its siblings. Errors are
 * logged per element, so one bad entry does not stop the rest of the section.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A Section filled by reading its XML element by element; repeated occurrences of one section
    /// name end up in a single instance, because Process parses into whichever section is already
    /// registered under that name.
    /// </summary>
    public class SmartParserSection : Section
    {
        /// <summary>
        /// Only forwards the name and configuration to Section; the instance is registered with the
        /// configuration later, in Process, and only when no section of the same name exists yet.
        /// </summary>
        public SmartParserSection(string name, IConfiguration configuration)
            : base(name, configuration)
        {

        }

        /// <summary>
        /// Turns a type key into a new element object. The key must be an entry of the
        /// configurationElementTypeSection section, that entry must be an ElementTypeDefinition,
        /// and its TargetType must be set; each missing link is logged and thrown as an Exception.
        /// TargetType is registered under the key "type" in a new CompactContainer and resolved as
        /// ElementDefinition. Any failure while resolving is logged and rethrown as a new Exception
        /// naming the target type.
        /// </summary>
        private IConfigurationElement CreateElementDefinition(string typeOf)
        {
            Util.Guard.StringNotNullOrEmpty(typeOf, "typeOf");

            IConfigurationElement configurationElement = null;

            // get element type definition section
            Section configurationElementTypeSection = _Configuration.GetSection("configurationElementTypeSection");
            // The type registry section must already be loaded; Parse catches this exception for
            // the element being read and moves on to the next node.
            if (configurationElementTypeSection == null)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." +
                    MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodInfo.GetCurrentMethod().Name,
                    "could not find configurationElementTypeSection section in the configuration file");
                throw new Exception("Could not find section for type definition for the: " + typeOf + " element ");
            }

            // checked whether element has entry in config element type section
            if (configurationElementTypeSection.ContainsElement(typeOf) == false)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                          Assembly.GetExecutingAssembly().GetName().Name + "." +
                          MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                          MethodInfo.GetCurrentMethod().Name,
                          "Could not find typeof attribute definition for the " + typeOf + " element ");
                throw new Exception("Could not find type definition for the: " + typeOf + " element ");
            }

            // element type definition
            ElementTypeDefinition elementTypeDefinitionTemplate = configurationElementTypeSection.GetElement(typeOf) as ElementTypeDefinition;
            // ContainsElement succeeding does not mean the entry is an ElementTypeDefinition; for
            // any other element kind the as-cast gives null, which is reported here.
            if (elementTypeDefinitionTemplate == null)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                          Assembly.GetExecutingAssembly().GetName().Name + "." +
                          MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                          MethodInfo.GetCurrentMethod().Name,
                          "Could not find element definition for the " + typeOf + " element ");
                throw new Exception("Could not find type definition for the: " + typeOf + " element ");
            }

            if (elementTypeDefinitionTemplate.TargetType == null)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                          Assembly.GetExecutingAssembly().GetName().Name + "." +
                          MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                          MethodInfo.GetCurrentMethod().Name,
                          "Could not find class definition for the " + typeOf + " element ");
                throw new Exception("Could not find target type definition for the: " + typeOf + " element ");
            }

            // create instance
            try
            {
                // Each call builds its own container holding only this one registration, so the
                // resolved object depends only on TargetType.
                InversionOfControl.CompactContainer container = new InversionOfControl.CompactContainer();
                container.AddComponent("type", elementTypeDefinitionTemplate.TargetType);
                configurationElement = container.Resolve<ElementDefinition>("type");

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                          Assembly.GetExecutingAssembly().GetName().Name + "." +
                          MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                          MethodInfo.GetCurrentMethod().Name,
                          "Error while create instance for " + typeOf + " element ", ex);
                // The logged entry above keeps the caught exception; the thrown message carries
                // only the target type.
                throw new Exception("Could not create type definition for the " + elementTypeDefinitionTemplate.TargetType);

            }


            return configurationElement;
        }

        /// <summary>
        /// Copies every XML attribute of the reader's current element onto the matching property of
        /// configurationElement. An attribute maps to the public property whose first
        /// ConfigXMLFieldAttribute has the same Name. int, bool and uint properties receive the
        /// value through Convert, and any other property receives the raw string. Attributes with
        /// no matching property are ignored. An exception, for example a FormatException from
        /// Convert.ToInt32 on "abc", is logged and stops the remaining attributes, but does not
        /// reach the caller, so Parse continues with a partly filled element.
        /// </summary>
        private void ExtractElementDefinition(ConfigXmlReader configXmlReader, IConfigurationElement configurationElement)
        {
            try
            {
                Util.Guard.ArgumentNotNull(configXmlReader, "configXmlReader");
                Util.Guard.ArgumentNotNull(configurationElement, "configurationElement");
                ConfigurationElement configurationElementTemplate = configurationElement as ConfigurationElement;

                // Lookups use the runtime type, so each concrete element class gets its own cache
                // entry.
                System.Type configurationElementType = configurationElement.GetType();

                // An element without attributes sets nothing and leaves the reader where it is.
                if (configXmlReader.MoveToFirstAttribute())
                {
                    do
                    {



                        // The cache is static and Dispose sets it to null, so it is recreated here
                        // when needed.
                        if (_TypePropertyDictionary == null)
                        {
                            _TypePropertyDictionary = new Dictionary<System.Type, Dictionary<string, PropertyInfo>>();

                        }

                        // One inner map per element type, keyed by XML attribute name.
                        if (_TypePropertyDictionary.ContainsKey(configurationElementType) == false)
                        {
                            _TypePropertyDictionary[configurationElementType] = new Dictionary<string, PropertyInfo>();
                        }

                        Dictionary<string, PropertyInfo> xmlFieldNameToPrpertyInfoMap = _TypePropertyDictionary[configurationElementType];
                        string name = configXmlReader.Name;
                        PropertyInfo propertyInfo = null;

                        // Only hits are cached. An attribute name with no matching property is
                        // rescanned each time it appears, and the scan stops at the first property
                        // whose attribute name matches.
                        if (xmlFieldNameToPrpertyInfoMap.ContainsKey(name) == false)
                        {
                            foreach (PropertyInfo info in configurationElementType.GetProperties())
                            {
                                ConfigXMLFieldAttribute[] attributes = info.GetCustomAttributes(typeof(ConfigXMLFieldAttribute), false) as ConfigXMLFieldAttribute[];
                                // Only the first ConfigXMLFieldAttribute of a property is
                                // compared, and the string comparison is case-sensitive, so "Name"
                                // and "name" are different attributes.
                                if (attributes != null && attributes.Length != 0 && name == attributes[0].Name)
                                {
                                    xmlFieldNameToPrpertyInfoMap[name] = info;
                                    break;
                                }
                            }
                        }

                        if (xmlFieldNameToPrpertyInfoMap.ContainsKey(name) == true)
                        {
                            propertyInfo = xmlFieldNameToPrpertyInfoMap[name];
                            if (propertyInfo != null)
                            {
                                // The type must match exactly: int, bool and uint are converted,
                                // and anything else, nullable types included, takes the string
                                // branch. For example, "5" on an int property becomes 5, and
                                // "true" or "False" on a bool property becomes the matching bool.
                                if (propertyInfo.PropertyType.Equals(typeof(int)))
                                {
                                    int i = Convert.ToInt32(configXmlReader.Value);
                                    propertyInfo.SetValue(configurationElement, i, null);
                                }
                                else if (propertyInfo.PropertyType.Equals(typeof(bool)))
                                {
                                    bool isTrue = Convert.ToBoolean(configXmlReader.Value);
                                    propertyInfo.SetValue(configurationElement, isTrue, null);
                                }
                                else if (propertyInfo.PropertyType.Equals(typeof(uint)))
                                {
                                    uint i = Convert.ToUInt32(configXmlReader.Value);
                                    propertyInfo.SetValue(configurationElement, i, null);
                                }
                                else
                                {
                                    propertyInfo.SetValue(configurationElement, configXmlReader.Value, null);
                                }
                            }
                        }

                    } while (configXmlReader.MoveToNextAttribute());
                    // Moves the reader from the last attribute back to the element node, so later
                    // GetAttribute and Read calls in Parse continue from the element and not from
                    // an attribute.
                    configXmlReader.MoveToElement();

                   

                }


            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                 Assembly.GetExecutingAssembly().GetName().Name + "." +
                                 MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                 MethodInfo.GetCurrentMethod().Name,
                                 "Exception raised:" + ex.Message, ex);
            }

        }


        /// <summary>
        /// Fills configurationElement the other way round from ExtractElementDefinition. It walks
        /// the type's properties that carry ConfigXMLFieldAttribute, asks the reader for the
        /// attribute of that name, and does not use the static cache. Only int and bool are
        /// converted; every other property is given the string as read. Exceptions are logged and
        /// end the walk without reaching the caller.
        /// </summary>
        private void ExtractElementDefinitionByProperty(ConfigXmlReader configXmlReader, IConfigurationElement configurationElement)
        {
            try
            {
                Util.Guard.ArgumentNotNull(configXmlReader, "configXmlReader");
                Util.Guard.ArgumentNotNull(configurationElement, "configurationElement");
                ConfigurationElement configurationElementTemplate = configurationElement as ConfigurationElement;

                System.Type configurationElementType = configurationElement.GetType();
                foreach (PropertyInfo info in configurationElementType.GetProperties())
                {
                    object[] attributes = info.GetCustomAttributes(typeof(ConfigXMLFieldAttribute), false);
                    ConfigXMLFieldAttribute[] propertyAttributes = attributes as ConfigXMLFieldAttribute[];
                    // Properties without the attribute yield an empty array and are skipped.
                    if (propertyAttributes != null && propertyAttributes.Length != 0)
                    {
                        string attributeName = propertyAttributes[0].Name;
                        string attributeValue = configXmlReader.GetAttribute(attributeName);

                        // An empty value counts the same as a missing attribute and leaves the
                        // property at its current value.
                        if (string.IsNullOrEmpty(attributeValue) == false)
                        {
                            Type propertyType = info.PropertyType;
                            if (propertyType.Equals(typeof(int)))
                            {
                                int i = Convert.ToInt32(attributeValue);
                                info.SetValue(configurationElement, i, null);
                            }
                            else if (propertyType.Equals(typeof(bool)))
                            {
                                bool isTrue = Convert.ToBoolean(attributeValue);
                                info.SetValue(configurationElement, isTrue, null);
                            }
                            else
                            {
                                info.SetValue(configurationElement, attributeValue, null);
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                 Assembly.GetExecutingAssembly().GetName().Name + "." +
                                 MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                 MethodInfo.GetCurrentMethod().Name,
                                 "Exception raised:" + ex.Message, ex);
            }

        }



        /// <summary>
        /// Places configurationElement among the parent's children by checking its position
        /// settings in this order: InsertAtBeginning, InsertAtEnd, InsertAfter, InsertBefore, and
        /// otherwise a plain AddElement. InsertAfter and InsertBefore apply only when the parent
        /// has a child of that name; if not, the next rule is tried. With children [a, b, c],
        /// InsertAfter "b" gives [a, b, X, c] and InsertBefore "b" gives [a, X, b, c]. Exceptions
        /// are logged and not rethrown.
        /// </summary>
        protected void _AddElementToParent(IConfigurationElement parentConfigurationElement, IConfigurationElement configurationElement)
        {
            try
            {
                // The default insert position is the current end, which stays in effect when the
                // named sibling cannot be located in Children.
                int count = parentConfigurationElement.GetElementCount();
                if (configurationElement.InsertAtBeginning == true)
                {
                    parentConfigurationElement.InsertElement(0, configurationElement);
                }
                else if (configurationElement.InsertAtEnd == true)
                {
                    parentConfigurationElement.InsertElement(parentConfigurationElement.GetElementCount(), configurationElement);
                }
                else if (string.IsNullOrEmpty(configurationElement.InsertAfter) == false &&
                         parentConfigurationElement.ContainsElement(configurationElement.InsertAfter) == true)
                {
                    IConfigurationElement tempConfigurationElement = parentConfigurationElement.GetElement(configurationElement.InsertAfter);
                    if (tempConfigurationElement != null)
                    {
                        // The position comes from Children, while the lookup used GetElement by
                        // name; when IndexOf returns -1, count keeps the end position.
                        int index = parentConfigurationElement.Children.IndexOf(tempConfigurationElement);
                        if (index >= 0)
                        {
                            // The sibling's index plus one puts the new element directly after it.
                            count = index + 1;

                        }
                    }
                    parentConfigurationElement.InsertElement(count, configurationElement);

                }
                else if (string.IsNullOrEmpty(configurationElement.InsertBefore) == false &&
                         parentConfigurationElement.ContainsElement(configurationElement.InsertBefore) == true)
                {
                    IConfigurationElement tempConfigurationElement = parentConfigurationElement.GetElement(configurationElement.InsertBefore);
                    if (tempConfigurationElement != null)
                    {
                        int index = parentConfigurationElement.Children.IndexOf(tempConfigurationElement);
                        // Here any index that is not positive becomes 0, so a sibling that cannot
                        // be located in Children puts the element at the front, whereas the
                        // InsertAfter branch falls back to the end.
                        if (index > 0)
                        {
                            count = index;

                        }
                        else
                        {
                            count = 0;
                        }

                    }
                    parentConfigurationElement.InsertElement(count, configurationElement);
                }
                else
                {
                    // Reached when no position setting applies or the named sibling is absent.
                    parentConfigurationElement.AddElement(configurationElement);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." +
                              MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                              MethodInfo.GetCurrentMethod().Name,
                              "Exception raised:" + ex.Message, ex);
            }


        }




        /// <summary>
        /// Rebuilds the parent links of a (cloned) configuration tree by assigning the "parent"
        /// property of the element and, recursively, of all its children.
        /// </summary>
        protected void AssignParent(IConfigurationElement parent, IConfigurationElement element)
        {
            // Each recursive call passes element as the parent, so afterwards every node of the
            // subtree points at its direct ancestor inside the subtree, and only the top node
            // points at the given parent.
            element.Parent = parent;
            if (element.Children != null)
            {
                foreach (IConfigurationElement child in element.Children)
                {
                    AssignParent(element, child);
                }
            }
        }

        /// <summary>
        /// Copies a template element and places the copy under parent. The copy comes from
        /// Util.ObjectCopier.Clone, AssignParent rewrites its Parent links before insertion, and
        /// its place among the siblings follows the copy's own InsertAtBeginning, InsertAtEnd,
        /// InsertAfter and InsertBefore values. Only the copy is attached; the template is not.
        /// </summary>
        protected void InsertFromTemplate(IConfigurationElement parent, ConfigurationElement templateElement)
        {

            ConfigurationElement configurationElement = Util.ObjectCopier.Clone<ConfigurationElement>(templateElement);

            AssignParent(parent, configurationElement);

            _AddElementToParent(parent, configurationElement);

        }




        /// <summary>
        /// Reads nodes until the reader reports no more and builds the element tree under
        /// rootConfigurationElement. Only start tags are acted on, and nesting is recovered from
        /// reader depth, not from end tags. The add, refine and remove tags need a typeof attribute
        /// and address children by the name attribute; insert copies a template; any other tag name
        /// is itself the type key. A failure on one element is logged and the loop goes on with the
        /// next node.
        /// </summary>
        private void Parse(IConfigurationElement rootConfigurationElement, ConfigXmlReader configXmlReader)
        {

            Util.Guard.ArgumentNotNull(rootConfigurationElement, "rootConfigurationElement");
            Util.Guard.ArgumentNotNull(configXmlReader, "configXmlReader");

            // Until the first element is created or refined, each tag is placed directly under the
            // root.
            IConfigurationElement parentCfgElement = rootConfigurationElement;
            IConfigurationElement currentCfgElement = null;

            try
            {

                // Read sits outside the per-node try, so its failures reach the outer catch and
                // end the parse, while failures on a single element are caught inside the loop.
                while (configXmlReader.Read())
                {

                    // Reset for each node, so the error log names the element being processed, or
                    // nothing when the node is not a start tag.
                    string configElementName = string.Empty;

                    try
                    {
                        // Only start tags are handled; end tags and text pass through the loop
                        // without effect.
                        if (configXmlReader.IsStartElement())
                        {
                            string configElementType = configXmlReader.GetAttribute("typeof");
                            configElementName = configXmlReader.GetAttribute("name");

                            string tag = configXmlReader.Name;
                            // remove also requires typeof, although its branch only uses the name.
                            if (tag.Equals("add") || tag.Equals("refine") || tag.Equals("remove"))
                            {
                                if (string.IsNullOrEmpty(configElementType))
                                {
                                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                                        Assembly.GetExecutingAssembly().GetName().Name + "." +
                                        MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                        MethodInfo.GetCurrentMethod().Name,
                                        "element " + configElementName + "'s typeof attribute is missing" +
                                        String.Format("File : {0} Line {1}", configXmlReader.Filename, configXmlReader.LineNumber));
                                    throw new Exception("typeof for the element " + configElementName + " is null");
                                }
                            }


                            // Parent resolution starts from the last element created or refined
                            // and climbs Parent links until it reaches an element whose Depth is
                            // smaller than the reader's depth. Example with the section at depth
                            // 1: an element at depth 2 is created; a tag at depth 3 gets that
                            // element as parent; a following tag at depth 2 climbs past it to the
                            // section.
                            if (currentCfgElement != null)
                            {
                                int depth = configXmlReader.Depth;

                                parentCfgElement = currentCfgElement;
                                //-----------------------------------------------
                                // find the parent by going up the tree
                                //-----------------------------------------------
                                while (parentCfgElement != null && parentCfgElement.Depth >= configXmlReader.Depth)
                                {
                                    parentCfgElement = parentCfgElement.Parent;
                                }

                                // Happens when no ancestor has a smaller Depth than the current
                                // tag; the throw is caught for this node only.
                                if (parentCfgElement == null)
                                {
                                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                                        Assembly.GetExecutingAssembly().GetName().Name + "." +
                                            MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                            MethodInfo.GetCurrentMethod().Name,
                                        "Nil Parent object in parsing..");
                                    throw new Exception("Invalid PArsing or XML file ");
                                }
                            }


                            switch (configXmlReader.Name)
                            {
                                // Does nothing until some element has been created or refined in
                                // this parse, and nothing when templateSection or the named
                                // template is missing. The copy goes under the resolved parent and
                                // currentCfgElement is left unchanged, so the next tag climbs from
                                // the same starting point.
                                case "insert":
                                    {
                                        ConfigurationElement currentConfiguration = currentCfgElement as ConfigurationElement;
                                        if (currentConfiguration != null)
                                        {
                                            Section templateSection = _Configuration.GetSection("templateSection");
                                            if (templateSection != null)
                                            {

                                                ConfigurationElement templateConfiguration = templateSection.GetElement(configElementName) as ConfigurationElement;
                                                if (templateConfiguration != null)
                                                {
                                                    InsertFromTemplate(parentCfgElement, templateConfiguration);
                                                }
                                            }
                                        }
                                    }
                                    break;

                                case "add":
                                    // For an unknown typeof, CreateElementDefinition throws before
                                    // the assignment, so currentCfgElement keeps its previous
                                    // value and the per-node catch logs the error.
                                    currentCfgElement = CreateElementDefinition(configElementType);
                                    // Name is only known after ExtractElementDefinition has read
                                    // the attributes, which is why the duplicate check comes after
                                    // it.
                                    currentCfgElement.Parent = parentCfgElement;
                                    //-----------------------------------------------------------
                                    // remember the depth so that later elements can find
                                    // their parent in the tree
                                    //-----------------------------------------------------------
                                    currentCfgElement.Depth = configXmlReader.Depth;
                                    ExtractElementDefinition(configXmlReader, currentCfgElement);
                                    // A duplicate name is only logged at debug level; the element
                                    // is still passed to _AddElementToParent.
                                    if (parentCfgElement.ContainsElement(currentCfgElement.Name) == true)
                                    {
                                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                       Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                       MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                                       MethodInfo.GetCurrentMethod().Name,
                                        "Element " + configElementName + " is already part of configuration but added again in " +
                                        configXmlReader.Filename + " at " + configXmlReader.LineNumber);
                                    }
                                    _AddElementToParent(parentCfgElement, currentCfgElement);
                                    // The new element becomes the starting point for the next
                                    // tag's parent climb.
                                    parentCfgElement = currentCfgElement;
                                    break;

                                case "refine":
                                    {
                                        // An existing child of that name is updated in place. Only
                                        // attributes present on this tag overwrite its properties,
                                        // and it keeps the Depth stored when it was created, which
                                        // the next tag's climb relies on.
                                        if (parentCfgElement.ContainsElement(configElementName) == true)
                                        {
                                            currentCfgElement = parentCfgElement.GetElement(configElementName);
                                            ExtractElementDefinition(configXmlReader, currentCfgElement);
                                            parentCfgElement = currentCfgElement;
                                        }
                                        else
                                        {
                                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                       Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                       MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                                       MethodInfo.GetCurrentMethod().Name,
                                        "Element " + configElementName + " is not defined before but refined in " +
                                        configXmlReader.Filename + " at " + configXmlReader.LineNumber);


                                            // Refining an unknown name works like add, except that
                                            // the element is appended with AddElement, so its
                                            // position settings are not applied.
                                            currentCfgElement = CreateElementDefinition(configElementType);
                                            currentCfgElement.Parent = parentCfgElement;
                                            currentCfgElement.Depth = configXmlReader.Depth;
                                            ExtractElementDefinition(configXmlReader, currentCfgElement);
                                            parentCfgElement.AddElement(currentCfgElement);
                                            parentCfgElement = currentCfgElement;
                                        }
                                    }
                                    break;
                                case "remove":
                                    {
                                        // Removal is by name under the resolved parent only.
                                        // currentCfgElement is not changed, so the next tag climbs
                                        // from the element seen before the remove.
                                        if (parentCfgElement.ContainsElement(configElementName) == true)
                                        {
                                            parentCfgElement.RemoveElement(configElementName);
                                        }
                                        else
                                        {
                                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                       Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                       MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                                       MethodInfo.GetCurrentMethod().Name,
                                        "Element " + configElementName + " is not defined before but removed in " +
                                        configXmlReader.Filename + " at " + configXmlReader.LineNumber);
                                        }
                                    }
                                    break;

                                default:
                                    // Any other tag name is used as the type key itself; a tag
                                    // with no entry in configurationElementTypeSection makes
                                    // CreateElementDefinition throw, and the node is logged and
                                    // skipped.
                                    currentCfgElement = CreateElementDefinition(configXmlReader.Name);
                                    currentCfgElement.Parent = parentCfgElement;
                                    currentCfgElement.Depth = configXmlReader.Depth;
                                    ExtractElementDefinition(configXmlReader, currentCfgElement);
                                    if (parentCfgElement.ContainsElement(currentCfgElement.Name) == true)
                                    {
                                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                       Assembly.GetExecutingAssembly().GetName().Name + "." +
                                                       MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                                       MethodInfo.GetCurrentMethod().Name,
                                        "Element " + configElementName + " is already part of configuration but added again in " +
                                        configXmlReader.Filename + " at " + configXmlReader.LineNumber);

                                    }
                                    _AddElementToParent(parentCfgElement, currentCfgElement);
                                    ElementDefinition currentElementDefinition = currentCfgElement as ElementDefinition;
                                    if (currentElementDefinition != null)
                                    {
                                        // For these tags the type comes from the tag name rather
                                        // than from a typeof attribute, so the tag name is
                                        // recorded as TypeOf.
                                        currentElementDefinition.TypeOf = configXmlReader.Name;
                                    }
                                    parentCfgElement = currentCfgElement;
                                    break;
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // Logged and not rethrown; the while loop reads the next node.
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." +
                                MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodInfo.GetCurrentMethod().Name,
                            "Error in reading config XML for element " + configElementName + " :", ex);
                    }
                }

            }
            catch (Exception ex)
            {
                // Reached only for exceptions outside the per-node block, mainly from Read;
                // parsing of this section stops and the error is not rethrown.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." +
                    MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodInfo.GetCurrentMethod().Name,
                    String.Format("Parsing {0} on section {1} at line {2}", configXmlReader.Filename, Name, configXmlReader.LineNumber), ex);
            }

        }

        /// <summary>
        /// Entry point for one XML occurrence of this section. If the configuration already holds a
        /// section with this Name, the content goes into that section, so a later occurrence can
        /// refine or remove elements loaded earlier; otherwise this instance is registered and
        /// filled. Errors are logged, not thrown.
        /// </summary>
        public override void Process(ConfigXmlReader configXmlReader)
        {
            Util.Guard.ArgumentNotNull(configXmlReader, "configXmlReader");

            Section existingSection = null;
            if (_Configuration.HasSection(Name) == true)
            {
                existingSection = _Configuration.GetSection(Name);


            }
            else
            {
                existingSection = this;
                _Configuration.AddSection(existingSection);
            }

            try
            {
                // The section's Depth is the reader's depth on entry, so the parent climb in Parse
                // stops at the section for tags one level below it.
                existingSection.Depth = configXmlReader.Depth;

                // Advances one node before Parse takes over; Parse reads again before it inspects
                // any node.
                configXmlReader.Read(); //move to the first depth element

                Parse(existingSection, configXmlReader);

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." +
                    MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodInfo.GetCurrentMethod().Name,
                    "Error while parsing section " + Name, ex);
            }
        }

        /// <summary>
        /// When disposing, clears and drops the static property cache, then lets Section dispose.
        /// The cache is shared by all SmartParserSection instances, so disposing any of them clears
        /// it for the others too; ExtractElementDefinition rebuilds it when needed.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable == true)
            {
                if (_TypePropertyDictionary != null)
                {
                    Dictionary<System.Type, Dictionary<string, PropertyInfo>>.Enumerator typeEnum = _TypePropertyDictionary.GetEnumerator();
                    while (typeEnum.MoveNext())
                    {

                        KeyValuePair<Type, Dictionary<string, PropertyInfo>> typeKeyValuePair = typeEnum.Current;
                        Dictionary<string, PropertyInfo> xmlFieldNameToPrpertyInfoMap = typeKeyValuePair.Value;
                        if (xmlFieldNameToPrpertyInfoMap != null)
                        {
                            Dictionary<string, PropertyInfo>.Enumerator propertyEnum = xmlFieldNameToPrpertyInfoMap.GetEnumerator();
                            while (propertyEnum.MoveNext())
                            {
                                KeyValuePair<String, PropertyInfo> propertyKeyValuePair = propertyEnum.Current;
                                PropertyInfo propertyInfo = propertyKeyValuePair.Value;
                                if (propertyInfo != null)
                                {
                                    propertyInfo = null;
                                }
                            }
                            xmlFieldNameToPrpertyInfoMap.Clear();
                            xmlFieldNameToPrpertyInfoMap = null;
                        }
                    }
                    _TypePropertyDictionary.Clear();
                    _TypePropertyDictionary = null;
                }

            }

            base.Dispose(isDisposable);
        }

        /// <summary>
        /// Static cache shared by every instance, mapping element runtime type, then XML attribute
        /// name, to the PropertyInfo that receives the value. Only ExtractElementDefinition fills
        /// it, adding an entry the first time an attribute name matches a property.
        /// </summary>
        protected static Dictionary<System.Type, Dictionary<string, PropertyInfo>> _TypePropertyDictionary = new Dictionary<System.Type, Dictionary<string, PropertyInfo>>();



    }
}
