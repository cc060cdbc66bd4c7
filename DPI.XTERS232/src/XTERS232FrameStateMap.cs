using System;
using System.Collections.Generic;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Define all the valid frame sequence for a particular function code
    /// </summary>
    public class XTERS232FrameStateMap : Dictionary<int, List<XTERS232FrameState>>
	{
        /// <summary>
        /// Pattern of the generic start of a frame.
        /// </summary>
        public static readonly int GenericXTERS232StartPattern;

		/// <summary>
		/// Maps a start pattern or function code to the ordered states expected after it.
		/// </summary>
		public static readonly XTERS232FrameStateMap _StateMap;

        /// <summary>
        /// Gets the enumerator of the frame states defined for a function code
        /// </summary>
        /// <param name="functionCode">function code pattern</param>
        /// <returns>enumerator of the frame states</returns>
        public static IEnumerator<XTERS232FrameState> GetEnumerator(int functionCode)
        {
            // An unregistered code throws NotImplementedException instead of returning an empty
            // sequence.
            if (_StateMap.ContainsKey(functionCode))
                return _StateMap[functionCode].GetEnumerator();
            else
                throw new NotImplementedException("Function code " + Convert.ToInt32(functionCode).ToString() + " not implemeneted");
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static XTERS232FrameStateMap()
		{
            // 0x0100 is the only key registered below.
            GenericXTERS232StartPattern = 0x0100;
            _StateMap = new XTERS232FrameStateMap();

            // DataLength Data CRC
            List<XTERS232FrameState> stateList2 = new List<XTERS232FrameState>
            {
					XTERS232FrameState.DataLength,
					XTERS232FrameState.Data,
                    XTERS232FrameState.FrameCRC
				};

            // DataLength Data CRC
            List<XTERS232FrameState> stateList3 = new List<XTERS232FrameState>
            {
                    XTERS232FrameState.DataLength,
                    XTERS232FrameState.Data,
                    XTERS232FrameState.FrameCRC
            };

            // Data CRC
            List<XTERS232FrameState> stateList4 = new List<XTERS232FrameState>
            {
                    XTERS232FrameState.Data,
                    XTERS232FrameState.FrameCRC
            };

            // Data CRC
            List<XTERS232FrameState> stateList5 = new List<XTERS232FrameState>
            {
                    XTERS232FrameState.Data,
                    XTERS232FrameState.FrameCRC
            };

            // After the generic start pattern the parser expects data, then the checksum.
            _StateMap[GenericXTERS232StartPattern] = stateList5;
        }
    }
}
