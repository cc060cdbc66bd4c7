using System.Collections.Generic;
using System.Runtime.Serialization;
using SOLRELIO.Data;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// Serializable list of item results, with the array converters to and from ItemResult. Null
    /// entries keep their position in both directions, so result N still belongs to item N.
    /// </summary>
    [CollectionDataContract]
    public class WcfItemResultCollection : List<WcfItemResult>
    {
        /// <summary>
        /// Null in gives null out.
        /// </summary>
        public static ItemResult[] CloneToItemResultArray(WcfItemResult[] wcfItemResults)
        {
            if (wcfItemResults == null)
            {
                return null;
            }

            // The result has the source's length, so an empty array gives an empty array and index
            // i always maps to index i.
            var itemResults = new ItemResult[wcfItemResults.Length];
            for (int i = 0; i < wcfItemResults.Length; i++)
            {
                // Nulls are kept in place rather than dropped, unlike CloneWcfItemCollection,
                // because position carries the pairing with the request.
                itemResults[i] = wcfItemResults[i] == null ? null : wcfItemResults[i].CloneToItemResult();
            }

            return itemResults;
        }

        /// <summary>
        /// Null in gives null out.
        /// </summary>
        public static WcfItemResult[] CloneToWcfItemResultArray(ItemResult[] itemResults)
        {
            if (itemResults == null)
            {
                return null;
            }

            var wcfItemResults = new WcfItemResult[itemResults.Length];
            for (int i = 0; i < itemResults.Length; i++)
            {
                // CloneToWcfItemResult already returns null for a null element, so no separate
                // check is needed.
                wcfItemResults[i] = WcfItemResult.CloneToWcfItemResult(itemResults[i]);
            }

            return wcfItemResults;
        }
    }
}
