/*
 * Base for frame builders that holds a HART data source and two tables mapping each register
 * location type to the Modbus function code used to read or write it. The constructor fills the
 * read table for all four location types but the write table only for coils and holding registers.
 * Dispose empties and drops both tables and the data source reference.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Configuration;
using SOLRELIO.Core;

namespace SOLRELIO.HART
{
    public class FrameBuilderBase : IDisposable
    {
        protected IHartDataSource _DataSource = null;
        protected Dictionary<LocationType, byte> _LocationReadFunctionCodeMap = new Dictionary<LocationType, byte>();
        /// <summary>
        /// Input bits and input registers have no write entry, so indexing this table with them
        /// throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<LocationType, byte> _LocationWriteFunctionCodeMap = new Dictionary<LocationType, byte>();

        public FrameBuilderBase(IHartDataSource dataSource)
        {
            _DataSource = dataSource;
            _LocationReadFunctionCodeMap[LocationType.Coil] = ModbusFunctionCode.ReadCoils;
            _LocationReadFunctionCodeMap[LocationType.HoldingRegister] = ModbusFunctionCode.ReadHoldingRegisters;
            _LocationReadFunctionCodeMap[LocationType.InputBit] = ModbusFunctionCode.ReadDiscreteInputs;
            _LocationReadFunctionCodeMap[LocationType.InputRegister] = ModbusFunctionCode.ReadInputRegisters;
            _LocationWriteFunctionCodeMap[LocationType.Coil] = ModbusFunctionCode.WriteSingleCoil;
            _LocationWriteFunctionCodeMap[LocationType.HoldingRegister] = ModbusFunctionCode.WriteSingleRegister;
        }

        #region "Dispose"
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only when called with true; each field is checked for null first, so calling
        /// Dispose twice does nothing the second time.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_LocationReadFunctionCodeMap != null)
                {
                    _LocationReadFunctionCodeMap.Clear();
                    _LocationReadFunctionCodeMap = null;
                }
                if (_LocationWriteFunctionCodeMap != null)
                {
                    _LocationWriteFunctionCodeMap.Clear();
                    _LocationWriteFunctionCodeMap = null;
                }
                // The data source is given by the caller, so it is only released here, not
                // disposed.
                _DataSource = null;
            }
        }

        #endregion
    }
}
