/*
 * Loads FDT XML through an XmlLoader, which validates it against schemas, then keeps the resulting
 * root element and its default namespace. Subclasses get helpers to find, read, create, change and
 * remove elements and attributes by "prefix:name" strings, and Build writes the tree back out.
 * Names become XNames by splitting on ':' and resolving the prefix against namespaces declared on
 * the root. A successful LoadXml or LoadFromFile must therefore come first: with no root,
 * GetElement returns null and prefixed names cannot be resolved. Element lookups search all
 * descendants and take the first match in document order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using SOLRELIO.Application;

namespace SOLRELIO.DTM
{
    public class FdtXmlParser : IDisposable
    {
        /// <summary>
        /// Root of the last tree that loaded without errors; the helpers below change it in place
        /// and Build serializes it.
        /// </summary>
        protected XElement _FDTRootNode;
        /// <summary>
        /// Namespace given to unprefixed element names; unprefixed attribute names stay without a
        /// namespace.
        /// </summary>
        protected XNamespace _DefaultNameSpace;
        XmlLoader _ValidationLoader;
        /// <summary>
        /// The schema path goes to the loader's SchemaLocation, which appends a trailing backslash
        /// if missing.
        /// </summary>
        public FdtXmlParser(string schemaPath)
        {
            _ValidationLoader = new XmlLoader();
            _ValidationLoader.SchemaLocation = schemaPath;
        }
        /// <summary>
        /// protocolSchemaPath names the subfolder under the schema path that the loader tries when
        /// a referenced schema is not found directly in it.
        /// </summary>
        public FdtXmlParser(string schemaPath, string protocolSchemaPath)
            : this(schemaPath)
        {
            _ValidationLoader.ProtocolSchemaDir = protocolSchemaPath;
        }
       
        /// <summary>
        /// Hook run by LoadFromFile after a successful load, so subclasses can strip elements
        /// before use; the base does nothing and its return value is ignored.
        /// </summary>
        protected virtual bool RemoveDefaultElement()
        {
            return true;
        }
        
        /// <summary>
        /// Exceptions thrown by the loader, including ArgumentNullException for a null string, are
        /// logged and reported as false. Unlike LoadFromFile, this path does not call
        /// RemoveDefaultElement.
        /// </summary>
        public virtual bool LoadXml(string xmlString)
        {
            bool returnValue = false;
            XElement loadedRoot = null;
            try
            {
                _ValidationLoader.ValidateAndLoadFromXml(xmlString);
                if (!_ValidationLoader.XmlHasErrors)
                {
                    // Assigned only when validation passed; on errors or exceptions the previous
                    // root is left in place.
                    _FDTRootNode = _ValidationLoader.ElmentTree as XElement;
                    loadedRoot = _FDTRootNode;
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("FdtXmlParser::LoadFromFile: Failed to load xml string {0}, \n Exception details --> {1}", xmlString, ex.Message));
            }
            // The check is on the tree from this call, so a failed load returns false even after
            // an earlier success.
            if (loadedRoot != null)
            {
                returnValue = true;
                _DefaultNameSpace = _FDTRootNode.GetDefaultNamespace();
            }
            else
            {
                Log.Error(string.Format("FdtXmlParser::LoadXml: Failed to load Xml from {0}, Xml Parser pointer is null",xmlString));
            }
            return returnValue;
        }
        /// <summary>
        /// laodes the FDT xml from a file after validation using
        /// the schema from the schema file speciified.
        /// </summary>
        /// <param name="xmlFilePath">Name of the Resource File </param>
        public virtual bool LoadFromFile(string xmlFilePath)
        {
            bool returnValue = false;
            XElement loadedRoot = null;
            try
            {
                // The loader prefixes the path with a DTM folder and resolves it through
                // App.GetAbsoultePath. It then reads the file twice, once to gather schemas and
                // once to parse.
                _ValidationLoader.ValidateAndLoadFromFile(xmlFilePath);
                if (!_ValidationLoader.XmlHasErrors)
                {
                    _FDTRootNode = _ValidationLoader.ElmentTree as XElement;
                    loadedRoot = _FDTRootNode;
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("FdtXmlParser::LoadFromFile: Failed to load xml resource {0} . Exception details --> {1} ", 
                                         xmlFilePath, ex.Message));
            }
            if (loadedRoot != null)
            {
                returnValue = true;
                _DefaultNameSpace = _FDTRootNode.GetDefaultNamespace();
                // Runs after the namespace is captured, so an override can already resolve
                // unprefixed names.
                RemoveDefaultElement();
            }
            else
            {
                Log.Error(string.Format("FdtXmlParser::LoadFromFile: Couldn't get a filePath From {0}",xmlFilePath));
            }
            return returnValue;
        }
        /// <summary>
        /// builds the Xml from the _FDTRootNode.
        /// </summary>
        /// <returns>returns the Xml from the _FDTRootNode</returns>
        public string Build()
        {
            // XElement.ToString gives indented markup without a declaration, so one is prepended.
            // When no root is loaded, the ToString call fails inside the try and the result is the
            // declaration alone.
            StringBuilder sb = new StringBuilder();
            if (_FDTRootNode == null)
            {
                Log.Error("FdtXmlParser::Build: Build Operation Failed");
            }
            try
            {
                sb.Append("<?xml version=\"1.0\"?>");
                sb.Append(_FDTRootNode.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("FdtXmlParser::Build: Build Operation Failed", ex.Message));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Splits on ':' and takes the first part as prefix and the last as local name. "xsi:type"
        /// resolves "xsi" on the root, "name" gets no namespace, and "a:b:c" becomes prefix "a"
        /// with name "c". Unprefixed attributes get no namespace because XML attributes do not
        /// inherit the default one.
        /// </summary>
        private XName GetAttributeXName(string parameter)
        {
            string[] parts = parameter.Split(new char[] { ':' });
            if (parts == null || parts.Count() < 1)
            {
                Log.Error("FdtXmlParser::GetAttributeXName: parameters attribute is NULL");
                return string.Empty;
            }
            string name = parts.FirstOrDefault();
            string prefix = parts.FirstOrDefault();
            if (parts.Count() > 1)
            {
                name = parts.LastOrDefault();
            }
            else
            {
                prefix = string.Empty;
            }
            XNamespace ns = string.IsNullOrEmpty(prefix) ? string.Empty : _FDTRootNode.GetNamespaceOfPrefix(prefix);
            
            return ns + name;
        }
       
        /// <summary>
        /// Sets or creates the attribute on the first element matching elementName.
        /// SetAttributeValue replaces an existing value, and a null value removes the attribute.
        /// Returns false only for an empty name or a missing element.
        /// </summary>
        protected bool AddAttribute(string name, string value, string elementName)
        {
            bool returnStatus = false;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FdtXmlParser::AddAttribute: name attribute is NULL,Returning False");
                return returnStatus;
            }
            XElement element = GetElement(elementName);
            if (element == null)
            {
                Log.Error(string.Format("FdtXmlParser::AddAttribute: Failed to get Element for the Parameter {0}, element attribute is NULL,Returning False",elementName));
                return returnStatus;
            }
            XName prop = GetAttributeXName(name);
            element.SetAttributeValue(prop, value);
            returnStatus = true;
            return returnStatus;
        }
        /// <summary>
        /// Same as the overload above, but works on a given element, so no lookup is done.
        /// </summary>
        protected bool AddAttribute(string name, string value, XElement element)
        {
            bool returnStatus = false;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FdtXmlParser::AddAttribute: name attribute is NULL,Returning False");
                return returnStatus;
            }
            XName prop = GetAttributeXName(name);
            element.SetAttributeValue(prop, value);
            returnStatus = true;
            return returnStatus;
        }
        /// <summary>
        /// Changes only an attribute that already exists, found via GetXAttribute. An empty value
        /// returns false without logging and leaves the attribute untouched.
        /// </summary>
        protected bool UpdateAttribute(string name, string value, string elementName)
        {
            bool returnValue = false;
            if (string.IsNullOrEmpty(value))
            {
                return returnValue;
            }
            XAttribute xAttribute = GetXAttribute(name, elementName);
            if (xAttribute == null)
            {
                Log.Error("FdtXmlParser::UpdateAttribute: attribute attribute is NULL,Returning False");
                return returnValue;
            }
            xAttribute.Value = value;
            returnValue = true;
            return returnValue;
        }
        /// <summary>
        /// Element-based variant: checks name, value and element in that order and logs each
        /// failure, then matches the attribute by its resolved XName.
        /// </summary>
        protected bool UpdateAttribute(string name, string value, XElement elementName)
        {
            bool returnValue = false;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FdtXmlParser::UpdateAttribute: name attribute is NULL,Returning False");
                return returnValue;
            }
            if (string.IsNullOrEmpty(value))
            {
                Log.Error("FdtXmlParser::UpdateAttribute: value is Empty,Returning False");
                return returnValue;
            }
            if (elementName == null)
            {
                Log.Error("FdtXmlParser::UpdateAttribute: elementName attribute is NULL,Returning False");
                return returnValue;
            }
            IEnumerable<XAttribute> attributes = elementName.Attributes();
            if (attributes == null)
            {
                Log.Error("FdtXmlParser::UpdateAttribute: attributes attribute is NULL,Returning False");
                return returnValue;
            }
            XName xName = GetAttributeXName(name);
            XAttribute attr = (from A in attributes where A.Name == xName select A).FirstOrDefault();
            if (attr == null)
            {
                Log.Error("FdtXmlParser::UpdateAttribute: attribute attribute is NULL,Returning False");
                return returnValue;
            }
            attr.Value = value;
            returnValue = true;
            return returnValue;
        }
        /// <summary>
        /// Finds the first element named elementName anywhere under the root, then its attribute
        /// with the resolved XName. Returns null without logging when the element is absent.
        /// </summary>
        protected XAttribute GetXAttribute(string name, string elementName)
        {
            XAttribute attr = null;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FdtXmlParser::GetXAttribute: name attribute is NULL,Returning False");
                return attr;
            }
            XElement element = GetElement(elementName);
            if (element == null)
            {
                return attr;
            }
            IEnumerable<XAttribute> attributes = element.Attributes();
            if (attributes == null)
            {
                Log.Error("FdtXmlParser::GetXAttribute: attributes is NULL,Returning False");
                return attr;
            }
            XName xName = GetAttributeXName(name);
            attr = (from A in attributes where A.Name == xName select A).FirstOrDefault();
            return attr;
        }

        /// <summary>
        /// Returns null both when the element and when the attribute is missing, so the caller
        /// cannot tell the two apart.
        /// </summary>
        protected string GetAttribute(string name, string elementName)
        {
            string value = null;
            XAttribute attr = GetXAttribute(name, elementName);
            if (attr == null)
            {
                return value;
            }
            value = attr.Value;
            return value;
        }
        /// <summary>
        /// Reads from the given element; a null name, element or attribute each return null and
        /// log.
        /// </summary>
        protected string GetAttribute(string name, XElement element)
        {
            string value = null;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FdtXmlParser::GetAttribute: name attribute is NULL");
                return value;
            }
            if (element == null)
            {
                Log.Error("FdtXmlParser::GetAttribute: element attribute is NULL");
                return value;
            }
            IEnumerable<XAttribute> attributes = element.Attributes();
            if (attributes == null)
            {
                Log.Error("FdtXmlParser::GetAttribute: attributes attribute is NULL");
                return value;
            }
            XName xName = GetAttributeXName(name);
            XAttribute attr = (from A in attributes where A.Name == xName select A).FirstOrDefault();
            if (attr == null)
            {
                Log.Error("FdtXmlParser::GetAttribute: attribute is NULL,Failed to Remove the name attribute");
                return value;
            }
            value = attr.Value;
            return value;
        }
        /// <summary>
        /// Removes the attribute from the first matching element; returns false when either the
        /// element or the attribute is missing.
        /// </summary>
        protected bool RemovAttribute(string name, string elementName)
        {
            bool returnValue = false;
            XAttribute attr = GetXAttribute(name, elementName);
            if (attr == null)
            {
                Log.Error("FdtXmlParser::RemovAttribute: attribute is NULL, Returning False");
                return returnValue;
            }
            attr.Remove();
            returnValue = true;
            return returnValue;
        }
        /// <summary>
        /// Builds a detached element in the default namespace or in the namespace of its prefix,
        /// and the caller must add it to the tree. Returns null for a prefix not declared on the
        /// root.
        /// </summary>
        protected XElement CreateElement(string name)
        {
             XElement element = null;
            XName prop = GetElementXName(name);
            if (prop == null)
            {
                Log.Error("FdtXmlParser::CreateElement: xName attribute is Null, Returning NULL");
                return element;
            }
            element = new XElement(prop);
            return element;
        }
        /// <summary>
        /// Setting XElement.Value replaces all child nodes with one text node, so any child
        /// elements of the match are lost.
        /// </summary>
        protected bool UpdateElement(string name,string value)
        {
            bool returnValue = false;
            XElement element = GetElement(name);
            if (element == null)
            {
                Log.Error("FdtXmlParser::UpdateElement: element attribute is NULL, Failed to get the element name attribute");
                return returnValue;
            }
            element.Value = value;
            returnValue = true;
            return returnValue;
        }
        /// <summary>
        /// Only the first descendant matching name is removed; call again to remove more.
        /// </summary>
        protected bool RemoveElement(string name)
        {
            bool returnValue = false;
            XElement element = GetElement(name);
            if (element == null)
            {
                Log.Error("FdtXmlParser::RemoveElement: element attribute is NULL,Failed to get the element name attribute");
                return returnValue;
            }
            element.Remove();
            returnValue = true;
            return returnValue;
        }
        protected bool RemoveElement(XElement element)
        {
            bool returnValue = false;
            if (element == null)
            {
                Log.Error("FdtXmlParser::RemoveElement: element attribute is NULL,Failed to get the element name attribute");
                return returnValue;
            }
            element.Remove();
            returnValue = true;
            return returnValue;
        }
        /// <summary>
        /// Unprefixed names take _DefaultNameSpace: with default namespace X, "Device" becomes
        /// {X}Device. A prefix not declared on the root gives null, which callers turn into a null
        /// or false result.
        /// </summary>
        protected XName GetElementXName(string parameter)
        {
            XName prop = null;
            string[] parts = parameter.Split(new char[] { ':' });
            if (parts == null || parts.Count() < 1)
            {
                Log.Error("FdtXmlParser::GetElementXName: parameters attribute is NULL");
                return prop;
            }
            string name = parts.FirstOrDefault();
            string prefix = parts.FirstOrDefault();
            if (parts.Count() > 1)
            {
                name = parts.LastOrDefault();
            }
            else
            {
                prefix = string.Empty;
            }
            XNamespace ns = string.IsNullOrEmpty(prefix) ? _DefaultNameSpace : _FDTRootNode.GetNamespaceOfPrefix(prefix);
            if (ns == null)
            {
                return prop;
            }
            prop = ns + name;
            return prop;
        }
        /// <summary>
        /// Uses the same split as the one-argument version. A prefix not declared on the root is
        /// then looked up on subRootNote, which covers prefixes declared further down the tree.
        /// </summary>
        protected XName GetElementXName(string parameter, XElement subRootNote)
        {
            XName prop = null;
            string[] parts = parameter.Split(new char[] { ':' });
            if (parts == null || parts.Count() < 1)
            {
                Log.Error("FdtXmlParser::GetElementXName: parameters attribute is NULL");
                return prop;
            }
            string name = parts.FirstOrDefault();
            string prefix = parts.FirstOrDefault();
            if (parts.Count() > 1)
            {
                name = parts.LastOrDefault();
            }
            else
            {
                prefix = string.Empty;
            }
            XNamespace ns = string.IsNullOrEmpty(prefix) ? _DefaultNameSpace : _FDTRootNode.GetNamespaceOfPrefix(prefix);
            if (ns == null)
            {
                ns = subRootNote.GetNamespaceOfPrefix(prefix);
                if(ns == null)
                {
                    return prop;
                }
                prop = ns + name;
            }
            else
            {
                prop = ns + name;
            }
           
            return prop;
        }
        /// <summary>
        ///  This function returns the Xml element for the parameter name. It searhes for the
        ///  element in along the Xml file in the _FDTRootNode,It wont return the first match of 
        ///  the element,it would iterates through all the nodes in the tree and take the first element
        ///  matching the name specified.
        /// </summary>
        /// <param name="name"> Element name to be found</param>
        ///  <returns> Returns the elemnet along the tree and null on failure</returns>
        protected XElement GetElement(string name)
        {
            XElement returnValue = null;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FdtXmlParser::GetElement: name attribute is NULL, Returning NULL");
                return returnValue;
            }
            if (_FDTRootNode == null)
            {
                Log.Error(string.Format("FdtXmlParser::GetElement: Failed to get the Element for the parameter {0}, FDTRootNode pointer is NULL",name));
                return returnValue;
            }
            XName prop = GetElementXName(name);
            if (prop == null)
            {
                return returnValue;
            }
            // Descendants excludes the root itself, so a name that matches only the root element
            // returns null.
            returnValue = _FDTRootNode.Descendants(prop).FirstOrDefault<XElement>();
            return returnValue;
        }
        /// <summary>
        /// This function returns the child elemnt for the parent element
        /// </summary>
        /// <param name="name">Child element name</param>
        /// <param name="parent">Parent element name</param>
        /// <returns>child element under the parent if found and null on failure</returns>
        protected XElement GetElement(string name, XElement parent)
        {
            XElement returnValue = null;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FdtXmlParser::GetElement: name attribute is NULL, Returning NULL");
                return null;
            }
            if (parent == null)
            {
                Log.Error(string.Format("FdtXmlParser::GetElement: Failed to get the Element for the parameter {0}, Parent Element pointer is NULL,Returning NULL",name));
                return null;
            }
            XName prop = GetElementXName(name,parent);
            if (prop == null)
            {
                return returnValue;
            }
            // Descendants searches every depth under parent, not only direct children, and never
            // matches parent itself. The first match in document order wins.
            returnValue = parent.Descendants(prop).FirstOrDefault<XElement>();
            if (returnValue == null)
            {
                Log.Error(string.Format("FdtXmlParser::GetElement: Element {0} is not found in {1}",name,parent.ToString()));
            }
            return returnValue;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Disposes the loader and drops it, after which the parser can no longer load XML.
        /// Overrides that skip the base leave the loader undisposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_ValidationLoader != null)
                {
                    _ValidationLoader.Dispose();
                    _ValidationLoader = null;
                }
            }
        }
    }
}
