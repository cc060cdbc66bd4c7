using System;
using System.Collections.Generic;
using SOLRELIO.Configuration;
using SOLRELIO.Core;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Holds the data source and Modbus function codes keyed by location type, for derived frame
    /// builders.
    /// </summary>
    public class FrameBuilderBase : IDisposable
    {
        protected IFFDataSource _DataSource = null;
        protected Dictionary<LocationType, byte> _LocationReadFunctionCodeMap = new Dictionary<LocationType, byte>();
        protected Dictionary<LocationType, byte> _LocationWriteFunctionCodeMap = new Dictionary<LocationType, byte>();

        public FrameBuilderBase(IFFDataSource dataSource)
        {
            _DataSource = dataSource;
            // Read codes: 1 reads coils, 3 holding registers, 4 input registers.
            _LocationReadFunctionCodeMap[LocationType.Coil] = 1;
            _LocationReadFunctionCodeMap[LocationType.HoldingRegister] = 3;
            // Code 2 reads discrete inputs.
            _LocationReadFunctionCodeMap[LocationType.InputBit] = 2;
            _LocationReadFunctionCodeMap[LocationType.InputRegister] = 4;
            // Only Coil and HoldingRegister are writable; looking up another type here throws
            // KeyNotFoundException. Codes 5 and 6 write a single coil or register.
            _LocationWriteFunctionCodeMap[LocationType.Coil] = 5;
            _LocationWriteFunctionCodeMap[LocationType.HoldingRegister] = 6;
        }

        #region "Dispose"
        /// <summary>
        /// Calling Dispose twice does no harm, since each field is checked for null before it is
        /// cleared.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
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
                // The data source is released but not disposed, since its owner keeps it. After
                // Dispose the maps are null, so lookups throw.
                _DataSource = null;
            }
        }

        #endregion
    }
}
