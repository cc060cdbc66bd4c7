using System;
using System.Linq;

namespace SOLRELIO.Configuration
{
    #region Configuration Element
    /// <summary>
    /// General base class for configurable elements
    /// </summary>
    [Serializable]
    public class ConfigurationElement : IConfigurationElement, IDisposable
    {

        #region Fields
        /// <summary>
        /// The read-only view and dirty flag are a rebuilt cache and are not serialized.
        /// </summary>
        [NonSerialized]
        private Boolean _ReadCollectionDirty;
        [NonSerialized]
        private ReadOnlyObservableConfigurationElementCollection _ReadOnlyCollection;
        private ConfigurationElementCollection _Children;
        /// <summary>
        /// Parent is not serialized to avoid cycles, so a deserialized tree has null parents.
        /// </summary>
        [NonSerialized]
        private IConfigurationElement _Parent;
        private Boolean _IsDefault;
        private String _Value;
        #endregion

        #region Properties

        /// <summary>
        /// The element"s Name
        /// </summary>
        [ConfigXMLField("name")]
        public String Name
        {
            get; set;
        }

        /// <summary>
        /// Used with Processor Edition (processorType) to flag configuration sections.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public String IncludeIf
        {
            get; set;
        }

        /// <summary>
        /// Used with Launch Mode Edition (laumchMode) to flag configuration sections.
        /// </summary>
        [ConfigXMLField("launchModeIf")]
        public String LaunchModeIf
        {
            get; set;
        }

        /// <summary>
        /// Used with Privileges Edition (privileges) to flag configuration sections.
        /// </summary>
        [ConfigXMLField("privilegeIf")]
        public String PrivilegeIf
        {
            get; set;
        }

        /// <summary>
        /// Element"s Child Element collection
        /// </summary>
        public ReadOnlyObservableConfigurationElementCollection Children
        {
            get
            {
                return GetChildren();
            }
        }

        /// <summary>
        /// Element"s parent
        /// </summary>
        public IConfigurationElement Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        /// <summary>
        /// Element indicating which level of element
        /// </summary>
        public int Depth
        {
            get; set;
        }

        /// <summary>
        /// Specifies the class name to use to create the element.
        /// </summary>
        [ConfigXMLField("typeof")]
        public String TypeOf
        {
            get; set;
        }

        /// <summary>
        /// Specifies the name of the element within the owning element"s collection that the 
        /// element configurationElement being created should be inserted into.
        /// </summary>        
        [ConfigXMLField("insertBefore")]
        public String InsertBefore
        {
            get; set;
        }

        /// <summary>
        /// Specifies the name of the element within the owning element"s collection that the 
        /// element being created should be inserted after.
        /// </summary>        
        [ConfigXMLField("insertAfter")]
        public String InsertAfter
        {
            get; set;
        }

        /// <summary>
        /// Specifies if the element being created should be inserted at the beginning of the owning element"s collection.
        /// </summary>        
        [ConfigXMLField("insertAtBeginning")]
        public Boolean InsertAtBeginning
        {
            get; set;
        }

        /// <summary>
        /// Specifies if the element being created should be inserted at the end of the owning element"s collection.
        /// </summary>        
        [ConfigXMLField("insertAtEnd")]
        public Boolean InsertAtEnd
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value to indicate if this class should be sorted by the element index
        /// </summary>         
        [ConfigXMLField("orderByIndex")]
        public Boolean OrderByIndex
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value to indicate the element index of a node
        /// </summary>         
        [ConfigXMLField("elementIndex")]
        public Int32 ElementIndex
        {
            get; set;
        }

        /// <summary>
        /// Control label
        /// </summary>
        [ConfigXMLField("label")]
        public String Label
        {
            get; set;
        }

        /// <summary>
        /// Flag to determine if this element is the default element amongst other similar elements
        /// </summary>
        [ConfigXMLField("isDefault")]
        public bool IsDefault
        {
            get { return _IsDefault; }
            set { _IsDefault = value; }
        }

        /// <summary>
        /// Contains the value of a node name / value pair
        /// </summary>        
        [ConfigXMLField("value")]
        public String Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// Contains the key used toIdentify the Node in the report
        /// </summary>
        [ConfigXMLField("reportKey")]
        public String ReportKey
        {
            get; set;
        }

        /// <summary>
        /// Contains the label displayed in the UI for the data contained in the report
        /// </summary>
        [ConfigXMLField("reportLabel")]
        public String ReportLabel
        {
            get; set;
        }
        #endregion

