/*
 * Fills a keyed collection with one object for each ObjectID from -2000 to 1999, then swaps the
 * entry for 44 with a named one. Disposing it walks the items and then empties the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PRINENOR.XTERS232
{
    public class VAXTERS232ObjectCollection : KeyedCollection<short, VAXTERS232Object>, IDisposable
    {
        public VAXTERS232ObjectCollection():base()
        {
            Initialize();
        }

        void Initialize()
        {
            VAXTERS232Object obj = null;
            // The upper bound is exclusive, so this adds 4000 entries, from -2000 to 1999.
            for (short i = (short)-2000; i < (short)2000; i++)
            {
                obj = new VAXTERS232Object(i, string.Empty, null);
                this.Add(obj);
            }

            //// Can not be assigned through auto assignment, therefore manually assigned
            obj = new VAXTERS232Object((short)44,   "Software Version ID", null);
            // Key 44 already exists from the loop, and adding a duplicate key would throw, so it
            // is removed first.
            this.Remove((short)44);
            this.Add(obj);
        }

        /// <summary>
        /// Each item's ObjectID is its lookup key, so every ObjectID must be unique.
        /// </summary>
        protected override short GetKeyForItem(VAXTERS232Object item)
        {
            return item.ObjectID;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool isDisposable)
        {
            if (true == isDisposable)
            {
                var enumerator = this.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    VAXTERS232Object item = enumerator.Current;
                    System.Threading.Thread.Sleep(1);
                }

                this.ClearItems();
            }
        }
    }
}
