using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Interface <see cref="IConfigurationElement"/>
    /// </summary>
    public interface IConfigurationElement : IDisposable
    {
        /// <summary>
        /// Gets the name of the configuration element
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the child configuration element
        /// </summary>
        ReadOnlyObservableConfigurationElementCollection Children { get; }

        /// <summary>
        /// Gets or sets the parent configuration element
        /// </summary>
        IConfigurationElement Parent { get; set; }

        /// <summary>
        /// Gets or sets the depth of a configuration element
        /// </summary>
        int Depth { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a configuration element should be included in the resulting section
        /// </summary>
        string IncludeIf { get; set; }

        /// <summary>
        /// Gets or sets the hiearachy of this configuration element
        /// </summary>
        string TypeOf { get; set; }

        /// <summary>
        /// Gets or sets a value indicating where the new configuration element should be placed
        /// </summary>
        string InsertBefore { get; set; }

        /// <summary>
        /// Gets or sets a value indicating where the new configuration element should be placed
        /// </summary>
        string InsertAfter { get; set; }

        /// <summary>
        /// Gets or sets where the new configuration element should be placed
        /// </summary>
        bool InsertAtBeginning { get; set; }

        /// <summary>
        /// Gets or sets where the new configuration element should be placed
        /// </summary>
        bool InsertAtEnd { get; set; }

        /// <summary>
        /// Gets or sets the index of a configuration element during inserting
        /// </summary>
        int ElementIndex { get; set; }


        /// <summary>
        /// Gets the child configuration element for the particular element name given in the parameter
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns>Returns a configuration element for the specific element name parameter</returns>
        IConfigurationElement GetElement(string elementName);

        /// <summary>
        /// Determines whether an Configurationelemente contains the specified element name
        /// </summary>
        /// <param name="elementName">Specifies an element name to find</param>
        /// <remarks><para><c>ContainsElement</c> determines whether or not a configuration exists</para></remarks>
        /// <returns>Returns true if an element exists on given element name parameter, other wise false</returns>
        bool ContainsElement(string elementName);

        /// <summary>
        /// Removes the specific child configuration element from the collection
        /// </summary>
        /// <param name="elementName">Specifies an element name to remove</param>
        void RemoveElement(string elementName);

        /// <summary>
        /// Removes the specific child configuration element from the collection
        /// </summary>
        /// <param name="configElement">Specifies an element object to remove</param>
        void RemoveElement(IConfigurationElement configElement);


        /// <summary>
        /// Adds the specific child configuration element from the collection
        /// </summary>
        /// <param name="configElement">Specifies an element object to add</param>
        void AddElement(IConfigurationElement configElement);

        /// <summary>
        /// Inserts the specific child configuration element from the collection
        /// </summary>
        /// <param name="index">The index to insert the element in given position</param>
        /// <param name="configElement">Specifies an element object to insert</param>
        void InsertElement(int index, IConfigurationElement configElement);

        /// <summary>
        /// Removes the specific child configuration element from the collection based o position
        /// </summary>
        void RemoveElement(int position);

        /// <summary>
        /// Gets the child configuration element count
        /// </summary>
        /// <returns>Returns the no. of child configuration elements</returns>
        int GetElementCount();
    }
}