        #region Constructor

        public ConfigurationElement()
        {
            InsertAfter = String.Empty;
            InsertBefore = String.Empty;
            InsertAtBeginning = false;
            InsertAtEnd = false;
            OrderByIndex = false;
            // ElementIndex -1 means unset; unset elements sort before every indexed one when
            // OrderByIndex is true.
            ElementIndex = -1;
            _Children = new ConfigurationElementCollection();
        }

        public ConfigurationElement(String elementName)
            : this()
        {
            Util.Guard.StringNotNullOrEmpty(elementName, "elementName");
            Name = elementName;
            OrderByIndex = false;
            ElementIndex = -1;
        }
        #endregion

        #region IConfigurationElement Members
       
        /// <summary>
        /// Removes an element from the element collection based on a specific index
        /// </summary>
        /// <param name="position">Index position of the element to remove</param>
        public void RemoveElement(int position)
        {
            // The index refers to insertion order in the underlying collection, not to the ordered
            // view.
            _Children.RemoveAt(position);
            _ReadCollectionDirty = true;
        }


        /// <summary>
        /// Returns a collection of child elements
        /// </summary>
        /// <returns>A collection of child elements</returns>
        public virtual ReadOnlyObservableConfigurationElementCollection GetChildren()
        {
            // The cached view is reused until a mutation marks it dirty; ordered views are rebuilt
            // on every call.
            if (!OrderByIndex)
            {
                //Lazy loading the Read Only Collections. This will help reduce the number 
                //of unnecessary allocations 
                if (_ReadCollectionDirty || _ReadOnlyCollection == null)
                {
                    _ReadOnlyCollection = ReadOnlyObservableConfigurationElementCollection.ToReadOnlyCollection(_Children);
                    _ReadCollectionDirty = false;
                }

                return _ReadOnlyCollection;
            }

            return GetOrderedChildrenCollection();
        }

        /// <summary>
        /// Returns a collection of child elements ordered by the index value
        /// </summary>
        /// <returns>A collection of child elements</returns>
        protected virtual ReadOnlyObservableConfigurationElementCollection GetOrderedChildrenCollection()
        {


            // OrderBy is stable, so children with equal ElementIndex keep their insertion order.
            var sortedEnum = _Children.OrderBy(item => item.ElementIndex);
            ConfigurationElementCollection orderedCollection = new ConfigurationElementCollection();
            if (sortedEnum != null)
            {
                foreach (IConfigurationElement configElement in sortedEnum)
                {
                    orderedCollection.Add(configElement);
                }
            }

            return ReadOnlyObservableConfigurationElementCollection.ToReadOnlyCollection(orderedCollection);
        }

        /// <summary>
        /// Gets the element matching the key specified
        /// </summary>
        /// <param name="elementName">Key of the element to lookup</param>
        /// <returns></returns>
        public IConfigurationElement GetElement(String elementName)
        {
            Util.Guard.StringNotNullOrEmpty(elementName, "elementName");
            IConfigurationElement configurationElement = null;

            if (null != _Children)
            {
                if (_Children.Contains(elementName))
                    configurationElement = _Children[elementName];
            }

            return configurationElement;
        }

        /// <summary>
        /// Checks to see if the element matching name is found in the collection
        /// </summary>
        /// <param name="elementName">Node Name</param>
        /// <returns></returns>
        public Boolean ContainsElement(String elementName)
        {
            Util.Guard.StringNotNullOrEmpty(elementName, "elementName");
            Boolean isContained = false;

            if (null != _Children)
            {
                isContained = _Children.Contains(elementName);
            }

            return isContained;
        }


        /// <summary>
        /// Removes an element from the current element"s child element collection
        /// </summary>
        /// <param name="elementName">Element to remove</param>
        public void RemoveElement(String elementName)
        {
            Util.Guard.StringNotNullOrEmpty(elementName, "elementName");

            if (ContainsElement(elementName))
            {
                IConfigurationElement configurationElement = _Children[elementName];

                RemoveElement(configurationElement);
            }
        }

        /// <summary>
        /// Removes an element from the current element"s child element collection
        /// </summary>
        /// <param name="configurationElement">Element to remove</param>
        public void RemoveElement(IConfigurationElement configurationElement)
        {
            Util.Guard.ArgumentNotNull(configurationElement, "configurationElement");

      //     Remove the element and all it"s children
            if (ContainsElement(configurationElement.Name))
            {
                // Removal is by name, so any child with the same name is removed even if it is a
                // different object.
                _Children.Remove(configurationElement.Name);
                _ReadCollectionDirty = true;
            }
        }        

