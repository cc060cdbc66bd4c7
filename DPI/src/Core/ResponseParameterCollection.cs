using System.Collections.ObjectModel;

namespace SOLRELIO.Core
{
    /// <summary>
    /// ResponseParameterCollection inherits the KeyedCollection class, which creates a collection of parameters used for creating a response strucure.  
    /// It is an array indexed by the parameter's Name which is the unique key.
    /// </summary>
    public class ResponseParameterCollection : KeyedCollection<string, IParameter>
    {
        /// <summary>
        /// GetKeyForItem override of the KeyedCollection base class.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override string GetKeyForItem(IParameter item)
        {
            // The Name is the key, so a duplicate Name throws when added. Items are also kept in
            // insertion order.
            return item.Name;
        }
    }
}
