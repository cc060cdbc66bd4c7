using System.Collections.ObjectModel;

namespace SOLRELIO.Core
{
    /// <summary>
    /// RequestParameterCollection inherits the KeyedCollection class, which creates a collection of parameters used for creating a request strucure.  
    /// It is an array indexed by the parameter's Name which is the unique key.
    /// </summary>
    public class RequestParameterCollection : KeyedCollection<string, IParameter>
    {
        /// <summary>
        /// GetKeyForItem override of the KeyedCollection base class.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Returns the key value for parameter item</returns>
        protected override string GetKeyForItem(IParameter item)
        {
            // The Name is the key, so adding two parameters with the same Name throws. A null Name
            // also throws on add.
            return item.Name;
        }
    }
}
