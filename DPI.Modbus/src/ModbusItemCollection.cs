using System.Collections.Generic;
using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Item lists looked up by tag name. Dispose only empties the list and does not dispose the
    /// elements it held.
    /// </summary>
    public class ModbusItemList<T> : List<T>, IDisposable where T : ModbusItem
    {
        /// <summary>
        /// Linear scan with an ordinal, case-sensitive comparison of Tag.Name. Returns the first
        /// matching index, or -1 when nothing matches, including on an empty list.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // An element whose Tag is null throws NullReferenceException here instead of being
                // skipped.
                if (this[i].Tag.Name == name)
                    return i;
            }

            return -1;
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the list, so calling Dispose more than once does nothing further.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                this.Clear();
            }
        }

        #endregion
    }

    /// <summary>
    /// These are non-generic names for the list of each item kind. They add no members to
    /// ModbusItemList.
    /// </summary>
    public class ModbusItemCollection : ModbusItemList<ModbusItem>
    {
    }

    public class ModbusItemResultCollection : ModbusItemList<ModbusItemResult>
    {
    }

    public class ModbusItemValueCollection : ModbusItemList<ModbusItemValue>
    {
    }

    public class ModbusItemValueResultCollection : ModbusItemList<ModbusItemValueResult>
    {
    }
}
