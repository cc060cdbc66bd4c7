/*
 * Builds a lookup of LowLevelObject instances keyed by parameter ID from the blocks of an Ads
 * definition. Create loads every block's parameters, tagging each object with its block and tab
 * names. After loading, the list is read-only from outside: objects are fetched by ID, checked
 * with ContainsID or enumerated.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;

    public class ObjectList : IEnumerable<LowLevelObject>
    {
        private Dictionary<int, LowLevelObject> lowLevelObjects;

        private ObjectList()
        {
            this.lowLevelObjects = new Dictionary<int, LowLevelObject>();
        }

        public static ObjectList Create(Ads ads)
        {
            if (ads == null)
            {
                throw new ArgumentNullException("ads");
            }

            var obj = new ObjectList();
            obj.Load(ads);
            return obj;
        }

        /// <summary>
        /// A missing ID throws KeyNotFoundException; use ContainsID first when the ID may be
        /// absent.
        /// </summary>
        public LowLevelObject this[int index]
        {
            get
            {
                return this.lowLevelObjects[index];
            }
        }

        public int Count
        {
            get
            {
                return this.lowLevelObjects.Count;
            }
        }

        public bool ContainsID(int ID)
        {
            if (this.lowLevelObjects.ContainsKey(ID))
            {
                return true;
            }

            return false;
        }

        private void Load(Ads ads)
        {
            this.LoadObjects(ads);
        }

        private void LoadObjects(Ads ads)
        {
            if (ads == null)
            {
                throw new ArgumentNullException("ads");
            }

            try
            {
                ads.Blocks.ForEach(block =>
                {
                    string blockName = block.Block;
                    string tabName = block.Tab;

                    block.Params.ToList().ForEach(blockParam =>
                    {
                        short lenght;

                        // A Size that parses as a short gives a fixed-length object of that size;
                        // anything else, including an empty or missing value, gives a
                        // variable-length object with an empty buffer. A negative Size makes
                        // Create throw.
                        if (short.TryParse(blockParam.Size, out lenght))
                        {
                            // Dictionary.Add throws ArgumentException on a repeated ID, so the IDs
                            // must be unique across all blocks.
                            this.lowLevelObjects.Add(blockParam.ID, LowLevelObject.Create(blockParam.ID, true, lenght, blockParam.AdsBlockParamType, blockParam.Flags, blockParam.PasswordLevel, blockName, tabName));
                        }
                        else
                        {
                            this.lowLevelObjects.Add(blockParam.ID, LowLevelObject.Create(blockParam.ID, false, null, blockParam.AdsBlockParamType, blockParam.Flags, blockParam.PasswordLevel, blockName, tabName));
                        }
                    });
                });
            }
            catch (Exception)
            {
                // Any failure from Create or Add is rethrown unchanged, so loading stops at the
                // first bad parameter.
                throw;
            }
        }

        public IEnumerator<LowLevelObject> GetEnumerator()
        {
            // Enumerates the dictionary values, so the order is the dictionary's order and not
            // guaranteed to be the definition order.
            return (IEnumerator<LowLevelObject>)this.lowLevelObjects.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)this.lowLevelObjects.Values.GetEnumerator();
        }
    }
}
