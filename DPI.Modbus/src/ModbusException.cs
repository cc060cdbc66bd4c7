using System;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
	/// <summary>
	/// Application layer exceptions are exceptions that are thrown by the Application layer.  These exceptions
	/// arise from things such as data points that do not exist, conditions that should not occur, and other
	/// “application” layer specific types of errors.
	/// </summary>
	[Serializable]
	public class ModbusException : ConfigurationException 
	{
        /// <summary>
        /// Constructor, requires an SOLRELIO Status code for initialization.  Use this overload
        /// to provide the application level developer with a unique response when thrown.
        /// </summary>
        /// <param name="errorCode">SOLRELIO Status code</param>
		public ModbusException( uint errorCode )
            : base(errorCode)
		{
		}
    }


}
