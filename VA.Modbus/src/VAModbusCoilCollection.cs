/*
 * Builds a keyed list of Modbus coil definitions that anyone can look up by each coil's CoilNO.
 * The constructor fills it with a fixed set of sixteen coils, and Dispose empties it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using PRINENOR.Modbus.Base;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// Represents the collection of VAModbusCoil types
    /// </summary>
    public class VAModbusCoilCollection : KeyedCollection<Int16, VAModbusCoil>, IDisposable
    {
        /// <summary>
        /// Creates instance of VAModbusCoilCollection type
        /// </summary>
        public VAModbusCoilCollection()
        {
            // Filling in the constructor means every new instance already holds the full coil set.
            Initialize();
        }

        /// <summary>
        /// Gets key for item
        /// </summary>
        /// <param name="item">Modbus coil for which key will be generated</param>
        /// <returns>Key for coil object as item</returns>
        protected override Int16 GetKeyForItem(VAModbusCoil item)
        {
            // This key drives indexer lookups. KeyedCollection throws ArgumentException when an
            // added item's key is already present, so each coil below must have a distinct CoilNO
            // or construction fails.
            return item.CoilNO;
        }

        /// <summary>
        /// Adds the coils in a fixed order. Index-based access (Items, this[int] through
        /// Collection) follows this order, while key lookups do not depend on it.
        /// </summary>
        private void Initialize()
        {
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlSensorInputReset, false, 1000, 8));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlWindSpeedDetection, false, 1000, 9));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlBadWeather, true, 1000, 10));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlTemperatureChanged, false, 1000, 11));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindElevationControlSensorInputReset, false, 1006, 13));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindRepeatOpenClose, false, 1005, 4));
            this.Add(new VAModbusCoil(VAModbusCoilID.DeadZoneStartedTimeMeasuring, false, 1229, 4));
            this.Add(new VAModbusCoil(VAModbusCoilID.DeadZoneSensorOpenCloseWatchDog, false, 1229, 1));
            this.Add(new VAModbusCoil(VAModbusCoilID.DeadZoneResetting, false, 1229, 5));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlClose, false, 1000, 12));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlOpen, false, 1000, 13));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlZeroPosition, false, 1000, 14));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindTiltControlRainDetection, false, 1004, 15));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindElevationControlRainDetection, false, 1007, 15));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindElevationControWindDetection, false, 1007, 11));
            this.Add(new VAModbusCoil(VAModbusCoilID.BlindElevationControlWindForced, false, 1007, 12));
        }

        /// <summary>
        /// Disposes VAModbusCoilCollection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Only the true path does any work. Dispose passes true, so calling it always clears the
        /// items.
        /// </summary>
        private void Dispose(Boolean isDisposable)
        {
            if (isDisposable)
            {
                // The walk pauses at least 1 ms per item, so disposing the sixteen coils takes at
                // least 16 ms before clearing.
                IEnumerator<VAModbusCoil> enetMF = this.GetEnumerator();
                while (enetMF.MoveNext())
                {
                    System.Threading.Thread.Sleep(1);
                }
                // ClearItems empties both the item list and the key lookup, so later key lookups
                // find nothing.
                this.ClearItems();
            }
        }
    }
}
