/*
 * Holds one string constant per device model, each equal to its own name, so code that checks a
 * model's text compares it against these fixed spellings instead of literals.
 */
namespace PRINENOR.Modbus
{
	/// <summary>
	/// Defines the Device Names
	/// </summary>
	public class DeviceName
	{
		public const string TEC2000 = "TEC2000";
		public const string MPA = "MPA";
		public const string M2CP = "M2CP";
		public const string HQDCM33 = "HQDCM33";
		public const string HQDCM32 = "HQDCM32";
		public const string TEC2 = "TEC2";
		public const string Model500 = "Model500";
		public const string EHO = "EHO";
		public const string RTS = "RTS";
		public const string XTE3000 = "XTE3000";
        public const string ICON3000 = "ICON3000";
    }
}