        /// <summary>
        /// Returns the number of elements
        /// </summary>
        /// <returns>Number of elements</returns>
        public Int32 GetElementCount()
        {
            return _Children.Count;
        }

        /// <summary>
        /// Adds an element to the configuration collection
        /// </summary>
        /// <param name="configurationElement">Element to add</param>
        public void AddElement(IConfigurationElement configurationElement)
        {
            Util.Guard.ArgumentNotNull(configurationElement, "configurationElement");
            // Names are unique keys: adding a name that exists replaces the old element and moves
            // it to the end.
            _ReadCollectionDirty = true;
            if ( _Children.Contains(configurationElement.Name))
            {
                IConfigurationElement existingElement = _Children[configurationElement.Name];
                RemoveElement(configurationElement);

                if (configurationElement is ConfigurationElement && existingElement is ConfigurationElement)
                {
                    ConfigurationElement elementConfigElement = configurationElement as ConfigurationElement;
                    ConfigurationElement existingConfigElement = existingElement as ConfigurationElement;

                    // The replacement takes over the existing element's children, so a later file
                    // can redefine a node's attributes without losing what was loaded under it.
                    elementConfigElement._Children = existingConfigElement._Children;
                }


            }

            _Children.Add(configurationElement);
        }

        public void InsertElement(int index, IConfigurationElement configElement)
        {
            _ReadCollectionDirty = true;
            // Throws ArgumentException when the name already exists, unlike AddElement which
            // replaces.
            _Children.Insert(index, configElement);
        }

        public override String ToString()
        {
            return Name;
        }

        #endregion

        public override Int32 GetHashCode()
        {
            // Throws when Name is null; hashing and equality use only Name, so same-named elements
            // are equal.
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if( Name == null)
            {
                return false;
            }

            if((obj as ConfigurationElement) == null)
            {
                return false;
            }

            return Name.Equals((obj as ConfigurationElement).Name);
        }

        public virtual void Initialize()
        {
        }

        #region IDisposable Members
        /// <summary>
        /// Default implementation for the IDisposable implementaiton. This method implements 
        /// the typical pattern to dispose this class and its member fields.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing an element disposes its whole subtree through the child collection.
        /// </summary>
        protected virtual void Dispose(Boolean isDisposable)
        {
            if (isDisposable)
            {
                if (_Children != null)
                {
                    _Children.Dispose();
                    _Children = null;
                }

                if (_ReadOnlyCollection != null)
                {
                    _ReadOnlyCollection.Dispose();
                    _ReadOnlyCollection = null;
                }

            }
        }

        #endregion
    }
    #endregion

    #region ConfigurationCollection

    /// <summary>
    /// Keyed collection of configuration elements, keyed by element name
    /// </summary>
    [Serializable]
    public class ConfigurationElementCollection : System.Collections.ObjectModel.KeyedCollection<String, IConfigurationElement>, IDisposable
    {

        public ConfigurationElementCollection()
            : base()
        {
        }

        protected override String GetKeyForItem(IConfigurationElement item)
        {
            return item.Name;
        }

        /// <summary>
        /// Converts a ConfigurationCollection to an object array
        /// </summary>
        /// <returns>ConfigurationCollection converted to object array</returns>
        public ConfigurationElement[] ToArray()
        {            
            ConfigurationElement[] list = new ConfigurationElement[Count];

            for( int x =0;x < Count; x++)
            {
                // Items that are not ConfigurationElement appear as null entries, keeping the
                // array length equal to Count.
                list[x] = Items[x] as ConfigurationElement;
            }                       

            return list;
        }

        #region Disposable implementation 
        /// <summary>
        /// Default IDisposable implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                var childElements = GetEnumerator();

                if (childElements != null)
                {
                    while (childElements.MoveNext())
                    {
                        var currentChild = childElements.Current as IConfigurationElement;
                        if (currentChild != null)
                        {
                            currentChild.Dispose();
                            currentChild = null;
                        }
                    }
                }

                // Children are disposed first and then removed, leaving the collection empty but
                // usable.
                ClearItems();
            }
        }

        #endregion
    }
    #endregion
}
