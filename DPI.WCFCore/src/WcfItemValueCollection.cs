/*
 * Keyed collection of WcfItemValue indexed by Name, with a text dump and conversions to and from
 * ItemValueCollection.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text;
using SOLRELIO.Data;
using System;

namespace SOLRELIO.WCFCore
{
    [CollectionDataContract]
    public class WcfItemValueCollection : KeyedCollection<String, WcfItemValue>
    {
        /// <summary>
        /// The key is the item's Name, so adding two values with the same name throws, and adding a
        /// null item fails when its name is read.
        /// </summary>
        protected override string GetKeyForItem(WcfItemValue item)
        {
            return item.Name;
        }

        /// <summary>
        /// Writes one line per item, such as "Speed = 1500". A null value prints as "Speed =  Null
        /// ", with the extra spaces kept.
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

        public ItemValueCollection CloneToItemValueCollection()
        {
            var itemValueCollection = new ItemValueCollection();
            foreach (var wcfCollection in this)
            {
                var itemValue = wcfCollection.CloneToItemValue();
                itemValueCollection.Add(itemValue);
            }

            return itemValueCollection;
        }

        /// <summary>
        /// Null entries are skipped before conversion, so the result can be shorter than the
        /// source; three values with one null give two.
        /// </summary>
        public static WcfItemValueCollection CloneWcfItemValueCollection(ItemValueCollection itemValueCollection)
        {
            if (itemValueCollection == null)
            {
                return null;
            }

            var wcfItemValueColl = new WcfItemValueCollection();
            foreach (var itemValue in itemValueCollection)
            {
                if (itemValue != null)
                {
                    var wcfItemValue = WcfItemValue.CloneToWcfItemValue(itemValue);
                    wcfItemValueColl.Add(wcfItemValue);
                }
            }

            return wcfItemValueColl;
        }
    }
}
