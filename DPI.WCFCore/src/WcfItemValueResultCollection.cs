/*
 * Keyed collection of WcfItemValueResult indexed by Name, with lookups, a text dump and
 * conversions to ItemValueResultCollection and to and from arrays. Item conversion is done by
 * CloneToItemValueResult and CloneToWcfItemValueResult on WcfItemValueResult. The array converters
 * differ on nulls: the one toward ItemValueResult drops null entries, while the one toward
 * WcfItemValueResult keeps one slot per source entry.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Data;
using System;

namespace SOLRELIO.WCFCore
{
    [CollectionDataContract]
    public class WcfItemValueResultCollection : KeyedCollection<String, WcfItemValueResult>
    {
        protected override string GetKeyForItem(WcfItemValueResult item)
        {
            return item.Name;
        }

        /// <summary>
        /// True only when the name is present and both the stored item and its Value are non-null;
        /// a stored item whose Value is null counts as not valid.
        /// </summary>
        public bool HasValidValue(string name)
        {
            if (Contains(name) && this[name] != null && this[name].Value != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same layout as the item value dump: one "Name = value" line per item, with null values
        /// written as " Null ".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var itemValue in this)
            {
                sb.Append(itemValue.Name);
                sb.Append(" = ");

                if (itemValue.Value == null)
                {
                    sb.Append(" Null ");
                }
                else
                {
                    sb.Append(itemValue.Value.ToString());
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the items in collection order as a new array, using LINQ over the enumerator.
        /// </summary>
        public WcfItemValueResult[] ToArray()
        {
            return Enumerable.ToArray(this);
        }

        public ItemValueResultCollection CloneToItemValueCollection()
        {
            var itemValueCollection = new ItemValueResultCollection();
            foreach (var wcfCollection in this)
            {
                var itemValue = wcfCollection.CloneToItemValueResult();
                itemValueCollection.Add(itemValue);
            }

            return itemValueCollection;
        }

        /// <summary>
        /// Copies the array into a list, converts each non-null entry and skips nulls, so an input
        /// of [a, null, b] yields a two-element array.
        /// </summary>
        public static ItemValueResult[] CloneToItemValueResultArray(WcfItemValueResult[] wcfItemValueArray)
        {
            if (wcfItemValueArray == null)
            {
                return null;
            }

            var wcfItemValueCollection = new List<WcfItemValueResult>(wcfItemValueArray);
            var itemValueResultCollection = new List<ItemValueResult>();
            foreach (var wcfItem in wcfItemValueCollection)
            {
                if (wcfItem != null)
                {
                    var itemValueResult = wcfItem.CloneToItemValueResult();
                    itemValueResultCollection.Add(itemValueResult);
                }
            }

            return itemValueResultCollection.ToArray();
        }

        /// <summary>
        /// Each add goes through the Name key, so converted results that share a Name make Add
        /// throw.
        /// </summary>
        public static WcfItemValueResultCollection CloneToWcfItemValueResultCollection(ItemValueResultCollection itemValueResultCollection)
        {
            if (itemValueResultCollection == null)
            {
                return null;
            }

            var wcfItemValueColl = new WcfItemValueResultCollection();
            foreach (var itemValue in itemValueResultCollection)
            {
                var wcfItemValue = WcfItemValueResult.CloneToWcfItemValueResult(itemValue);
                wcfItemValueColl.Add(wcfItemValue);
            }

            return wcfItemValueColl;
        }

        /// <summary>
        /// Fills slot i from source index i, so the array length always equals the source Count.
        /// </summary>
        public static WcfItemValueResult[] CloneToWcfItemValueResultArray(ItemValueResultCollection itemValueResultCollection)
        {
            if(itemValueResultCollection == null)
            {
                return null;
            }

            var wcfItemValueResultArray = new WcfItemValueResult[itemValueResultCollection.Count];
            for(int i = 0;i<itemValueResultCollection.Count;i++)
            {
                var itemValueResult = itemValueResultCollection[i];
                wcfItemValueResultArray[i] = WcfItemValueResult.CloneToWcfItemValueResult(itemValueResult);
            }

            return wcfItemValueResultArray;
        }
    }
}
