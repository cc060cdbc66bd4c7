namespace PRINENOR.Modbus
{
	/// <summary>
	/// Holds modbus custom function codes related with PRINENOR
	/// </summary>
	public class VAModbusSlaveFunctionCodes
	{
		/// <summary>
		/// Custom function codes sent in the Modbus function-code byte. Standard register reads in
		/// the tasks below use codes 3 and 4 instead.
		/// </summary>
		public const byte DebugWriteFunctionCode = 0x44;
		public const byte ReceiveMapFunctionCode = 0x45;
		public const byte SendMapFunctionCode = 0x46;
		public const byte StandardMapFunctionCode = 0x47;
		/// <summary>
		/// Used as the error marker value alongside the custom codes.
		/// </summary>
		public const byte Error = 0xFF;
	}
}
