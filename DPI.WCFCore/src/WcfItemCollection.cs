using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SOLRELIO.Data;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// Items keyed by Name, as ItemCollection is. Two items with the same name cannot both be
    /// added.
    /// </summary>
    [CollectionDataContract]
    public class WcfItemCollection : KeyedCollection<String, WcfItem>
    {
        /// <summary>
        /// A null item throws NullReferenceException here on Add. An item whose Name is null is
        /// stored but cannot be found by key.
        /// </summary>
        protected override string GetKeyForItem(WcfItem item)
        {
            return item.Name;
        }

        /// <summary>
        /// Produces items in the same order.
        /// </summary>
        public ItemCollection CloneToItemCollection()
        {
            var itemCollection = new ItemCollection();
            foreach (var wcfItem in this)
            {
                // The order of this collection is kept in the result.
                itemCollection.Add(wcfItem.CloneToItem());
            }

            return itemCollection;
        }

        /// <summary>
        /// Null in gives null out. Null source items are dropped.
        /// </summary>
        public static WcfItemCollection CloneWcfItemCollection(ItemCollection itemCollection)
        {
            if (itemCollection == null)
            {
                return null;
            }

            var wcfItemCollection = new WcfItemCollection();
            foreach (var item in itemCollection)
            {
                // Skipping nulls is required, because Add would call GetKeyForItem and dereference
                // them.
                if (item != null)
                {
                    // Two source items with the same Name make this Add throw ArgumentException,
                    // and the partly filled collection is discarded.
                    wcfItemCollection.Add(WcfItem.CloneToWcfItem(item));
                }
            }

            return wcfItemCollection;
        }
    }
}
