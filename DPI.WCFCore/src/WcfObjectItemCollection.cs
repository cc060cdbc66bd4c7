/*
 * Converts between this contract-facing collection of items and ObjectItemCollection, in both
 * directions, one item at a time through each item's own clone method. Items are keyed by Name,
 * and the dictionary overload repeats the conversion per device key.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using SOLRELIO.Data;

namespace SOLRELIO.WCFCore
{
    /// <summary />
    [CollectionDataContract]
    public class WcfObjectItemCollection : KeyedCollection<string, WcfObjectItem>
    {
        /// <summary />
        protected override string  GetKeyForItem(WcfObjectItem item)
        {
            // Name is the lookup key, so adding a second item whose Name is already present throws
            // ArgumentException.
            return item.Name;
        }
        /// <summary />
        public override string ToString()
        {
            // The base class does not override ToString, so this yields ", " followed by the
            // collection's full type name.
            return ", " + base.ToString();
        }
        /// <summary />
        public void AddItem(WcfObjectItem objectItem)
        {
            Add(objectItem);
        }
        /// <summary />
        public int IndexOf(string name)
        {
            // Linear scan in insertion order with ordinal string equality; gives -1 when no item
            // matches, e.g. on an empty collection.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name)
                    return i;
            }

            return -1;
        }
        /// <summary />
        public WcfObjectItem[] ToArray()
        {
            // Copies the items into a new array in insertion order.
            return System.Linq.Enumerable.ToArray(this);
        }
        /// <summary />
        public ObjectItemCollection CloneToObjectItemCollection()
        {
            ObjectItemCollection clonedCollection = new ObjectItemCollection();

            foreach (WcfObjectItem wcfObjectItem in this)
            {
                // Each item is converted separately, so the result keeps the same order and count.
                ObjectItem objectItem = wcfObjectItem.CloneToObjectItem();
                clonedCollection.Add(objectItem);
            }

            return clonedCollection;
        }
        /// <summary />
        public static WcfObjectItemCollection CloneWcfObjectItemCollection(ObjectItemCollection objectItemCollection)
        {
            WcfObjectItemCollection clonedCollection = new WcfObjectItemCollection();

            // A null source yields an empty collection instead of throwing.
            if (objectItemCollection != null)
            {
                foreach (ObjectItem objectItem in objectItemCollection)
                {
                    WcfObjectItem wcfObjectItem = WcfObjectItem.CloneToWcfObjectItem(objectItem);
                    clonedCollection.Add(wcfObjectItem);
                }
            }
            return clonedCollection;
        }
        /// <summary />
        public static System.Collections.Generic.Dictionary<string, WcfObjectItemCollection> CloneWcfObjectItemCollection(System.Collections.Generic.Dictionary<string, ObjectItemCollection> objectItemCollection)
        {
            System.Collections.Generic.Dictionary<string, WcfObjectItemCollection> clonedCollection = new System.Collections.Generic.Dictionary<string, WcfObjectItemCollection>();
            // A null dictionary likewise gives an empty dictionary.
            if (objectItemCollection == null) return clonedCollection;

            foreach (string device in objectItemCollection.Keys)
            {
                WcfObjectItemCollection wcfObjectCollection = new WcfObjectItemCollection();
                foreach (ObjectItem objectItem in objectItemCollection[device])
                {
                    WcfObjectItem wcfObjectItem = WcfObjectItem.CloneToWcfObjectItem(objectItem);
                    wcfObjectCollection.Add(wcfObjectItem);
                }
                // Each device key is carried over unchanged with its own freshly converted
                // collection.
                clonedCollection.Add(device, wcfObjectCollection);
            }
            return clonedCollection;
        }
    }
}
