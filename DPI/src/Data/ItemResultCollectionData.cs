using System.Collections.Generic;


namespace SOLRELIO.Data
{
    /// <summary>
    /// A wrapper class for Dictionary<string, ItemResult>. Can be used to explicitly enumerate all
    /// items in a given group (not typed) where the group name is string
    /// </summary>
    public class ItemResultCollectionData : Dictionary<string, ItemResult>
    {
   }
}
