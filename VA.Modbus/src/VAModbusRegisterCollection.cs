using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using PRINENOR.Modbus.Base;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// Represents collection of VAModbusRegister types
    /// </summary>
    public class VAModbusRegisterCollection : KeyedCollection<Int16, VAModbusRegister>, IDisposable
    {
        /// <summary>
        /// Creates instance of VAModbusRegisterCollection type
        /// </summary>
        public VAModbusRegisterCollection()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes collection content
        /// </summary>
        private void Initialize()
        {
            // Builds 258 registers: addresses 1000 through 1255 (256 entries), then 44 and 8. Keys
            // are addresses, so adding an address already present throws ArgumentException.
            VAModbusRegister resgister = null;
            for (Int16 i = 1000; i < 1256; i++)
            {
                resgister = new VAModbusRegister(i, (Byte[])null);
                this.Add(resgister);
            }

            resgister = new VAModbusRegister(44, (Byte[])null);
            this.Add(resgister);

            // Only register 8 starts with a two-byte zero value; the others start with null data.
            VAModbusRegister stateSaveRegister = new VAModbusRegister(8, (Byte[])new Byte[] { 0, 0 });
            this.Add(stateSaveRegister);


        }

        /// <summary>
        /// Gets key for current VAModbusRegister item
        /// </summary>
        /// <param name="item">Modbus register item</param>
        /// <returns>Address of modbus register as key</returns>
        protected override Int16 GetKeyForItem(VAModbusRegister item)
        {
            return item.Address;
        }


        /// <summary>
        /// Disposes VAModbusRegisterCollection object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Executes cleaning 
        /// </summary>
        /// <param name="isDisposable"></param>
        private void Dispose(Boolean isDisposable)
        {
            if (isDisposable)
            {
                IEnumerator<VAModbusRegister> enetMF = this.GetEnumerator();
                while (enetMF.MoveNext())
                {
                    System.Threading.Thread.Sleep(1);
                }
                // Empties the collection; Initialize runs only from the constructor, so it stays
                // empty unless items are added again.
                this.ClearItems();
            }
        }
    }
}
